using Obrinex.PdfLib;

using Obrinex.ApoIdentCore.Reporting;

namespace Obrinex.ApoIdentCore.Reporting.Protocol
{
	/// <summary>
	/// This class contains all relevant information wich is necessary to create the pdf protocol.
	/// </summary>
	public class PdfArgs
	{
		/// <summary>
		/// The default sizes are the start of each layout pass; the shrink step scales tab indent,
		/// font, line distance and feed together.
		/// </summary>
		public const double DEFAULT_TAB_INDENT = 130;
		public const double DEFAULT_FONT_SIZE = 10;
		public const double DEFAULT_LINE_DISTANCE = 1.5;
		public const double DEFAULT_RIGHT_MARGIN = 60;
		public const double DEFAULT_LOWER_MARGIN = 60;
		public const double DEFAULT_FEED = 10;

		public Layout Layout
		{
			get; set;
		}

		public ReportData.ReportInfo Info
		{
			get; set;
		}

		/// <summary>
		/// Font-size in pt
		/// </summary>
		public double ReferenceFontSize
		{
			get; set;
		}

		/// <summary>
		/// Small font-size in pt
		/// </summary>
		public double ReferenceSmallFontSize
		{
			// Follows the reference size as it shrinks, e.g. 8 pt at a 10 pt font.
			get => 0.8 * ReferenceFontSize;
		}

		public double ReferenceLineDistance
		{
			get; set;
		}

		public double ReferenceParagraphFeed
		{
			get; set;
		}

		public double ReferenceTabIndent
		{
			get; set;
		}

		public PdfCreationState State
		{
			get; set;
		}
	}
}
