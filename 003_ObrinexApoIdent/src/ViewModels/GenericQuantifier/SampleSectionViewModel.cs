using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.GuiExtensions;
using System.Collections.Generic;

namespace Obrinex.ApoIdent.ViewModels.GenericQuantifier;

/// <summary>
/// A page section — title plus rows.
/// </summary>
public sealed class SampleSectionViewModel
{
    /// <summary>
    /// Title is never null, so bindings need no fallback.
    /// </summary>
    public string Title        { get; }
    public bool   HasTopTitle  { get; }
    public IReadOnlyList<SampleRowViewModel> Rows { get; }

    /// <summary>Number of rows in this section.</summary>
    public int RowCount => Rows.Count;

    public SampleSectionViewModel(
        string title,
        bool   hasTopTitle,
        IReadOnlyList<SampleRowViewModel> rows)
    {
        Title       = title ?? string.Empty;
        HasTopTitle = hasTopTitle;
        // The list is kept as given and not copied.
        Rows        = rows;
    }
}
