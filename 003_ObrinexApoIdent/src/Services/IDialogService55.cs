/*
 * Declares showing a titled message asynchronously and closing it synchronously.
 */
using System.Threading.Tasks;

namespace Obrinex.ApoIdent.Services
{
    public interface IDialogService55
    {
        Task ShowMessageAsync(string title, string message);

        void CloseMessage();
    }
}
