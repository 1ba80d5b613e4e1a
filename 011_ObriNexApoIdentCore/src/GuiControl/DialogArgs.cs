/*
 * Carries the settings of one dialog request on top of the shared dialog template, starting with a
 * warning icon and with errors also written to the console.
 */
using System;
using System.Security;
using System.Security.Principal;
using Obrinex.AnalysisModule;
using Obrinex.GuiExtensions.Dialog;

namespace Obrinex.ApoIdentCore.GuiControl
{
  public class DialogArgs : DialogArgsTempleate
  {
    public DialogArgs()
    {
      IconType = Obrinex.GuiExtensions.Dialog.IconType.Warning;
      WriteErrorToConsole = true;
    }

    public ApoDialogType ApoDialogType { get; set; }

    public AnalysisType AnalysisType { get; set; }

    public SecureString Password { get; set; }

    public Action<bool> ActionWithResult { get; set; }
  }
}
