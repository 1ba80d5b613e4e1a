/*
 * Guards a critical zone with a one-slot semaphore. A second caller of EnterCriticalZone blocks
 * until LeaveCriticalZone releases the slot. Entering or leaving after Dispose throws
 * ObjectDisposedException.
 */
using System;
using System.Threading;

namespace Obrinex.ApoIdentCore.Misc
{
  public sealed class ProcessControl : IDisposable
  {
    readonly private SemaphoreSlim sync = new SemaphoreSlim(1, 1);

    private bool disposed = false;

    public void EnterCriticalZone()
    {
      ThrowIfDisposed();

      sync.Wait();
      IsCriticalZoneEntered = true;
    }

    public void LeaveCriticalZone()
    {
      ThrowIfDisposed();

      IsCriticalZoneEntered = false;
      // With a maximum count of one, a release without a matching enter throws
      // SemaphoreFullException.
      sync.Release();
    }

    public bool IsCriticalZoneEntered { get; private set; } = false;

    public void Dispose()
    {
      if (disposed)
        return;

      sync.Dispose();

      disposed = true;
    }

    private void ThrowIfDisposed()
    {
      if (disposed)
        throw new ObjectDisposedException(nameof(ProcessControl));
    }
  }
}
