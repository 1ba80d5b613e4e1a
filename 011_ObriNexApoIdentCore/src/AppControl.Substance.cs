/*
 * Handles substance selection and the module connection at the substance level.
 * InitSubstanceManagement builds the remote manager through the injected factory, wraps it in a
 * SubstanceManager and wires the catalog events, and those events drive the rest of the file. A
 * changed selection resets every section manager, updates them in a fixed order, then shows either
 * the not-measurable notice or the measurable info dialogs. Selections from the GUI run on a
 * background task, and the SelectionFromMatch flag keeps a completion-driven selection from
 * starting twice. ResetSubstanceSelection and SetReadyForSubstanceInput are the shared ways back
 * to the start state.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

using Obrinex.Unix;

using Obrinex.Common.IO;
using Obrinex.Common.LogWriter;

using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.Remoting;

using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.IO;

using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.Remoting;
using Obrinex.ApoIdentCore.SectionManager.Substance;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using static Obrinex.ApoIdentCore.SectionManager.Substance.SubstancePdfs;
using Obrinex.ApoIdentCore.GuiControl;

namespace Obrinex.ApoIdentCore
{
	public partial class AppControl
	{
	  #region - Private Methods -
	  private void InitSubstanceManagement()
    {   
      Console.WriteLine($"Start: {nameof(AppControl)}.{nameof (InitSubstanceManagement)}");

      // Created only once. A failure is logged and passed on, so no AppControl is built without
      // a SubstanceManager.
      if (SubstanceManager == null)
      {
        Console.WriteLine("Start: Init Remotemanager");

		    try
		    {
          Console.WriteLine("Param: this.IdentModuleSettings: ");
          
          Console.WriteLine(IdentModuleSettings.ToString());

          Console.WriteLine($"this.QuantifierModuleSettings: {QuantifierModuleSettings}");

          Console.WriteLine($"this.FileSystem: {FileSystem}");

          // The module settings and FileSystem come from Config and the constructor, so InitConfig
          // must already have run.
          var remote_manager = remote_manager_factory.Create(IdentModuleSettings, QuantifierModuleSettings, FileSystem);
		      Console.WriteLine("End: Init Remotemanager");
		      
		      remote_manager.StateChanged          += OnRemoteStateChanged;
		      // LoadingStarted and LoadingProgressed share one handler, because both only update
		      // the progress bar.
		      remote_manager.LoadingStarted        += OnLoadingServerDataProgressed;
		      remote_manager.LoadingProgressed     += OnLoadingServerDataProgressed;
		      remote_manager.LoadingFinished       += OnLoadingServerDataFinished;
		      
		      // The profile manager is passed as a function, so the substance manager reads
		      // Config.ProfileManager each time it needs it instead of keeping the object that
		      // exists now.
		      SubstanceManager = new SubstanceManager(() => Config.ProfileManager, remote_manager, FileSystem, GlobalStates, DevelopmentSupport);

          // Selection flow events: the begin event asks for the protocol save check, the abort
          // event resets the section, and the change event updates every section manager.
          SubstanceManager.SubstancesCatalog.BeginSubstanceSelection                   += OnBeginSubstanceSelection;
          SubstanceManager.SubstancesCatalog.SubstanceSelectionAborted                 += OnSubstanceSelectionAborted;
          SubstanceManager.SubstancesCatalog.SubstanceSelectionChanged                 += OnSubstanceSelectionChanged;
          SubstanceManager.SubstancesCatalog.ExchangeDataErrorDetected                 += OnExchangeDataErrorDetected;
          SubstanceManager.SubstancesCatalog.NoExchangeSubstanceIdentified             += OnNoExchangeSubstanceIdentified;
          SubstanceManager.SubstancesCatalog.ExchangeFuzzySubstanceNameIdentified      += OnExchangeSubstanceDetected;
          SubstanceManager.SubstancesCatalog.SeveralModelClassesDetected               += OnSeveralModelClassesDetected;

          // These two events drive the finder button conditions defined in AppControl.cs.
          SubstanceManager.SubstancesCatalog.SubstanceSelectionStateChanged            += OnSubstanceSelectionStateChanged;
          SubstanceManager.SubstancesCatalog.SubstanceMeasurableStateChanged           += OnNirMeasurableStateChanged;

          SubstanceManager.BakMarking.ValueChanged                                     += OnProtocolValueChanged;
		    }
		    catch (Exception ex)
		    {
			    Console.WriteLine(ex.Message);
			    throw;
		    }
      }

      Console.WriteLine($"End: {nameof(AppControl)}.{nameof (InitSubstanceManagement)}");
    }
	  #endregion
	  
	  
		#region - Section interface -
    /// <summary>
    /// Called from the GTK-GUI context to fix the selection of a new substance. Recreates the sensitives
    /// within the specimen and protocol sections, if the selection was successful. Is set when a substance 
		/// is selected from the drop down box.
    /// </summary>
    /// <param name="substance_name"></param>
    public void SelectNewSubstance(string substance_name, bool from_match)
    {
      // Ignored while the substance section is being updated, so the GUI's own refresh does not
      // start a new selection.
      if (GuiSyncControl.IsSubstanceSectionUpdating) return; 
      
      //allow with GTK GtkCompletion to WorkAround the MatchingBehavior (also checked by DirectSelection)
      if(SubstanceManager.SubstancesCatalog.SelectionFromMatch)
        return;
      
      // The flag is set before the task starts and cleared only when SelectSubstance returns true.
      // A failed selection driven by a completion match therefore keeps blocking new calls until
      // FinishedSelectNewSubstance clears it.
      SubstanceManager.SubstancesCatalog.SelectionFromMatch = from_match;

      Task.Run(() =>
      {
        // Runs on a background task, so the selection and the section updates it triggers do not
        // run on the GUI thread.
        if (SubstanceManager.SubstancesCatalog.SelectSubstance(substance_name))
        {
          SubstanceManager.SubstancesCatalog.SelectionFromMatch = false;
        }
      });
    }
	  
    /// <summary>
    /// Called from the GTK-GUI context when OK is pressed at the drop down substance dialog.
    /// </summary>
    public void FinishedSelectNewSubstance()
    {
      // Completes the model class choice and then always clears the match flag, which unblocks
      // SelectNewSubstance.
      SubstanceManager.SubstancesCatalog.FinishedSelectModelClass();

	    SubstanceManager.SubstancesCatalog.SelectionFromMatch = false;
    }

    /// <summary>
    /// Called from the GTK-GUI context to clear a substance selection.
    /// </summary>
    public void ClearSubstanceSelection()
    {
      ResetSubstanceSelection();
    }

    /// <summary>
    /// Called from the GTK-GUI context when OK is pressed at the drop down class dialog.
    /// </summary>
    public void FinishedChangeModelClass()
    {
      SubstanceManager.SubstancesCatalog.ChangeModelClass();
    }

    /// <summary>
    /// Called from the GTK-GUI context when selecting a model dropdown gui element.
    /// </summary>
    public void StartChangeModelClass()
    {
      SubstanceManager.SubstancesCatalog.ShowModelClassDetection();
    }

    /// <summary>
    /// Called from the GTK-GUI context when the confirm element of the substance selection view is pressed.
    /// </summary>
    public void ShowSubstanceClassificationInfo()
    {
      var update_arg = new UpdateArgs { DialogArgs = { ApoDialogType = ApoDialogType.SubstanceClassificationInfo } };
      UpdateGuiNeeded?.Invoke(update_arg);
    }

    /// <summary>
    /// Called from the GTK-GUI context when the confirm element of the substance selection view is pressed.
    /// </summary>
    public void ShowSubstanceValidation()
    {
      // Does nothing until the substance section is complete.
      if (!SubstanceManager.IsComplete)
        return;

      try
      {
        var atype = SubstanceManager.SubstancesCatalog.AnalysisType;
        string section = string.Empty;

		    if (atype == AnalysisType.Identification)
		    {
          // For identification, the PDF opens at a named destination built from the classification
          // id; for example, id 12 gives "sect:classification12". Other analysis types open at the
          // start with an empty section.
          section += "sect:classification" + SubstanceManager.SubstancesCatalog.Classification.Id;
        }
		    
        // The cast throws if ModelClass is not an AnalysisModelClass, and the catch below shows
        // that as an error dialog.
        var model_name = ((AnalysisModelClass)SubstanceManager.SubstancesCatalog.ModelClass).Name;
		    var validationFile = FileSystem.GetValidationFile(atype, model_name);
        PdfLib.Pdf.Open(validationFile, section);
      }
      catch (Exception ex)
      {
        var update_arg                    = new UpdateArgs();
        update_arg.DialogArgs.StandardDialogType      = GuiExtensions.Dialog.StandardDialogType.ErrorDialog;
        update_arg.DialogArgs.Exception               = ex;
        update_arg.DialogArgs.Message                 = string.Format(Catalog.GetString("Cannot open validation report '{0}': {1}"), SubstanceManager.SubstancesCatalog.SelectedSubstanceName, ex.Message);
        UpdateGuiNeeded?.Invoke(update_arg);
      }
    }

    /// <summary>
    /// Called from the GTK-GUI context when the user toggles an element in the bak marking dropdown.
    /// </summary>
    public void SetBakMarking(BAKMarkingState state)
    {
      if (GuiSyncControl.IsSubstanceSectionUpdating) return;

      // Written to both the current profile and the substance field, so the choice stays with the
      // profile.
      ProfileManager.CurrentProfile.BakMarking.CurrentValue = state;
      SubstanceManager.BakMarking.Entry                     = state;
    }
		#endregion
		
		
		
		#region - Misc -
    /// <summary>
    /// Handles state change of remote connection.
    /// </summary>
    private void OnRemoteStateChanged(object sender, EventArgs e)
    {
      // Only prints the state message; the GUI is not updated.
      if (sender is IdentModuleConnector ir)
      {
        Console.WriteLine(ir.State.Message);
      }
      else if (sender is QuantifierModuleConnector qr)
      {
        Console.WriteLine(qr.State.Message);
      }
    }

    private void OnLoadingServerDataProgressed(object sender, EventArgs e)
    {
      var arg					 = new UpdateArgs { StatusBarInfo = new StatusBarInfo() };

      // Progress comes from the sender's LoadingProgressFraction for either connector type; any
      // other sender leaves the default progress unchanged.
      arg.StatusBarInfo.Progress = 
		    (sender is IdentModuleConnector ic)      ? ic.LoadingProgressFraction : 
		    (sender is QuantifierModuleConnector qc) ? qc.LoadingProgressFraction : 
		    arg.StatusBarInfo.Progress;
		  
		  UpdateGuiNeeded?.Invoke(arg);
    }

    private void OnLoadingServerDataFinished(object sender, EventArgs e)
    {
      // Unlike the progress handler, an unknown sender throws ArgumentException here.
      UpdateArgs arg			        = new UpdateArgs
      {
        StatusBarInfo = new StatusBarInfo
        {
          Progress = 
			      sender is IdentModuleConnector ic      ? ic.LoadingProgressFraction : 
			      sender is QuantifierModuleConnector qc ? qc.LoadingProgressFraction : 
			      throw new ArgumentException("Unknown remote connector.", nameof(sender))
        }
      };

      UpdateGuiNeeded?.Invoke(arg);

      // Blocks the raising thread for half a second with the final progress shown, then hides the
      // progress bar.
      System.Threading.Thread.Sleep(500);

      arg			        = new UpdateArgs { StatusBarInfo = new StatusBarInfo { ProgressBarVisible = false } };

      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Lets the catalog continue only if the protocol save check allows it; the result is written
    /// into the sender's ContinueAction.
    /// </summary>
    private void OnBeginSubstanceSelection(object sender, EventArgs e)
    {
      (sender as SubstancesCatalog).ContinueAction = ProtocolManager.CheckProtocolSaveState(this, null);
    }

    private void OnSubstanceSelectionAborted(object sender, EventArgs e)
    {
      // Resets the substance section view after an aborted selection.
      var arg						= new UpdateArgs { Substance = UpdateCategory.Reset };
      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Called by the substance selection state machine if a new substance was selected. Sets a new
    /// database class to the pharmacy manager and resets the specimen and protocol sections.
    /// </summary>
    private void OnSubstanceSelectionChanged(object sender, EventArgs e)
    {
      // All section managers are reset first. Then the pharmacy and substance managers are
      // updated, then specimen, generic specimen, measurement, result and protocol.
      // GenericSpecimenManager is optional and is skipped when null.
      SpecimenManager.Reset();
      GenericSpecimenManager?.Reset();
      MeasurementManager.Reset();
      ResultManager.Reset();
      ProtocolManager.Reset();

      PharmacyManager.UpdateAfterSubstanceSelection(SubstanceManager.SubstancesCatalog);

      SubstanceManager.UpdateAfterSubstanceSelection(ProfileManager);

      var model_class = SubstanceManager.SubstancesCatalog?.ModelClass;

      SpecimenManager.UpdateAfterSubstanceSelection(SubstanceManager.SubstancesCatalog);
      GenericSpecimenManager?.UpdateAfterSubstanceSelection(SubstanceManager.SubstancesCatalog);
      MeasurementManager.UpdateAfterSubstanceSelection(SubstanceManager);
      ResultManager.UpdateAfterSubstanceSelection(SubstanceManager);
      ProtocolManager.UpdateAfterSubstanceSelection(SubstanceManager.SubstancesCatalog);

      // Exactly one of the two handlers runs, chosen by whether the selected substance is
      // NIR-measurable.
      if (!SubstanceManager.SubstancesCatalog.IsSelectedSubstanceNirMeasurable)
      {
        HandleNotMeasurable();
      }
      else
      {
        HandleMeasurable();
      }
    }

    /// <summary>
    /// Returns at once for a measurable substance. Otherwise it sends two updates: a
    /// don't-show-again info dialog with the NotMeasurable animation, then a protocol animation
    /// chosen by completeness.
    /// </summary>
    private void HandleNotMeasurable()
    {
      if (SubstanceManager.SubstancesCatalog.IsSelectedSubstanceNirMeasurable)
	      return;
	    
	    var arg = UpdateArgs.GetResetArg();
      arg.DialogArgs.StandardDialogType = GuiExtensions.Dialog.StandardDialogType.DontShowAgainInfoDialog;
      	arg.DialogArgs.Message = string.Format(
		    Catalog.GetString("You have chosen a substance of the Classifier '{0}'. In this mode you can only create a report without measurement. To do so, please fill in the mandatory input fields for this substance."), ((AnalysisModelClass)SubstanceManager.SubstancesCatalog.ModelClass).Name);
      arg.DialogArgs.DontShowAgainMesssage = Catalog.GetString("Do not show this dialog again during the current session");
      // The dialog starts from the current profile's don't-show-again value.
      arg.DialogArgs.DontShowAgain = ProfileManager.CurrentProfile.DontShowNotMeasurableDialogAgain;
      arg.AnimationType = ProgramState.NotMeasurable;
      UpdateGuiNeeded?.Invoke(arg);

      // Without a measurement the protocol can still be completed, so completeness alone decides
      // between input and creation.
      arg = new UpdateArgs { AnimationType = ProgramState.ReadyForProtocolInput };
      if (ProtocolManager.IsComplete)
      {
	      arg.AnimationType = ProgramState.ReadyForProtocolCreation; // enable buttons save/report
      }
      UpdateGuiNeeded?.Invoke(arg);
    }

    private void HandleMeasurable()
    {
      if (!SubstanceManager.SubstancesCatalog.IsSelectedSubstanceNirMeasurable)
	      return;
	    
      // For a supported Brazil report country and any analysis type except quantification, a fixed
      // Portuguese note about sample moisture is shown before the substance's own info.
      if (ProfileManager.IsSupportedCountry(ReportCountryType.Brazil)
          && SubstanceManager.SubstancesCatalog.AnalysisType != AnalysisType.Quantification) //ATM ignoring check for quantifieur products
      {
        var legal_quantity                        = UpdateArgs.GetResetArg();
        legal_quantity.DialogArgs.Title           = Catalog.GetString("Information");
        legal_quantity.AnimationType              = MeasurementManager.GetMeasuringState();
        legal_quantity.DialogArgs.StandardDialogType = GuiExtensions.Dialog.StandardDialogType.InfoDialog;
        legal_quantity.DialogArgs.Message         = "Importante! Algumas substâncias podem absorver umidade, o que pode afetar a identificação. Caso a substância não seja identificada corretamente, siga as instruções de preparo da amostra no Manual do Usuário e tente novamente. Se o problema persistir, entre em contato com o Suporte Técnico.";

        UpdateGuiNeeded?.Invoke(legal_quantity);
      }

      // Always sends one update carrying the measuring state as animation; it includes an info
      // dialog only when the substance has non-empty additional info text.
      var additional_info_update_arg = UpdateArgs.GetResetArg();
      additional_info_update_arg.AnimationType = MeasurementManager.GetMeasuringState();

      if (!string.IsNullOrEmpty(SubstanceManager.SubstancesCatalog.Substance.AdditionalSubstanceInfo))
      {
        additional_info_update_arg.DialogArgs.Title = Catalog.GetString("Information");
        additional_info_update_arg.DialogArgs.StandardDialogType = GuiExtensions.Dialog.StandardDialogType.InfoDialog;
        additional_info_update_arg.DialogArgs.Message = SubstanceManager.SubstancesCatalog.Substance.AdditionalSubstanceInfo;
      }

      UpdateGuiNeeded?.Invoke(additional_info_update_arg);
    }

    /// <summary>
    /// Shows the catalog's exchange data error text unchanged in an error dialog.
    /// </summary>
    private void OnExchangeDataErrorDetected(string message)
    {
      var arg									    = new UpdateArgs
	    {
		    DialogArgs =
		    {
			    StandardDialogType	= GuiExtensions.Dialog.StandardDialogType.ErrorDialog,
			    Message				= message
		    }
	    };

      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Shows the catalog's text unchanged when no substance could be matched to the exchange data.
    /// </summary>
    private void OnNoExchangeSubstanceIdentified(string message)
    {
      var arg									    = new UpdateArgs
      {
	      DialogArgs =
	      {
		      StandardDialogType	= GuiExtensions.Dialog.StandardDialogType.ErrorDialog,
		      Message				= message
	      }
      };

      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Asks the GUI to let the user pick the substance when the exchange data name matched fuzzily.
    /// </summary>
    private void OnExchangeSubstanceDetected(object sender, EventArgs e)
    {
      var arg									        = new UpdateArgs
      {
	      DialogArgs =
	      {
		      ApoDialogType	= ApoDialogType.DataExchangeSelectSubstance
	      }
      };

      UpdateGuiNeeded?.Invoke(arg);
    }
    
    /// <summary>
    /// Asks the GUI for a model class choice when a substance belongs to more than one.
    /// </summary>
    private void OnSeveralModelClassesDetected(object sender, EventArgs e)
    {
      var arg									        = new UpdateArgs
      {
	      DialogArgs =
	      {
		      ApoDialogType	= ApoDialogType.SelectModelClass
	      }
      };

      UpdateGuiNeeded?.Invoke(arg);
    }
    
    /// <summary>
    /// Resets the section managers in the order pharmacy, specimen, measurement, result, protocol
    /// and substance, then returns the GUI to substance input.
    /// </summary>
    public void ResetSubstanceSelection()
    {
      PharmacyManager.Reset();
      SpecimenManager.Reset();
      MeasurementManager.Reset();
      ResultManager.Reset();
      ProtocolManager.Reset();
      SubstanceManager.Reset();
      
      SetReadyForSubstanceInput();
    }

	  public void SetReadyForSubstanceInput()
	  {
		  // When connected, the GUI always goes to ReadyForSubstanceInput. When not connected: a
		  // quantifier-only setup gets no update, visible substances in the current profile give
		  // ReadyForSubstanceInput, not-measurable data give NoSubstances, and otherwise nothing
		  // is sent.
		  if (GlobalStates.ConnectionSuccess)
		  {
        var start_arg						            = UpdateArgs.GetResetArg();
        start_arg.AnimationType				        = ProgramState.ReadyForSubstanceInput;
        UpdateGuiNeeded?.Invoke(start_arg);
      }
		  else // Show message if No Substance is available at all profiles.
		  {
			  if (GlobalStates.IsOnlyQuantifierModuleAvailable) return;

        if(ProfileManager?.CurrentProfile?.HasVisibleSubstances == true)
        {
          var start_arg                           = UpdateArgs.GetResetArg();
          start_arg.AnimationType                 = ProgramState.ReadyForSubstanceInput;
          UpdateGuiNeeded?.Invoke(start_arg);
        }
        else if (GlobalStates.HasNotMeasurableData)
        {
          var start_arg                           = UpdateArgs.GetResetArg();
          start_arg.AnimationType                 = ProgramState.NoSubstances;
          UpdateGuiNeeded?.Invoke(start_arg);
        }
      }
    }
		#endregion
	}
}
