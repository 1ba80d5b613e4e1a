using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Obrinex.Unix;
using Obrinex.AnalysisModule;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;
using Obrinex.GuiExtensions.Dialog;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdentCore.Misc;

namespace Obrinex.ApoIdentCore
{
	public partial class AppControl
	{
		#region - Public methods -
    /// <summary>
    /// Called from the GTK-GUI context after a data exchange interface was selected by the user.
    /// If the dialog was closed with cancel, selection_accepted is false, else true.
    /// </summary>
    public void CloseDataExchangeSelectionView(bool selection_accepted, Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange.ExchangeDataSet data_exchange_selection)
    {
      try
      {
        if (selection_accepted)
        {
        var current_exchange_data = ProfileManager.CurrentProfile.ExchangeData;
		    var current_profile = ProfileManager.CurrentProfile;
		    var selected_exchange_data = current_exchange_data.Where(x => x.Value == data_exchange_selection);
		
		    // The selection is matched by reference and must match exactly one entry.
		    if (selected_exchange_data.Count() > 1 || selected_exchange_data.Count() < 1)
		    {
			    throw new Exception(Catalog.GetString("Selected exchange data is invalid"));
		    }
		    
		    current_profile.ExchangeData.CurrentDataSetKey = selected_exchange_data.First().Key;
        }
        
        if (selection_accepted)
        {
          SubstanceManager.SubstancesCatalog.SelectSubstance(data_exchange_selection);
          
          var gui_args = new UpdateArgs { Specimen = UpdateCategory.SetValues };
          UpdateGuiNeeded?.Invoke(gui_args);
        }
        else
        {
          SetReadyForSubstanceInput();
        }
      }
      catch (Exception ex)
      {
        var arg								        = new UpdateArgs
		    {
			    DialogArgs =
			    {
				    StandardDialogType	= StandardDialogType.ErrorDialog,
				    Message				= ProfileManager.CurrentProfile.ExchangeData.GetReadingErrorMessage(ex)
			    }
		    };

        UpdateGuiNeeded?.Invoke(arg);
      }
      finally
      {
        // Cleared on every path, so the next menu dialog can open.
        menu_dialog_is_opening = false;
      }
    }

    /// <summary>
    /// Called from the GTK-GUI context after a substance was selected by the user. If the dialog was closed
    /// with cancel, selection_accepted is false, else true.
    /// </summary>
    public void CloseDataExchangeSubstanceSelectionView(bool selection_accepted, Obrinex.AnalysisModule.Identification.IIdentSubstance substance_selection)
    {
      try
      {
        if (selection_accepted)
        {
          ExchangeDataSet exchange_data = ProfileManager.CurrentProfile.ExchangeData[ProfileManager.CurrentProfile.ExchangeData.CurrentDataSetKey];
          exchange_data.ObrinexSubstanceId = substance_selection.Id;
          SubstanceManager.SubstancesCatalog.SelectSubstance(exchange_data);
        }
        else
        {
          SetReadyForSubstanceInput();
        }
      }
      catch (Exception ex)
      {
        var arg								        = new UpdateArgs
		    {
			    DialogArgs =
			    {
				    StandardDialogType	= StandardDialogType.ErrorDialog,
				    Message				= ProfileManager.CurrentProfile.ExchangeData.GetReadingErrorMessage(ex)
			    }
		    };

        UpdateGuiNeeded?.Invoke(arg);
      }
      finally
      {
        menu_dialog_is_opening = false;
      }
    }

    /// <summary>
    /// Called from the GTK-GUI context after the additional substance dialog was closed. This handler
    /// refreshes the list of substances and refreshes the main view.
    /// </summary>
    public void CloseAdditionalSubstancesDialog()
    {
      SubstanceManager.SubstancesCatalog.RefreshUserDefinedSubstances(ProfileManager.CurrentProfile.ModelExtension.ModelClass);

      var arg											= new UpdateArgs();
      arg.Substance									= UpdateCategory.Sensitives | UpdateCategory.ReloadValues;
      arg.Pharmacy									= UpdateCategory.Sensitives;

      UpdateGuiNeeded?.Invoke(arg);

      SetReadyForSubstanceInput();
    }

