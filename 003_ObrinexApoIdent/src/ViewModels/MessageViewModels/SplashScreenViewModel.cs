/*
 * Keeps the splash screen's title and status text, both recomputed from a SplashScreenState and
 * optional temperatures on each SetMessage call.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.Common.I18n;
using Obrinex.Unix;
using System;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels
{
    public partial class SplashScreenViewModel : DialogViewModel
    {
        [ObservableProperty]
        private string title;

        [ObservableProperty]
        private string message = string.Empty;

        public SplashScreenViewModel(AppControl control) : base(control)
        {
        }

        public void SetMessage(SplashScreenState state, double temperature = Double.NaN, double nominal_temperature = Double.NaN)
        {
            Title = state.xGetI18nString(false);

            // For WarmupProgress both temperatures are shown with one decimal, so 36.5 and 37 give
            // "36.5°C of 37.0°C". If left at their NaN defaults, they print as the culture's NaN
            // symbol. Any state not listed keeps the previous Message, which is empty until first
            // set.
            Message = state switch
            {
                SplashScreenState.None => "Copyright © 2026 Obrinex GmbH",
                SplashScreenState.Start => Catalog.GetString("is starting and will be ready in a few seconds ..."),
                SplashScreenState.StartWarmup => string.Format(Catalog.GetString("start warming up. Please wait ..."), temperature, nominal_temperature),
                SplashScreenState.WarmupProgress => string.Format(Catalog.GetString("warming up ({0:F1}°C of {1:F1}°C). Please wait ..."), temperature, nominal_temperature),
                SplashScreenState.Abort => Catalog.GetString("is cancelling warm-up. Please wait ..."),
                _ => Message,
            };
        }
    }
}
