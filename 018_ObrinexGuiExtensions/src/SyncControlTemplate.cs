using System.Collections.Generic;
using System.Threading;
using Obrinex.GuiExtensions.Dialog;

namespace Obrinex.GuiExtensions
{
    /// <summary>
    /// Tracks GUI updates per update args: EnterUpdateGui starts one, LeaveUpdateGui ends it and
    /// WaitForUpdateGuiFinished blocks until every enter of those args has been left. Updates of
    /// different args do not wait for each other, so updates may nest.
    /// </summary>
    public abstract class SyncControlTemplate<U, V>
        where U : UpdateArgsTemplate<V>
        where V : DialogArgsTempleate
    {
        private readonly Dictionary<U, int> open_updates = new Dictionary<U, int>();

        public void EnterUpdateGui(U args)
        {
            lock (open_updates)
            {
                open_updates.TryGetValue(args, out var count);
                open_updates[args] = count + 1;
                RunActionByEnter(args);
            }
        }

        /// <summary>
        /// A leave without a matching enter does nothing.
        /// </summary>
        public void LeaveUpdateGui(U args)
        {
            lock (open_updates)
            {
                if (!open_updates.TryGetValue(args, out var count))
                    return;

                RunActionByLeave(args);
                if (count > 1)
                    open_updates[args] = count - 1;
                else
                    open_updates.Remove(args);
                Monitor.PulseAll(open_updates);
            }
        }

        public void WaitForUpdateGuiFinished(U args)
        {
            lock (open_updates)
            {
                while (open_updates.ContainsKey(args))
                    Monitor.Wait(open_updates);
            }
        }

        protected abstract void RunActionByEnter(U args);

        protected abstract void RunActionByLeave(U args);
    }
}