    /// <summary>
    /// Called from the GTK-GUI context to open the data backup dialog.
    /// </summary>
    public void ShowDataBackupDialog()
    {
      // The backup dialog is refused during a critical section, such as connecting or measuring,
      // and while another menu dialog is open.
      if (ProgramSync.IsCriticalZoneEntered) return;
      if (menu_dialog_is_opening)            return;
      menu_dialog_is_opening                 = true;
      
      ResetSubstanceSelection();

      var arg								= new UpdateArgs
      {
        DialogArgs = { ApoDialogType = ApoDialogType.Backup }
      };

      UpdateGuiNeeded?.Invoke(arg);
    }
    
    /// <summary>
    /// Called from the GTK-GUI context after the data backup dialog was closed.
    /// </summary>
    public void CloseDataBackupDialog()
    {
      // Acts only when the matching open set the flag, so a stray close does not reset the input
      // state.
      if (menu_dialog_is_opening)
      {
        SetReadyForSubstanceInput();

	      menu_dialog_is_opening						= false;
      }
    }

    /// <summary>
    /// Called from the GTK-GUI context to try to reconnect to the scanner after a conenction
    /// loss or after changing connection settings manually.
    /// </summary>
    public void Reconnect()
    {
	    Task.Run(() =>
	    {
		    ProgramSync.EnterCriticalZone();
		    Connect();
		    ProgramSync.LeaveCriticalZone();
	    });
    }

	  
    /// <summary>
    /// Called from the GTK-GUI context to open the substance extension dialog.
    /// </summary>
    public void ShowSubstanceExtensionDialog()
    {
      if (ProtocolManager.CheckProtocolSaveState(this, null))
      {
        ResetSubstanceSelection();

        var first_args = new UpdateArgs { DialogArgs = { ApoDialogType = ApoDialogType.SubstanceExtension } };
        UpdateGuiNeeded?.Invoke(first_args);

        SubstanceManager.SubstancesCatalog.RefreshUserDefinedSubstances(ProfileManager.CurrentProfile.ModelExtension.ModelClass);
        
        var second_arg	                    = new UpdateArgs();
        second_arg.Substance                = UpdateCategory.Sensitives | UpdateCategory.ReloadValues;
        second_arg.Pharmacy                 = UpdateCategory.Sensitives;
        UpdateGuiNeeded?.Invoke(second_arg);

        SetReadyForSubstanceInput();
      }
    }

    /// <summary>
    /// Requests the application to quit.
    /// </summary>
    public void RequestQuit()
    {
      // The Finder flag is set only if the Finder exists. The global flag is always set.
      if (MeasurementManager.Finder.FinderExists)
        MeasurementManager.Finder.QuitRequested        = true;

      GlobalStates.QuitRequested                    = true;
    }

    /// <summary>
    /// Called from the GTK-GUI context to display the about dialog.
    /// </summary>
    public void ShowAboutDialog()
    {
      var arg = new UpdateArgs();
      arg.DialogArgs.ApoDialogType = ApoDialogType.AboutDialog;
      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Called from the GTK-GUI context after the about dialog was closed.
    /// </summary>
    public void CloseAboutDialog()
    {

    }

    /// <summary>
    /// Called from the GTK-GUI context to launch the supplier's web site.
    /// </summary>
    public void ShowServiceCenterView()
    {
      ReportCountryType country_code = ProfileManager.CurrentProfile.ReportCountry;

      var uri_manager = DocumentManager.UriManager;

      if (!GlobalStates.IsOnlyQuantifierModuleAvailable && uri_manager.IsOnlineHelpAvailable(country_code))
      {
	      var uri = uri_manager.OnlineHelp(UriReferrerId.TeamViewer, false, country_code);

	      Task.Run(() =>
	      {
		      var process = new System.Diagnostics.Process
		      {
			      StartInfo = new ProcessStartInfo(uri) { UseShellExecute = true }
		      };

		      process.Start();
	      });
      }
      else
      {
        // Thrown back to the GUI caller: the service center is not offered in quantifier-only mode
        // or when the report country has no online help.
        throw new Exception(string.Format(
          Catalog.GetString("There 's no online help available for report country {0}"), country_code));
      }
    }
		#endregion
	}
}
