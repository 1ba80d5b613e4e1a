/*
 * Checks whether additional-test text fits its box by laying it out as one paragraph in a
 * throwaway PDF in the temp folder: Helvetica at the given size, width 367.5, line distance 1.125
 * and height limit 439. Sizes above 7.51 pass unchecked. Text that is too tall gets one more try
 * with blank lines removed, and the result carries the text measured last and whether it fit; the
 * temp file is deleted afterwards.
 */
using System;
using System.IO;
using System.Linq;

using Obrinex.PdfLib;
using Cat = Obrinex.Unix.Catalog;
using Obrinex.ApoIdentCore.Reporting.Protocol;


namespace Obrinex.ApoIdentCore.Reporting.Protocol
{
	public static class ProtocolSize
	{
		public static readonly string CheckAdditionalTestSizeError = Cat.GetString("The Input text is too long.");

		public static AdditionalCheckResult CheckAdditionalTestSize(string text, double font_size = 7.5)
		{
			if (font_size > 7.51)
			{
				return new AdditionalCheckResult { Text = text, Success = true };
			}

			string filePath = Path.GetTempPath();
			filePath = Path.Combine(filePath, Guid.NewGuid().ToString());

			try
			{
				bool once = false;
				AdditionalCheckResult result;
				Layout layout;

				while (true)
				{
					result = new AdditionalCheckResult();
					result.Text = text;

					// The second pass measures the cleaned text and always ends the loop, so at
					// most two layouts are built.
					if (once)
					{
						result.Text = CleanAdditionalText(text);
					}

					layout = new Layout(PdfPageSizes.A4_PORTRAIT, filePath);
					layout.SetFont(PdfFontTypes.HELVETICA, font_size, PdfColors.Black);
					layout.LineDistance = 1.125;
					layout.YPosition = 0;
					layout.XPosition = 0;

					layout.AddParagraph(result.Text, 367.5);

					System.Console.WriteLine(layout.ParagraphBoundingBox.Height);
					System.Console.WriteLine(layout.ParagraphBoundingBox.Width);

					layout.Save();

					if (once)
					{
						break;
					}

					if (layout.ParagraphBoundingBox.Height <= 439)
					{
						result.Success = true;
						return result;
					}

					once = true;
				}

				result.Success = (layout.ParagraphBoundingBox.Height <= 439);

				return result;
			}
			finally
			{
				try
				{
					if (File.Exists(filePath))
					{
						File.Delete(filePath);
					}
				}
				catch (Exception ex)
				{
					System.Console.WriteLine("Could not clean tmp file: {0}", ex);
				}
			}
		}

		private static string CleanAdditionalText(string text)
		{
			// Null becomes empty, blank and whitespace-only lines are dropped and line ends become
			// \n, e.g. "a\r\n\r\n  \nb" gives "a\nb".
			text = (text ?? "").Trim();
			string[] lines = text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

			lines = lines.Where(line => !string.IsNullOrEmpty(line.Trim())).ToArray();

			return string.Join("\n", lines);
		}

		public class AdditionalCheckResult
		{
			public string Text { get; set; }
			public bool Success { get; set; }
		}
	}
}
