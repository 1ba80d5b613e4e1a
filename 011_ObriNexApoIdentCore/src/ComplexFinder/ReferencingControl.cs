namespace Obrinex.ApoIdentCore.ComplexFinder;

using System;
using System.Threading;
using Obrinex.ApoIdentCore.Enums;

public class ReferencingControl
{
    public void SetState(ProgramState reference_type)
    {
        ReferencingType = reference_type;
    }

    public void StopWaitingForReference()
    {
        IsWaiting = false;
    }

    /// <summary>
    /// Blocks the calling thread, checking every 20 ms, until StopWaitingForReference or
    /// AbortReferencing is called from another thread.
    /// </summary>
    public void WaitForReference()
    {
        IsWaiting = true;
        while (true)
        {
            if (IsAborted || !IsWaiting)
            {
                break;
            }
            Thread.Sleep(20);
        }
    }

    public void CheckForAbortReferencing()
    {
        Thread.Sleep(100);
        if (IsAborted)
        {
            throw new Exception(Obrinex.Unix.Catalog.GetString("Recalibration procedure was not finished. Please repeat the measurement."));
        }
    }

    public void AbortReferencing()
    {
        IsAborted = true;
    }

    public void Reset()
    {
        ReferencingType = ProgramState.None;
        // The abort flag stays set until Reset, so it blocks every later wait.
        IsAborted = false;
    }

    private bool IsWaiting { get; set; } = false;

    /// <summary>
    /// Identifies the progress of waiting for external references.
    /// Will return Obrinex.ApoIdentCore.Enums.ProgramState.ExternalEmptyReference
    /// if empty reference is acquired or returns
    /// Obrinex.ApoIdentCore.Enums.ProgramState.ExternalWhiteReference
    /// if white reference needs to be measured and confirmed or
    /// Obrinex.ApoIdentCore.Enums.ProgramState.None before and after
    /// measurement of empty reference.
    /// </summary>
    public ProgramState ReferencingType { get; private set; } = ProgramState.None;

    public bool IsAborted { get; private set; } = false;
}
