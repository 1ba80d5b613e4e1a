/*
 * SettingsService has only an empty constructor and holds no state.
 */
using System.Text.Json;
using Avalonia;
using DynamicData;
using Obrinex.ApoIdent.Models;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.Spectroscopy;

namespace Obrinex.ApoIdent.Services
{
    public class SettingsService
    {
        public SettingsService()
        {
        }
    }
}
