/*
 * Drives the dialog where the protocol text and customer evaluation for the current additional
 * test are entered or, in show-only mode, just viewed. The constructor loads the stored protocol
 * text and evaluation from the result manager, then picks labels by analysis type. The generated
 * property-changed hooks keep the evaluation checkbox and OK button enabled only while the dialog
 * is editable and the text is not blank. Saving checks the protocol size first. It then closes the
 * test, notifies the optional callback, starts a measuring cycle and confirms the dialog;
 * cancelling only notifies the callback and confirms.
 */
using System;
using Obrinex.AnalysisModule;
using Obrinex.Unix;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCore.Reporting.Protocol;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels
{
    public partial class AdditionalDocumentationViewModel : DialogViewModel
    {
        [ObservableProperty]
        private bool showOnly;

        /// <summary>
        /// Optional callback that receives the protocol text and evaluation on save, or an empty
        /// string and false on cancel; it stays null when none is passed.
        /// </summary>
        readonly Action<string, bool> start_cannabis_measuring;

        [ObservableProperty]
        private string finalResultText;

        [ObservableProperty]
        private string customerEvaluationText;

        [ObservableProperty]
        private string title;

        [ObservableProperty]
        private bool isSuggestionVisible;

        [ObservableProperty]
        private bool isOkEnable;

        [ObservableProperty]
        public bool isCustomerEvaluationIdentifiedEnabled;

        [ObservableProperty]
        private bool isProtocollEnable;

        /// <summary>
        /// The constructor replaces this default with the result manager's advice text.
        /// </summary>
        [ObservableProperty]
        private string messageDescription = Catalog.GetString("The Quantifier module enables the determination of the THC and CBD content by means of NIR spectroscopy using quantitative methods based on a mathematical-statistical (prediction) model. It is not an identification of THC and CBD in the sense of thinlayer chromatography.");

        [ObservableProperty]
        private string protocolText;

        [ObservableProperty]
        private bool protocolCustomerEvaluation;

        [RelayCommand]
        private void ShowAdditionalTestRecommendationPdf()
        {
            // A failure to open the PDF is only written to the console; the user sees no error
            // dialog.
            try
            {
                control.DocumentManager.ShowAdditionalTestRecommendationPdf();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        public AdditionalDocumentationViewModel(AppControl control, bool show_only, Action<string, bool> start_cannabis_measuring = null) : base(control)
        {
            // ShowOnly must be set before ProtocolText, because assigning ProtocolText runs
            // OnProtocolTextChanged, which reads ShowOnly to compute the enabled flags.
            ShowOnly = show_only;

            ProtocolText = ((CacheManager<AdditionalTest, string>)control.ResultManager.CurrentAdditionalTest).CurrentValue;

            // Assigned after ProtocolText, so if this turns true,
            // OnProtocolCustomerEvaluationChanged recomputes IsOkEnable with the text already
            // present; if it stays false, IsOkEnable keeps its default false.
            ProtocolCustomerEvaluation = control.ResultManager.CurrentAdditionalTest.CustomerEvalution;

            MessageDescription = control.ResultManager.GetQuantifierModuleAdviceText();

            // The protocol field is editable exactly when the dialog is not show-only.
            if (ShowOnly)
            {
                IsProtocollEnable = false;
            }
            else
            {
                IsProtocollEnable = true;
            }

            if (start_cannabis_measuring != null)
            {
                this.start_cannabis_measuring = start_cannabis_measuring;
            }


            // Quantification tests get the "Documentation:" and "Completed" labels; every other
            // analysis type gets "Final result:" and "Identified".
            if (control.ResultManager.CurrentAdditionalTest.AnalysisType == AnalysisType.Quantification) // Analyt type "Cannabis"
            {
                FinalResultText = Catalog.GetString("Documentation:");
                CustomerEvaluationText = Catalog.GetString("Completed");
            }
            else
            {
                FinalResultText = Catalog.GetString("Final result:");
                CustomerEvaluationText = Catalog.GetString("Identified");
            }

            Title = string.Format(Catalog.GetString("{0} (methods and results)"), control.ResultManager.GetTypeOfAdditionalTest());
            IsSuggestionVisible = control.ResultManager.HasSuggestion();
        }


        partial void OnProtocolTextChanged(string oldValue, string newValue)
        {
            // The evaluation checkbox is only enabled for non-whitespace text in an editable
            // dialog. For example, text "   " leaves both it and OK disabled.
            IsCustomerEvaluationIdentifiedEnabled = !string.IsNullOrWhiteSpace(ProtocolText) && ShowOnly == false;
            IsOkEnable = !string.IsNullOrWhiteSpace(ProtocolText) && ShowOnly == false && ProtocolCustomerEvaluation == true;
        }
        partial void OnProtocolCustomerEvaluationChanged(bool oldValue, bool newValue)
        {
            // OK needs all three: non-whitespace text, an editable dialog and a ticked evaluation.
            // This reruns when the evaluation or the protocol text changes.
            IsOkEnable = !string.IsNullOrWhiteSpace(ProtocolText) && ShowOnly == false && ProtocolCustomerEvaluation == true;
        }

        [RelayCommand]
        private void SaveAdditionalTest()
        {
            try
            {
                // If the size check fails, the error is shown and the method returns before
                // anything is closed, so the dialog stays open for editing.
                var protocol_check_response = ProtocolSize.CheckAdditionalTestSize(ProtocolText, 7.5);
                if (protocol_check_response.Success == false)
                {
                    ShowErrorMessage(ProtocolSize.CheckAdditionalTestSizeError);
                    return;
                }

                // Order matters: the test is closed with the entered values before the callback
                // sees them and before a new measuring cycle starts.
                control.CloseAdditionalTest(ProtocolText, ProtocolCustomerEvaluation);

                start_cannabis_measuring?.Invoke(ProtocolText, ProtocolCustomerEvaluation);

                control.StartMeasuringCycleByGuiButton(false);

                // Confirm is only reached if every earlier step succeeded. An exception shows the
                // error and keeps the dialog open, but steps that already ran are not undone.
                Confirm();
            }
            catch (Exception exception)
            {
                string msg = string.Format(Catalog.GetString("Cannot apply additional test \n{0}"), exception.Message);
                ShowErrorMessage(msg, exception);
            }
        }

        [RelayCommand]
        private void CancelView()
        {
            // Cancelling does not close the test; it only tells the callback that nothing was
            // entered.
            start_cannabis_measuring?.Invoke("", false);
            Confirm();
        }
    }
}
