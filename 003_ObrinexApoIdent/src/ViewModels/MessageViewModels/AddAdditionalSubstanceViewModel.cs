/*
 * Backs a dialog that asks for a primary and a Latin name for a new substance. The constructor
 * seeds both names, changes to PrimaryName switch CanAddSubstance on or off, and the add command
 * hands both names to the caller's callback before confirming the dialog.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdentCore;
using Obrinex.Unix;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels
{
    public partial class AddAdditionalSubstanceViewModel : DialogViewModel
    {
        [ObservableProperty]
        public partial string ErrorMessage { get; set; }

        [ObservableProperty]
        public partial string Title { get; set; } = Catalog.GetString("Add New Substance");

        [ObservableProperty]
        public partial string PrimaryName { get; set; }

        readonly Func<string, string, Task> close_action;

        [ObservableProperty]
        public partial string LatinName { get; set; }

        [ObservableProperty]
        public partial bool CanAddSubstance { get; set; }

        partial void OnPrimaryNameChanged(string oldValue, string newValue)
        {
            // Whitespace-only input counts as empty, so "  " keeps adding disabled. The generated
            // setter calls this hook only when the value differs, so a null name passed to the
            // constructor leaves CanAddSubstance false.
            CanAddSubstance = !string.IsNullOrWhiteSpace(newValue);
        }

        public AddAdditionalSubstanceViewModel(Func<string, string, Task> close_action, AppControl control, string name, string latinName)
        : base(control)
        {
            this.close_action = close_action;
            Title = Catalog.GetString("Add New Substance");
            PrimaryName = name;
            LatinName = latinName;
        }

        [RelayCommand]
        private void AddAdditionalSubstance()
        {
            // A null callback is skipped. The returned Task is not awaited, so Confirm runs as
            // soon as the callback returns its Task.
            close_action?.Invoke(PrimaryName, LatinName);
            Confirm();
        }
    }
}
