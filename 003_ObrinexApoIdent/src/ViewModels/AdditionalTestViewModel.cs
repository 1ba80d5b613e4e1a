/*
 * Dialog view model for editing an additional test's protocol text and customer evaluation. The
 * constructor loads both from the control's result manager, each text edit decides whether the
 * evaluation can be set, and saving hands both values back to the control before confirming the
 * dialog.
 */
using System;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Obrinex.ApoIdentCore;

using static Obrinex.Unix.Catalog;

namespace Obrinex.ApoIdent.ViewModels
{
    public partial class AdditionalTestViewModel : DialogViewModel
    {
        [ObservableProperty]
        private string protocolText;

        [ObservableProperty]
        private bool protocolCustomerEvaluation;

        [ObservableProperty]
        public object isCustomerEvaluationIdentifiedEnabled; // object, because triple logic of null/true/false is desired

        [ObservableProperty]
        private bool isSuggestionVisible;


        public AdditionalTestViewModel(AppControl control)
            : base(control)
        {
            // Assigning through the generated property runs OnProtocolTextChanged, so the enabled
            // flag starts matching the loaded text; if that text is null, no change is raised and
            // the flag stays null.
            ProtocolText               = this.control.ResultManager.CurrentAdditionalTest.CurrentValue;
            ProtocolCustomerEvaluation = this.control.ResultManager.CustomerEvaluationField.GetEntryValue();
            IsSuggestionVisible        = control.ResultManager.HasSuggestion();
        }


        partial void OnProtocolTextChanged(string oldValue, string newValue)
        {
            // Stores a boxed bool, so after any edit the flag is true or false; whitespace-only
            // text counts as empty.
            IsCustomerEvaluationIdentifiedEnabled = !string.IsNullOrWhiteSpace(ProtocolText);
        }


        [RelayCommand]
        private void SaveAdditionalTest()
        {
            try
            {
                control.CloseAdditionalTest(ProtocolText, ProtocolCustomerEvaluation);

                // Reached only when CloseAdditionalTest returns without throwing; a failure goes
                // to the error message instead.
                Confirm();
            }
            catch (Exception error)
            {
                string msg = string.Format(GetString("Cannot save additional test '{0}'"), error.Message);
                ShowErrorMessage(msg, error);
            }
        }


        [RelayCommand]
        private void ShowAdditionalTestRecommendationPdf()
        {
            try
            {
                control.DocumentManager.ShowAdditionalTestRecommendationPdf();
            }
            catch (Exception error)
            {
                // Failures opening the PDF are only written to the console, not shown in the
                // dialog.
                Console.WriteLine(error);
            }
        }
    }
}
