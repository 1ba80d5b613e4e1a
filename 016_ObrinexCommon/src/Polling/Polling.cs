using System;
using System.Threading;

namespace Obrinex.Common
{
	/// <summary>
	/// Runs <see cref="ExecutePollingEvent"/> on a background thread every
	/// <see cref="PollingTimeIntervallMilliSeconds"/> between <see cref="StartPolling"/> and
	/// <see cref="StopPolling"/>. StopPolling waits up to <see cref="WaitTimeMilliSeconds"/> for a
	/// running poll to end; it may also be called from within the polling event.
	/// </summary>
	public abstract class Polling
	{
		readonly object sync = new object ();
		Thread thread;
		ManualResetEventSlim stop_event;

		public int PollingTimeIntervallMilliSeconds { get; set; } = 1000;

		public int WaitTimeMilliSeconds { get; set; } = 1000;

		protected abstract void ExecutePollingEvent ();

		protected virtual void BeforeStartRunning ()
		{
		}

		protected virtual void AfterFinishRunning ()
		{
		}

		public void StartPolling ()
		{
			lock (sync) {
				if (thread != null)
					return;
				BeforeStartRunning ();
				var stop = new ManualResetEventSlim (false);
				stop_event = stop;
				thread = new Thread (() => Run (stop)) { IsBackground = true, Name = GetType ().Name };
				thread.Start ();
			}
		}

		public void StopPolling ()
		{
			Thread running;
			lock (sync) {
				if (thread == null)
					return;
				running = thread;
				stop_event.Set ();
				thread = null;
				stop_event = null;
			}
			if (running != Thread.CurrentThread)
				running.Join (WaitTimeMilliSeconds);
			AfterFinishRunning ();
		}

		void Run (ManualResetEventSlim stop)
		{
			while (!stop.IsSet) {
				try {
					ExecutePollingEvent ();
				} catch (Exception e) {
					Console.WriteLine ("{0}: polling event failed: {1}", GetType (), e);
				}
				stop.Wait (PollingTimeIntervallMilliSeconds);
			}
		}
	}
}
