/*
 * Serializes GUI actions with a one-slot semaphore. Enter clears the finished flag and takes the
 * slot, and Leave marks the action done. Wait polls every 50 ms until Leave has run, then frees
 * the slot.
 */
namespace Obrinex.ApoIdentCore.ActionControl;

using System.Threading;

public class GuiActionSync
{
    private Semaphore Sync { get; set; } = new Semaphore(1, 1);

    public void Enter(ApoActionArg arg)
    {
        arg.UpdateIsFinished = false;
        Sync.WaitOne();
    }

    public void Leave(ApoActionArg arg)
    {
        arg.UpdateIsFinished = true;
    }

    public void Wait(ApoActionArg arg)
    {
        while (true)
        {
            if (arg.UpdateIsFinished)
            {
                Sync.Release();
                break;
            }
            Thread.Sleep(50);
        }
    }
}
