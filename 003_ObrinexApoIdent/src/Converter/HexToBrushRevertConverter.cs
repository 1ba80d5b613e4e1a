/*
 * Chooses black or white text for a Substance from its classification type, and for identified
 * substances also from its analysis type. Any other value, including null, gets black. It exposes
 * a shared Instance and supports one-way binding only.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdent.Models;

namespace Obrinex.ApoIdent.Converter;

public class HexToBrushRevertConverter : IValueConverter
{
  public static readonly HexToBrushRevertConverter Instance = new();

  public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    var text_brush = Brushes.Black;
    if (value is Substance)
    {
      var substance = value as Substance;
      // Identified substances are black only when analysed as Identification.
      // DifferentRestrictedSimilarity is black, and every other type is white.
      text_brush = substance.Classification.ClassificationType switch
      {
        ClassificationType.Identified => substance.AnalysisType == AnalysisType.Identification ? Brushes.Black : Brushes.White,
        ClassificationType.DifferentRestrictedSimilarity => Brushes.Black,
        ClassificationType.DifferentInadequateSimilarity => Brushes.White,
        _ => Brushes.White,
      };
    }

    return text_brush;
  }

  public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
