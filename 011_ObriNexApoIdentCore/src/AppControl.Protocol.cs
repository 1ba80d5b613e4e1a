/*
 * Passes the protocol manager's outcomes to the GUI as UpdateArgs sent through UpdateGuiNeeded.
 * InitProtocolManager creates the manager and hooks its events to the handlers here. The save,
 * show, print, label-print and append methods first call SaveProtocol and do the output step only
 * when it returns true. After a failed call, they read Exception, ErrorMessage and ErrorTitle from
 * the manager to build the error dialog. Edits mark the protocol unsaved, and a successful save
 * extends the operator and producer completion lists.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;

using Obrinex.Unix;

using Obrinex.Common.LogWriter;

using Obrinex.AnalysisModule;

using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.IO;

using Obrinex.GuiExtensions.Dialog;

using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.SectionManager.Protocol;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdentCore.ActionControl;

namespace Obrinex.ApoIdentCore
{
	public partial class AppControl
  {
    #region - Private Methods -
    /// <summary>
    /// Shows the fixed demo-version note from ProfileManager as an info dialog, with markup enabled
    /// so the note's formatting is rendered.
    /// </summary>
    private void OnDemoProfileDetected(object sender, EventArgs e)
    {
      var arg											= new UpdateArgs();
      arg.DialogArgs.StandardDialogType				= StandardDialogType.InfoDialog;
      arg.DialogArgs.Message						  = Obrinex.ApoIdentCommon.ApoConfig.ProfileManager.DEMO_VERSION_NOTE;
      arg.DialogArgs.Title							= Catalog.GetString("Invalid Address Data");
      arg.DialogArgs.UseMarkup						= true;

      UpdateGuiNeeded?.Invoke(arg);
    }
	  
    /// <summary>
    /// Handles the save data operation. After saving an archive the gui updates its sensitives and animations.
    /// </summary>
    private void OnProtocolSaved(object sender, EventArgs e)
    {
      var arg										= new UpdateArgs();

      // The outcome is read from the manager's SaveSuccess flag, not from the event arguments, so
      // that flag must already hold the result of the save that raised this event.
      if (ProtocolManager.SaveSuccess)
      {
        arg.AnimationType							= ProgramState.Saved;
        arg.Protocol								= UpdateCategory.Sensitives;

        arg.Pharmacy								= UpdateCategory.SetValues;

          // After a successful save, the operator and producer names are added to the completion
          // lists.
          arg.Specimen								= UpdateCategory.SetValues;
        
        // Runs before UpdateGuiNeeded is invoked below, so the completion lists are already
        // extended when the GUI applies SetValues to the pharmacy and specimen sections.
        UpdateGuiSettings();
      }
      else
      {
        // On failure no section values are refreshed; only the failure animation and an error
        // dialog built from the manager's error fields are sent.
        arg.AnimationType							= ProgramState.SavingFailed;
        arg.DialogArgs.StandardDialogType			= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Exception					= ProtocolManager.Exception;
        arg.DialogArgs.Message						= ProtocolManager.ErrorMessage;
        arg.DialogArgs.Title						= ProtocolManager.ErrorTitle;
      }

      UpdateGuiNeeded?.Invoke(arg);
    }

    private void UpdateGuiSettings()
    {
	    // Third-party imports do not feed the completion lists.
	    if (SubstanceManager.SubstancesCatalog.SelectionType == SubstanceSelectionType.ThirdParty)
	    {
		    return;
	    }
	    
      // A blank operator entry trims to an empty string, which is added to the list like any other
      // new value.
      string operator_text
	      = PharmacyManager.Operator.GetEntryValue().Trim();
      if (!GuiSettings.UserCompletion.Contains(operator_text))
      {
        GuiSettings.UserCompletion.Add(operator_text);
      }

      // Example: the entry " ABC Ltd " is compared as "abc ltd". An existing "ABC LTD" matches, so
      // nothing is added; with no match, "ABC Ltd" is stored trimmed with its casing kept.
      string producer_text = SpecimenManager.Producer.GetEntryValue().ToLower().Trim();
      // Producers are compared without regard to case, but stored with their original casing.
      // Operators are compared exactly.
      if (!GuiSettings.ProducerCompletion.Any(p => p.ToLower() == producer_text))
      {
				GuiSettings.ProducerCompletion.Add(SpecimenManager.Producer.GetEntryValue().Trim());
			}
    }

    /// <summary>
    /// Handles the data export. After saving an archive the gui updates its sensitives and animations.
    /// </summary>
    private void OnDataExportSaved(object sender, EventArgs e)
    {
      var arg = new UpdateArgs();

      // On success an info dialog shows the exchange message, and no animation type is set, unlike
      // the failure branch.
      if (ProtocolManager.DataExchangeSuccess)
      {
        arg.DialogArgs.StandardDialogType	= StandardDialogType.InfoDialog;
        arg.DialogArgs.Message				= ProtocolManager.DataExchangeMessage;
        
        //Just reset substance selection
        arg.Substance				        = UpdateCategory.Reset;
        arg.Specimen						        = UpdateCategory.Sensitives;
        arg.Measuring						        = UpdateCategory.Sensitives;
      }
      else
      {
        arg.AnimationType					= ProgramState.SavingFailed;
        arg.DialogArgs.StandardDialogType	= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Exception			= ProtocolManager.Exception;
        arg.DialogArgs.Message				= ProtocolManager.ErrorMessage;
        arg.DialogArgs.Title				= ProtocolManager.ErrorTitle;
      }

      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Called if some content in the GUI was changed. Resets the protocol manager state to unsaved
    /// and resets the sensitives in the protocol section.
    /// </summary>
    private void OnProtocolValueChanged(object sender, EventArgs e)
    {
      // Any field edit marks the protocol as unsaved.
      ProtocolManager.IsProtocolSaved       = false;

      var gui_arg     = new UpdateArgs { Protocol = UpdateCategory.Sensitives };

      // An animation is chosen only when an analysis result exists; without one, only the protocol
      // sensitives are refreshed.
      if (ResultManager.AnalysisResultExists)
      {
        if (!ProtocolManager.IsComplete)
        {
          gui_arg.AnimationType = ProgramState.ReadyForProtocolInput;
        }
        else
        {
          gui_arg.AnimationType = ProgramState.ReadyForProtocolCreation;
        }
      }

      UpdateGuiNeeded?.Invoke(gui_arg);
    }
    #endregion


    #region - ProtocolManager -
    /// <summary>
    /// The boolean returned by SaveProtocol is discarded here, unlike in the output methods below.
    /// </summary>
    public void SaveProtocol()
    {
      ProtocolManager.SaveProtocol(this, false);
    }

    public void ShowProtocol()
    {
      // A protocol is shown only inside the critical zone, but that zone is left without
      // try/finally, so an exception here keeps it entered.
      ProgramSync.EnterCriticalZone();

      // Showing, printing or label-printing happens only after a successful save; a failed save
      // reports its own error.
      if (ProtocolManager.SaveProtocol(this, false) && !ProtocolManager.ShowProtocol())
      {
        var update_arg										= new UpdateArgs();
        update_arg.DialogArgs.StandardDialogType    		= StandardDialogType.ErrorDialog;
        update_arg.DialogArgs.Exception				  = ProtocolManager.Exception;
        update_arg.DialogArgs.Message			  	= ProtocolManager.ErrorMessage;
        update_arg.DialogArgs.Title				    = ProtocolManager.ErrorTitle;
        UpdateGuiNeeded?.Invoke(update_arg);
      }

      ProgramSync.LeaveCriticalZone();
    }

    public void PrintProtocol()
    {
      // Works like ShowProtocol but without entering the critical zone; the && skips printing when
      // the save returns false, so the dialog here reports only a print failure.
      if (ProtocolManager.SaveProtocol(this, false) && !ProtocolManager.PrintProtocol())
      {
        var update_arg										= new UpdateArgs();
        update_arg.DialogArgs.StandardDialogType    		= StandardDialogType.ErrorDialog;
        update_arg.DialogArgs.Exception					  = ProtocolManager.Exception;
        update_arg.DialogArgs.Message						= ProtocolManager.ErrorMessage;
        update_arg.DialogArgs.Title							= ProtocolManager.ErrorTitle;
        UpdateGuiNeeded?.Invoke(update_arg);
      }
    }
    
    /// <summary>
    /// Marks label printing as Windows-only, so platform-compatibility analyzers flag callers that
    /// are not guarded for Windows.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public void LabelPrintProtocol()
    {
      if (ProtocolManager.SaveProtocol(this, false) && !ProtocolManager.LabelPrint())
      {
        var update_arg										= new UpdateArgs();
        update_arg.DialogArgs.StandardDialogType    		= StandardDialogType.ErrorDialog;
        update_arg.DialogArgs.Exception					  = ProtocolManager.Exception;
        update_arg.DialogArgs.Message						= ProtocolManager.ErrorMessage;
        update_arg.DialogArgs.Title							= ProtocolManager.ErrorTitle;
        UpdateGuiNeeded?.Invoke(update_arg);
      }
    }
		#endregion	  	


	  #region - Analysis report -	 
		
		
    /// <summary>
    /// Called if a protocol output is triggered by the button click.
    /// </summary>
    public void AppendProtocol()
    {
		  // The certificate selection dialog is requested first; saving, appending and showing
		  // follow whatever happens there, since the invocation returns nothing to check.
		  var arg						= new UpdateArgs();
		  arg.DialogArgs.ApoDialogType		= ApoDialogType.SelectCertificate;
		  arg.DialogArgs.Title				= ProtocolManager.ErrorTitle;
		  UpdateGuiNeeded?.Invoke(arg);


      if (ProtocolManager.SaveProtocol(this, false))
      {
		    if (!ProtocolManager.AppendReport())
		    {
          var update_arg								= new UpdateArgs();
          update_arg.DialogArgs.StandardDialogType    	= StandardDialogType.ErrorDialog;
          update_arg.DialogArgs.Exception				    = ProtocolManager.Exception;
          update_arg.DialogArgs.Message					  = ProtocolManager.ErrorMessage;
          update_arg.DialogArgs.Title						  = ProtocolManager.ErrorTitle;
          UpdateGuiNeeded?.Invoke(update_arg);
        }

		    // Showing runs even when appending failed, so one call can raise two error dialogs in
		    // a row.
		    if (!ProtocolManager.ShowProtocol())
		    {
          var update_arg								= new UpdateArgs();
          update_arg.DialogArgs.StandardDialogType    	= StandardDialogType.ErrorDialog;
          update_arg.DialogArgs.Exception				    = ProtocolManager.Exception;
          update_arg.DialogArgs.Message						= ProtocolManager.ErrorMessage;
          update_arg.DialogArgs.Title							= ProtocolManager.ErrorTitle;
          UpdateGuiNeeded?.Invoke(update_arg);
        }
	    }
      
      // Protocol values are refreshed on every path, including when the save returned false.
      arg						= new UpdateArgs { Protocol = UpdateCategory.SetValues };
      UpdateGuiNeeded?.Invoke(arg);
    }
	  #endregion
	  
	  
	  #region - ProtocolManager -
    public ProtocolManager ProtocolManager { get; set; }

    /// <summary>
    /// These properties read ProtocolManager directly, so they can be used only after
    /// InitProtocolManager has assigned it.
    /// </summary>
    public bool ProtocolManagerCompleted
    {
      get { return ProtocolManager.IsComplete; }
    }

    public bool ProtocolManagerDataExchangeSuccess
    {
      get { return ProtocolManager.DataExchangeSuccess; }
    }

    public bool ProtocolManagerSaveSuccess
    {
      get { return ProtocolManager.SaveSuccess; }
    }

    private void InitProtocolManager()
    {
      // Each call creates a new manager, and the handlers below are attached to that new instance.
      ProtocolManager                 = new ProtocolManager(ProfileManager, LabelPrinterSettings);
      
      ProtocolManager.DemoVersionDetected		            += OnDemoProfileDetected;
	    // Invoked without a null check, so a GUI subscriber is required.
	    ProtocolManager.SaveResponseNeeded 			          += (arg) => { UpdateGuiNeeded.Invoke(arg); };

      ProtocolManager.DataExchangeSaved                   += OnDataExportSaved;
      
      ProtocolManager.ProtocolSaved                       += OnProtocolSaved;
      ProtocolManager.DataExchangeSuccessStateChanged     += OnDataExchangeSuccessStateChanged;
    }
	  #endregion
  }
}
