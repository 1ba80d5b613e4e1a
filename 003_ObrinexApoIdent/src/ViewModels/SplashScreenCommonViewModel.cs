namespace Obrinex.ApoIdent.ViewModels
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using Obrinex.ApoIdentCore;


    public partial class SplashScreenCommonViewModel : DialogViewModel
    {
        /// <summary>
        /// Title has no default and is expected to be set by the caller.
        /// </summary>
        [ObservableProperty]
        private string title;

        /// <summary>
        /// This text is fixed and not passed through Catalog, so it is not translated.
        /// </summary>
        [ObservableProperty]
        private string message = "Copyright © 2009-2026 Obrinex GmbH";

        public SplashScreenCommonViewModel(AppControl control)
            : base(control)
        {
        }
    }
}
