/*
 * Wraps an identification substance record as an observable model for an Avalonia view. The copy
 * constructor takes each property from the source and then works out the display fields once: a
 * comma-joined synonym string, newline-joined tooltip texts for Latin and alternative names with
 * flags for whether each is non-empty, and a brush chosen by whether the classification is
 * user-defined. Color and BackColor are worked out again on every read from the classification
 * type and the analysis type, and return hex strings without a leading '#'. Later changes to the
 * name lists don't update the derived text fields.
 */
namespace Obrinex.ApoIdent.Models;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;

public partial class Substance : ObservableObject, IIdentSubstance
{
    public Substance()
    {
    }
    /// <summary>
    /// Returns the primary default name, which is an empty string for an object built with the
    /// parameterless constructor.
    /// </summary>
    public override string ToString()
    {
        return PrimaryDefaultName;
    }

    /// <summary>
    /// As a plain computed getter it raises no change notification of its own when Classification
    /// or AnalysisType changes.
    /// </summary>
    public string Color
    {
        get
        {
            return GetColorHexCode();
        }
    }

    public string BackColor
    {
        get
        {
            return GetColorBackCodeHexCode();
        }
    }

    private string GetColorHexCode()
    {
        // A null Classification and any type other than the three named arms both fall to the last
        // arm. Identified gives "FFFFFF" under AnalysisType.Identification and "008000" under any
        // other analysis type.
        return Classification?.ClassificationType switch
        {
            ClassificationType.Identified => AnalysisType == AnalysisType.Identification ? "FFFFFF" : "008000",   // weiß - grün
            ClassificationType.DifferentRestrictedSimilarity => "FFFF00",                                                         // gelb
            ClassificationType.DifferentInadequateSimilarity => "000000",                                                 // schwarz
            _ => "FF0000",                                                                                  // rot
        };
    }
    private string GetColorBackCodeHexCode()
    {
        // Follows the same arms as the foreground switch, so Identified under
        // AnalysisType.Identification gives "FFFFFF" for both the foreground and the background.
        return Classification?.ClassificationType switch
        {
            ClassificationType.Identified => AnalysisType == AnalysisType.Identification ? "FFFFFF" : "77dd77", // Hintergrund: Grün
            ClassificationType.DifferentRestrictedSimilarity => "FFD700",             // Hintergrund: Gold
            ClassificationType.DifferentInadequateSimilarity => "A9A9A9",     // Hintergrund: Dunkelgrau
            _ => "FF584f",                                      // Hintergrund: Rot
        };
    }

    /// <summary>
    /// Copies the source's values and then works out the text fields from them, so the copying must
    /// run before the joins below.
    /// </summary>
    public Substance(IIdentSubstance substance)
        : this()
    {
        this.AllSubstanceNames = substance.AllSubstanceNames;
        this.HasAlternativeNames = substance.HasAlternativeNames;
        this.AnalysisType = substance.AnalysisType;
        this.Id = substance.Id;
        this.PrimaryDefaultName = substance.PrimaryDefaultName;
        this.PrimaryLatinName = substance.PrimaryLatinName;
        this.OtherDefaultNames = substance.OtherDefaultNames;
        this.OtherLatinNames = substance.OtherLatinNames;
        this.Samples = substance.Samples;
        this.AdditionalSubstanceInfo = substance.AdditionalSubstanceInfo;
        this.CanInsert = substance.CanInsert;
        this.IsVisible = substance.IsVisible;
        this.PdfLinkAdditionalTest = substance.PdfLinkAdditionalTest;
        this.BAKMarking = substance.BAKMarking;
        this.FromUserSelected = substance.FromUserSelected;
        this.Classification = substance.Classification;
        this.ModelClass = substance.ModelClass;
        this.FuzzyScore = substance.FuzzyScore;
        this.BestReferenceName = substance.BestReferenceName;

        // When the source gives a null classification, the brush keeps its field default.
        if (this.Classification != null)
        {
            this.MeasurebilityCategoryColor = this.Classification.IsUserDefined ? Brushes.Gray : Brushes.Red;
        }

        // The order of the joined names follows the order in which the source's name set
        // enumerates them.
        this.Synonyms = string.Join(", ", substance.AllSubstanceNames);



        // Except also removes duplicates. Example: other Latin names ["A","B","B","C"], primary
        // Latin "A" and default names ["C"] leave only "B".
        var latinOthers = this.OtherLatinNames.Except(new[] { this.PrimaryLatinName }).Except(this.OtherDefaultNames);

        this.TooltipLatinNames = string.Join('\n', latinOthers);



        // Drops alternative names that also appear as Latin names, so they aren't listed twice;
        // the primary default name isn't excluded here.
        var alternativeOthers = this.OtherDefaultNames.Except(this.OtherLatinNames);

        this.TooltipAlternativeNames = string.Join('\n', alternativeOthers);

        // A flag is true only when the joined text is non-empty, so a list holding nothing but
        // empty strings still gives false.
        this.HasTooltipLatinNames = !string.IsNullOrEmpty(this.TooltipLatinNames);
        this.HasTooltipAlternativeNames = !string.IsNullOrEmpty(this.TooltipAlternativeNames);
    }

    /// <summary>
    /// Does the same as calling the copy constructor directly.
    /// </summary>
    public static Substance FromIIdentSubstance(IIdentSubstance substance)
    {
        return new Substance(substance);
    }

    [ObservableProperty]
    private string synonyms = string.Empty;

    [ObservableProperty]
    private IEnumerable<string> synonymsList = Array.Empty<string>();

    [ObservableProperty]
    private HashSet<string> allSubstanceNames = new HashSet<string>();

    [ObservableProperty]
    private bool hasAlternativeNames;

    [ObservableProperty]
    private string id = string.Empty;

    [ObservableProperty]
    private string primaryDefaultName = string.Empty;

    [ObservableProperty]
    private string primaryLatinName = string.Empty;

    [ObservableProperty]
    private List<string> otherDefaultNames = new List<string>();

    [ObservableProperty]
    private string tooltipAlternativeNames = string.Empty;

    [ObservableProperty]
    private bool hasTooltipLatinNames;

    [ObservableProperty]
    private bool hasTooltipAlternativeNames;

    [ObservableProperty]
    private List<string> otherLatinNames = new List<string>();

    [ObservableProperty]
    private string tooltipLatinNames = string.Empty;

    [ObservableProperty]
    private List<IdentSample> samples = new List<IdentSample>();

    [ObservableProperty]
    private bool isVisible;

    [ObservableProperty]
    private string pdfLinkAdditionalTest = string.Empty;

    [ObservableProperty]
    private BAKMarkingState bAKMarking;

    [ObservableProperty]
    private bool fromUserSelected;

    /// <summary>
    /// Because this default is non-null, a freshly built Substance gets its colors from the arm for
    /// the enum's default value rather than from the null case.
    /// </summary>
    [ObservableProperty]
    private IdentClassification classification = new IdentClassification { ClassificationType = default };

    [ObservableProperty]
    private IdentModelClass modelClass = new IdentModelClass();

    [ObservableProperty]
    private double fuzzyScore;

    [ObservableProperty]
    private string bestReferenceName = string.Empty;

    [ObservableProperty]
    public AnalysisType analysisType;

    [ObservableProperty]
    public string additionalSubstanceInfo = string.Empty;

    [ObservableProperty]
    public bool canInsert;

    /// <summary>
    /// Stays at this default until the copy constructor finds a non-null classification.
    /// </summary>
    [ObservableProperty]
    private IBrush measurebilityCategoryColor = Brushes.Red;
}
