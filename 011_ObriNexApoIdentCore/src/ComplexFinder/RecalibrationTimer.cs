/*
 * Counts down to the end of a recalibration period as mm:ss text. Callers set
 * RecalibrationTimeStamp and RecalibrationTimeoutMilliSeconds before polling starts, because the
 * end time is computed only then. Each polling tick updates TimeLeft and raises TimeUpdated. Once
 * the end has passed, it raises TimerCycleFinished and stops polling.
 */
namespace Obrinex.ApoIdentCore.ComplexFinder;

using System;
using Obrinex.Common;

public class RecalibrationTimer : Polling
{
    public string TimeLeft { get; private set; } = string.Empty;

    public event EventHandler? TimeUpdated;

    public event EventHandler? TimerCycleFinished;

    public RecalibrationTimer()
    {
        PollingTimeIntervallMilliSeconds = 340;
        WaitTimeMilliSeconds = 170;
    }

    protected override void BeforeStartRunning()
    {
        EndTime = RecalibrationTimeStamp.AddMilliseconds(RecalibrationTimeoutMilliSeconds);
    }

    protected override void AfterFinishRunning()
    {
        EndTime = DateTime.Now.AddYears(-1);
    }

    protected override void ExecutePollingEvent()
    {
        UpdateTime();
        TimeUpdated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Example: with 90 s left, diff is 1 min 30 s and the text is "01:30 min".
    /// </summary>
    public void UpdateTime()
    {
        DateTime now = DateTime.Now;
        if (now > EndTime)
        {
            TimeLeft = "00:00 min";
            TimerCycleFinished?.Invoke(this, EventArgs.Empty);
            StopPolling();
            return;
        }
        TimeSpan diff = EndTime - now;
        TimeLeft = string.Format("{0:D2}:{1:D2} min", diff.Minutes, diff.Seconds);
    }

    private DateTime EndTime { get; set; }

    public uint RecalibrationTimeoutMilliSeconds { get; set; }

    public DateTime RecalibrationTimeStamp { get; set; }
}
