/*
 * Exposes a dialog view model that callers can read or replace.
 */
using Obrinex.ApoIdent.ViewModels;

namespace Obrinex.ApoIdent.Services;

public interface IDialogProvider
{ 
    DialogViewModel Dialog { get; set; }
}
