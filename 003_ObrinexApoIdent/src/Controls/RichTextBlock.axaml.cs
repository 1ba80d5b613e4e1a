/*
 * Turns a small markdown-like string into formatted inlines inside the inner `PART_Text` text
 * block. Changes to `Text` call `Render`, which passes the string to `RichTextBlockViewModel`. The
 * view model splits the string with one regex into (text, tag) tuples. The control then maps each
 * tag to a plain `Run`, a bold or italic `Span`, a `HyperlinkButton` or a `LineBreak`. Separately,
 * the control's own style classes are copied onto `PART_Text` whenever they change.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Avalonia.Controls.Documents;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Obrinex.ApoIdent.Controls;

public partial class RichTextBlock : UserControl
{
  RichTextBlockViewModel view_model;

  public static readonly StyledProperty<string> TextProperty =
    AvaloniaProperty.Register<RichTextBlock, string>(nameof(Text), string.Empty);

  public string Text
  {
    get => GetValue(TextProperty);
    set => SetValue(TextProperty, value);
  }

  public RichTextBlock()
  {
    this.InitializeComponent();

    view_model = new RichTextBlockViewModel();

    // `GetObservable` also emits the current value when subscribed, so `Render` runs once during
    // construction and again on every later change to `Text`.
    this.GetObservable(TextProperty).Subscribe(_ => Render());

    this.SyncClasses();

    // Re-copies the classes on every add or remove, so styles that target this control also reach
    // the inner text block.
    this.Classes.CollectionChanged += (_, __) =>
      this.SyncClasses();
  }

  bool _syncing;

  private void SyncClasses()
  {
    // Stops re-entry while a copy is in progress; the `finally` block resets the flag even if
    // copying throws.
    if (_syncing)
      return;

    if (this.PART_Text is null)
      return;

    try
    {
      _syncing = true;

      this.PART_Text.Classes.Clear();

      foreach (var cls in this.Classes)
      {
        // Pseudo-classes such as ":pointerover" begin with a colon and are not copied; blank names
        // are skipped too.
        if (string.IsNullOrWhiteSpace(cls) || cls[0] == ':')
          continue;

        this.PART_Text.Classes.Add(cls);
      }
    }
    finally
    {
      _syncing = false;
    }
  }

  private void Render()
  {
    var text_block = this.FindControl<TextBlock>("PART_Text");

    if (text_block is null)
    {
      return;
    }

    text_block.Inlines.Clear();

    if (string.IsNullOrEmpty(this.Text))
    {
      return;
    }

    this.view_model.InputText = this.Text;
    this.view_model.Render();

    // Each tuple's second item is a tag. `FontWeight` and `FontStyle` tags are boxed enums, so
    // `Equals` compares their values.
    foreach (var item in this.view_model.Data)
    {
      if
      (
        item.Item2.Equals(FontWeight.Regular)
      )
      {
        text_block.Inlines.Add(new Run(item.Item1));
        continue;
      }

      // For links, the tag is the button control built by the view model, and it is added as-is.
      if (item.Item2.GetType() == typeof(HyperlinkButton))
      {
        text_block.Inlines.Add((HyperlinkButton)item.Item2);
        continue;
      }

      if
      (
        item.Item2.Equals(FontWeight.Bold)
      )
      {
        var span = new Span
        {
          FontWeight = FontWeight.Bold
        };

        span.Inlines.Add(new Run(item.Item1));

        text_block.Inlines.Add(span);
        continue;
      }

      if
      (
        item.Item2.Equals(FontStyle.Italic)
      )
      {
        var span = new Span
        {
          FontStyle = FontStyle.Italic
        };

        span.Inlines.Add(new Run(item.Item1));

        text_block.Inlines.Add(span);

        continue;
      }

      // Newline entries are matched by the string tag "newline"; their text is ignored.
      if
      (
        item.Item2.Equals("newline")
      )
      {
        text_block.Inlines.Add(new LineBreak());
        continue;
      }
    }
  }
}

public partial class RichTextBlockViewModel : ObservableObject
{
  [ObservableProperty]
  private string inputText;

  [ObservableProperty]
  private string outputText;

  [ObservableProperty]
  private List<ValueTuple<string, object>> data = new();

  public void Render()
  {
    this.Data.Clear();

    // The regex groups are: 1 for a whole link, with 2 as its label and 3 as an http(s) URL; 4/5
    // for bold; 6/7 for italic; 8/9 for strikethrough; 10/11 for code; 12 for a line break.
    // Alternatives are tried left to right, so "**" is taken as bold before single-star italic.
    // For example, "a **b** c" gives ("a ", Regular), ("b", Bold) and (" c", Regular).
    var regex = new Regex(@"(\[([^\]]+)\]\((https?://[^\s)]+)\))|(\*\*([^*]*)\*\*)|(\*([^*]*)\*)|(~~([^~]+)~~)|(`([^`]+)`)|(\r?\n)", RegexOptions.Compiled);
    int currentIndex = 0;
    foreach (Match match in regex.Matches(this.InputText))
    {
      // Add unformatted text before the match
      if (match.Index > currentIndex)
      {
        this.Data.Add(new ValueTuple<string, object>(InputText.Substring(currentIndex, match.Index - currentIndex), FontWeight.Regular));
      }

      if (match.Groups[1].Success)
      {
        var display_text = match.Groups[2].Value;
        var link_url = match.Groups[3].Value;
        var hyperlink = new Avalonia.Controls.HyperlinkButton()
        {
          NavigateUri = new Uri(link_url, UriKind.RelativeOrAbsolute),
          Foreground = Brushes.Blue,
          Content = display_text,
        };

        this.Data.Add(new ValueTuple<string, object>(display_text, hyperlink));
      }

      if (match.Groups[4].Success)
      {
        this.Data.Add(new ValueTuple<string, object>(match.Groups[5].Value, FontWeight.Bold));
      }
      else if (match.Groups[6].Success)
      {
        this.Data.Add(new ValueTuple<string, object>(match.Groups[7].Value, FontStyle.Italic));
      }
      else if (match.Groups[8].Success)
      {
        // Strikethrough and code content is tagged `Regular`, so it shows as plain text with its
        // markers removed.
        this.Data.Add(new ValueTuple<string, object>(match.Groups[9].Value, FontWeight.Regular));
      }
      else if (match.Groups[10].Success)
      {
        this.Data.Add(new ValueTuple<string, object>(match.Groups[11].Value, FontWeight.Regular));
      }
      else if (match.Groups[12].Success)
      {
        this.Data.Add(new ValueTuple<string, object>("\n", "newline"));
      }

      // Update currentIndex to the end of the match
      currentIndex = match.Index + match.Length;
    }

    // Add remaining unformatted text
    if (currentIndex < InputText.Length)
    {
      // Keeps any text after the last match; with no matches, this is the whole input.
      this.Data.Add(new ValueTuple<string, object>(this.InputText[currentIndex..], FontWeight.Regular));
    }
  }
}
