using Obrinex.GuiExtensions.Dialog;

namespace Obrinex.GuiExtensions
{
    /// <summary>
    /// Base of the arguments the core sends to the GUI: the dialog to show and the cursor.
    /// </summary>
    public class UpdateArgsTemplate<V>
        where V : DialogArgsTempleate
    {
        public V DialogArgs { get; set; }

        public CursorState CursorState { get; set; } = CursorState.Unchanged;
    }
}
