/*
 * Connects the result section to the GUI: result plots and rating lists, the additional-test
 * dialog, misidentification and neutral-result messages, and the comment field. ResultManager is
 * created once, and its events become UpdateArgs sent through UpdateGuiNeeded. Its completeness is
 * copied into ProtocolManager, so the protocol animation follows the result section.
 */
using System;
using System.Linq;

using Obrinex.Unix;

using Obrinex.Common.LogWriter;

using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;

using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.SectionManager.Measurement;
using Obrinex.ApoIdentCore.SectionManager.Result;
using Obrinex.ApoIdentCore.GuiControl;

namespace Obrinex.ApoIdentCore
{
	public partial class AppControl
	{
		#region - Buttons -
    /// <summary>
    /// Called from GUI when 'show result details' is selected. Pop up the plot window with the current result.
    /// </summary>
    public void ShowNirResultPlot()
    {
      try
      {
        var arg					= new UpdateArgs();

        // NIR-inactive substances get an error dialog instead of the plot, because they have no
        // spectrum details.
        if (!ResultManager.IsNirMeasurable)
        {
          arg.DialogArgs.StandardDialogType	= GuiExtensions.Dialog.StandardDialogType.ErrorDialog;
          arg.DialogArgs.Message			= Catalog.GetString("For NIR-inactive substances spectrum details are not available.");
        }
        else
        {
          arg.DialogArgs.ApoDialogType		= GuiControl.ApoDialogType.ResultPlot;
        }

        UpdateGuiNeeded?.Invoke(arg);
      }
      catch (Exception ex)
      {
        // Any exception while preparing the plot is shown with its message and attached to the
        // dialog.
        var arg								= new UpdateArgs();
        arg.DialogArgs.StandardDialogType	= GuiExtensions.Dialog.StandardDialogType.ErrorDialog;
        arg.DialogArgs.Message				= 
          string.Format(Catalog.GetString("Error while calculating the spectra: {0}"), ex.Message);
        arg.DialogArgs.Exception			= ex;
		  
        UpdateGuiNeeded?.Invoke(arg);
      }
    }

    /// <summary>
    /// Called from GUI when 'show result details' is selected. Pop up the plot window with the current result.
    /// </summary>
    public void ShowResultRatingList()
    {
      try
      {
        var arg									= new UpdateArgs();

        // There are three outcomes: an error for NIR-inactive substances, the PCA list for
        // RoughIdentification results, and the RNN list for every other result type.
        if (!ResultManager.IsNirMeasurable)
        {
          arg.DialogArgs.StandardDialogType		= GuiExtensions.Dialog.StandardDialogType.ErrorDialog;
          arg.DialogArgs.Message				= Catalog.GetString("For NIR-inactive substances spectrum details are not available.");
        }
		    else if (ResultManager.ResultType == AnalysisResultType.RoughIdentification)
        {
	        arg.DialogArgs.ApoDialogType		= GuiControl.ApoDialogType.PcaResultList;
        }
        else
        {
			    arg.DialogArgs.ApoDialogType	= GuiControl.ApoDialogType.RnnResultList;
        }

        UpdateGuiNeeded?.Invoke(arg);
      }
      catch (Exception ex)
      {
        var arg								= new UpdateArgs();
        arg.DialogArgs.StandardDialogType	= GuiExtensions.Dialog.StandardDialogType.ErrorDialog;
        arg.DialogArgs.Message				= 
          string.Format(Catalog.GetString("Cannot show result list: {0}"), ex.Message);
        arg.DialogArgs.Exception			= ex;

        UpdateGuiNeeded?.Invoke(arg);
      }
    }

    /// <summary>
    /// Called from GUI when 'show result details' is selected. Pop up the plot window with the current result.
    /// </summary>
    public void EndShowResultRatingList()
    {

    }

