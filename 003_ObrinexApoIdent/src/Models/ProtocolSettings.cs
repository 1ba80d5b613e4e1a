/*
 * Holds one set of protocol settings: a profile dictionary, a customer number, a name and a scan
 * integration time in milliseconds with a declared range of 10 to 10000 and a default of 120.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdentCommon.ApoConfig;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;

namespace Obrinex.ApoIdent.Models;

public partial class ProtocolSettings : ObservableObject
{
    /// <summary>
    /// The generator turns this field into an AllProfiles property with change notification;
    /// AllProfil below is separate storage, so setting one leaves the other as it was.
    /// </summary>
    [ObservableProperty]
    private Dictionary<string, ProfileSettings> allProfiles = default!;
    public Dictionary<string, ProfileSettings> AllProfil
    {
        get;
        set;
    }

    /// <summary>
    /// Has no initializer, so it is null until assigned even though the type is non-nullable.
    /// </summary>
    [Category("DataValidation")]
    [DisplayName("Kundennummer")]
    public string Kundennummer
    {
        get; set;
    }

    public string Name { get;set; } = "Name";

    // ----------------------------------------------------
    // MESSUNG
    // ----------------------------------------------------
    [Category("Messung")]
    [DisplayName("Integrationszeit (ms)")]
    [Range(10, 10000)]
    [Description("Integrationszeit je Scan in Millisekunden.")]
    public int IntegrationszeitMs { get; set; } = 120;
}