    /// <summary>
    /// Asks the GUI to redraw only the valid-state marks of the result section.
    /// </summary>
    private void OnResultFieldValidStateChanged(object sender, EventArgs e)
    {
      var arg						= new UpdateArgs();
      arg.Result					= UpdateCategory.ValidStates;

      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Any change of the additional-test entry resets the result section view.
    /// </summary>
    private void OnAdditionalTestValueChanged(object sender, EventArgs e)
    {
      var arg						= new UpdateArgs();
      arg.Result					= UpdateCategory.Reset;

      UpdateGuiNeeded?.Invoke(arg);
    }
		#endregion
		
		
		#region - Additional, misidentification, negative result handling -
		/// <summary>
		/// Starts editing the additional and quantification section.
		/// </summary>
		public void EditAdditionalTest()
		{
			// Quantification opens the measuring variant of the additional documentation dialog;
			// every other analysis type opens the plain one.
			var arg = new UpdateArgs
			{
				Result	= UpdateCategory.Reset,
				DialogArgs =
				{
					ApoDialogType = ResultManager.AnalysisType == AnalysisType.Quantification ?
						ApoDialogType.AdditionalDocumentationMeasuring : ApoDialogType.AdditionalDocumentation
				}
			};
			
			UpdateGuiNeeded?.Invoke(arg);
		}

		/// <summary>
		/// Ends editing the additional and quantification section by OK.
		/// </summary>
		public void CloseAdditionalTest(string protocol_text, bool protocol_customer_evaluation)
		{
      // Marks the current additional test for the protocol and stores the dialog values in it.
      ResultManager.CurrentAdditionalTest.InsertIntoProtocol = true;
			ResultManager.CurrentAdditionalTest.CurrentValue				= protocol_text;
			ResultManager.CurrentAdditionalTest.CustomerEvalution			= protocol_customer_evaluation;
						
			// Copies the test's derived ProtocolText and ProtocolCustomerEvaluation into the
			// result entry fields, which have their own value-changed handlers attached.
			ResultManager.AdditopalTestField.Entry							= ResultManager.CurrentAdditionalTest.ProtocolText;
			ResultManager.CustomerEvaluationField.Entry						= ResultManager.CurrentAdditionalTest.ProtocolCustomerEvaluation;
		}
    
    /// <summary>
    /// IdentificationFluidFailed opens the liquids document; every other state opens the solids
    /// one.
    /// </summary>
    public void ShowMisIdentificationDocument(ProgramState state)
    {
      this.DocumentManager.ShowPDF(state == ProgramState.IdentificationFluidFailed ? "misidentification_liquids.pdf" : "misidentification_solids.pdf");
    }

    /// <summary>
    /// Closes open windows first, then shows the dialog. Response is read right after the invoke,
    /// so the GUI has to fill it in before UpdateGuiNeeded returns. Help opens the
    /// misidentification PDF matching the animation type.
    /// </summary>
    private void OnMisIdentificationDetected(UpdateArgs arg)
    {
      var action_arg		= new Obrinex.ApoIdentCore.ActionControl.ApoActionArg { Action = Obrinex.ApoIdentCore.ActionControl.ApoActionType.CloseWindows };
      ActionNeeded?.Invoke(action_arg);

      UpdateGuiNeeded?.Invoke(arg);

      if (arg.DialogArgs.Response == GuiExtensions.Dialog.DialogRespnseType.Help)
      {
        this.DocumentManager.ShowPDF(arg.AnimationType == ProgramState.IdentificationFluidFailed ? "misidentification_liquids.pdf" : "misidentification_solids.pdf");
      }
    }

    /// <summary>
    /// Same flow as the misidentification handler, but Help always opens the solids document.
    /// </summary>
    private void OnNeutralResultDetected(UpdateArgs arg)
    {
      var action_arg		                  = new Obrinex.ApoIdentCore.ActionControl.ApoActionArg();
      action_arg.Action	                = ActionControl.ApoActionType.CloseWindows;
      ActionNeeded?.Invoke(action_arg);

      UpdateGuiNeeded?.Invoke(arg);

      if (arg.DialogArgs.Response == GuiExtensions.Dialog.DialogRespnseType.Help)
      {
        this.DocumentManager.ShowPDF("misidentification_solids.pdf");
      }
    }
		#endregion
		
		
		#region - Misc -
		private void OnResultCompleteStateChanged(object sender, EventArgs e)
    {
      // Copies the result completeness into ProtocolManager before deciding the protocol
      // animation.
      ProtocolManager.AreResultDataComplete   = ResultManager.IsComplete;
			
      var arg					    = new UpdateArgs();
      arg.Protocol              = UpdateCategory.Sensitives;

      // The animation changes only once an analysis result exists: a complete protocol gives
      // ReadyForProtocolCreation, otherwise ReadyForProtocolInput.
      if (ResultManager.AnalysisResultExists)
      {
        arg.AnimationType       = ProtocolManager.IsComplete ? ProgramState.ReadyForProtocolCreation : ProgramState.ReadyForProtocolInput;
      }

      UpdateGuiNeeded?.Invoke(arg);
    }
		#endregion
		
		
		#region - ResultManager -
		public ResultManager ResultManager { get; set; }
		
		public void InitResultManager()
    {   
	    // Created only once. Valid-state changes of its fields go to
	    // OnResultFieldValidStateChanged, value changes go to OnProtocolValueChanged, and the
	    // additional-test field also resets the section on change.
	    if (ResultManager == null)
      {
        ResultManager             = new ResultManager(Locale, ProfileManager, DevelopmentSupport);
        ResultManager.MisIdentificationDetected   += OnMisIdentificationDetected;
        ResultManager.NeutralResultsDetected      += OnNeutralResultDetected;
        ResultManager.SetValidStateChangedEvents(OnResultFieldValidStateChanged);
        ResultManager.SetValueChangedEvents(OnProtocolValueChanged);
        ResultManager.AdditopalTestField.ValueChanged   += OnAdditionalTestValueChanged;
        ResultManager.CompleteStateChanged              += OnResultCompleteStateChanged;

      }
    }

    /// <summary>
    /// Sets the comment of the result section.
    /// </summary>
    /// <param name="text">The comment.</param>
    public void SetComment(string text)
    {
      // Ignored while the result section is being updated, so values the GUI echoes back are not
      // written again.
      if (GuiSyncControl.IsResultSectionUpdating) return;

      ResultManager.Comment.Entry = text;
    }

		public bool IsResultSectionSensitive
		{
      // Editable only when no quit is pending, the application is not busy and an analysis result
      // exists.
      get { return !GlobalStates.QuitRequested && !GlobalStates.Busy && ResultManager.AnalysisResultExists; }
    }

    public bool IsResultSectionAdditionalTestMandatory
    {
	    // True when the section is editable and the additional-test entry is invalid. For example,
	    // with a result, not busy and an empty invalid entry it is true; if Busy becomes true it
	    // turns false.
	    get { return !ResultManager.AdditopalTestField.IsEntryValid && IsResultSectionSensitive; }
    }
		#endregion
	}
}
