/*
 * Builds the measurement report PDF inside the constructor with a fit-and-retry loop. Each pass
 * draws the IDraw sections that the page getters return into the shared PdfArgs, which carries the
 * layout, report info, state flags and reference sizes. A first pass runs in TryMode; once every
 * section draws, TryMode is cleared and the same sizes are drawn again for real and saved. A
 * failing section shrinks the reference sizes, and below font 7.9 the report moves to two pages at
 * default sizes. Report country, analysis type, cannabis mode, measurability and match data pick
 * each section.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Ute = Obrinex.Unix;
using Cat = Obrinex.Unix.Catalog;

using Obrinex.Common;
using Obrinex.PdfLib;
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.Spectroscopy;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.Quantification;
using APC=Obrinex.ApoIdentCommon.ApoConfig;

using Obrinex.ApoIdentCore.Reporting.Protocol.Header;
using Obrinex.ApoIdentCore.Reporting.Protocol.Address;
using Obrinex.ApoIdentCore.Reporting.Protocol.SubstanceProperties;
using Obrinex.ApoIdentCore.Reporting.Protocol.Method;
using Obrinex.ApoIdentCore.Reporting.Protocol.Comment;
using Obrinex.ApoIdentCore.Reporting.Protocol.Graphics;
using Obrinex.ApoIdentCore.Reporting.Protocol.Result;
using Obrinex.ApoIdentCore.Reporting.Protocol.Rating;
using Obrinex.ApoIdentCore.Reporting.Protocol.Advice;
using Obrinex.ApoIdentCore.Reporting.Protocol.AdditionalText;
using Obrinex.ApoIdentCore.Reporting.Protocol.FinalResult;
using Obrinex.ApoIdentCore.Reporting.Protocol.TestCertificate;
using Obrinex.ApoIdentCore.Reporting.Protocol.CertificateCheck;
using Obrinex.ApoIdentCore.Reporting.Protocol.Signature;
using Obrinex.ApoIdentCore.Reporting.Protocol.Disclaimer;
using Obrinex.ApoIdentCore.Reporting.Protocol.Footer;
using Obrinex.ApoIdentCore.Reporting.Protocol.Validation;

using Obrinex.ApoIdentCore.Reporting.Protocol.Method;


using Obrinex.PdfPrint;
using Obrinex.ApoIdentCore.SectionManager.Substance;
using SubstanceSelectionType = Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection.SubstanceSelectionType;


namespace Obrinex.ApoIdentCore.Reporting.Protocol
{
	/// <summary>
	/// The whole build happens in the constructor, so a constructed instance already has a saved
	/// PDF at Info.PdfFileFullName for Show and Print to use.
	/// </summary>
	public class GenericProtocol
	{
		public GenericProtocol(ReportData.ReportInfo info)
		{
			Console.WriteLine("Creating report...");

			// The new state starts with Init and TryMode on and CreateTwoPages off, so the first
			// pass creates the layout and only tries the fit.
			Args = new PdfArgs();
			Args.Info = info;
			Args.State = new PdfCreationState();

			// Reference sizes start at the PdfArgs defaults: font 10, line distance 1.5, tab
			// indent 130 and feed 10.
			SetDefaultValues();

			// Each iteration is one drawing pass; the loop is left only by the break after a
			// successful real pass or by an exception.
			while (true)
			{
				try
				{
					bool success = false;

					// In two-page mode page two is drawn only when page one succeeded, and a
					// failure on either page counts as a failed pass.
					if (Args.State.IsSet(PdfCreationStates.CreateTwoPages))
					{
						success = CreatePageOne();

						if (success)
						{
							success = CreatePageTwo();
						}
					}
					else
					{
						success = CreatePageOne();
					}

					if (success)
					{
						// The validation page is appended in both passes, so during TryMode it is
						// already counted into TotalPages before the real pass.
						CreateFirstValidationPage();

						// A successful try pass clears TryMode and loops once more with unchanged
						// sizes to draw for real; only that real pass saves.
						if (Args.State.IsSet(PdfCreationStates.TryMode))
						{
							Args.State.Set(PdfCreationStates.TryMode, false);
						}
						else
						{
							Args.Layout.Save();

							Console.WriteLine("Done.");
							break;
						}
					}
					else
					{
						// Font 7.9 is the floor: from 10 the font steps 10, 9.5, 9, 8.5, 8, 7.5,
						// and only a failed pass at 7.5 switches to two pages or, when already on
						// two pages, gives up.
						if (Args.ReferenceFontSize < 7.9)
						{
							if (!Args.State.IsSet(PdfCreationStates.CreateTwoPages))
							{
								// Switching restores the default sizes, so the two-page layout
								// starts again from font 10.
								Args.State.Set(PdfCreationStates.CreateTwoPages, true);
								SetDefaultValues();
							}
							else if (Args.State.IsSet(PdfCreationStates.CreateTwoPages))
							{
								// The partial file is removed before the exception leaves; that
								// exception then also passes through the catch below, which logs
								// it and calls Delete again.
								Delete();
								throw new PdfLayoutException(Cat.GetString("Cannot create report: Not enough disk space."));
							}
						}
						else
						{
							// Each step lowers the font by exactly 0.5 pt and scales line
							// distance, tab indent and paragraph feed by the same ratio, e.g. from
							// 10 the ratio is 9.5 / 10 = 0.95 and the tab indent goes from 130 to
							// 123.5.
							double lower_scale = (Args.ReferenceFontSize - 0.5) / Args.ReferenceFontSize;

							Args.ReferenceFontSize *= lower_scale;
							Args.ReferenceLineDistance *= lower_scale;
							Args.ReferenceTabIndent *= lower_scale;
							Args.ReferenceParagraphFeed *= lower_scale;
						}
					}
				}
				catch (Exception exc)
				{
					// Any failure, including the layout exception above, removes the partial PDF
					// and is rethrown unchanged.
					Console.WriteLine("Error while creatng report: {0}", exc);
					Delete();
					throw;
				}
			}
		}

		/// <summary>
		/// ReferenceSmallFontSize needs no reset because it is derived from the font size.
		/// </summary>
		private void SetDefaultValues()
		{
			Args.ReferenceTabIndent = PdfArgs.DEFAULT_TAB_INDENT;
			Args.ReferenceFontSize = PdfArgs.DEFAULT_FONT_SIZE;
			Args.ReferenceLineDistance = PdfArgs.DEFAULT_LINE_DISTANCE;
			Args.ReferenceParagraphFeed = PdfArgs.DEFAULT_FEED;
		}

		/// <summary>
		/// This method creates the first report sheet.
		/// </summary>
		private bool CreatePageOne()
		{
			// The layout, and with it the PDF file and its metadata, is created only on the first
			// pass; every later pass, including the real one, reuses it.
			if (Args.State.IsSet(PdfCreationStates.Init))
			{
				Args.Layout = new Layout(PdfPageSizes.A4_PORTRAIT, Args.Info.PdfFileFullName);

				Args.Layout.PDF.SetAuthor(Args.Info.Company);
				Args.Layout.PDF.SetTitle(Cat.GetString("Measurement report"));
				Args.Layout.PDF.SetSubject(Cat.GetString("Measurement report"));

				Args.State.Set(PdfCreationStates.Init, false);
			}

			// The page-bound getters compare CurrentPage with their page argument, so it must be
			// set before the drawing list is built.
			Args.State.CurrentPage = 1;

			if (Args.State.IsSet(PdfCreationStates.TryMode))
			{
				// Page counts are recorded only while trying, so the real pass keeps the total
				// found by the successful try pass.
				Args.State.TotalPages = 1;
			}

			Args.Layout.SimulateDrawing = Args.State.IsSet(PdfCreationStates.TryMode);

			// Position, margins and line distance are reset on every pass so a retry starts at the
			// top of the page with the current reference line distance.
			Args.Layout.YPosition = 0;
			Args.Layout.XPosition = 0;
			Args.Layout.RightMargin = PdfArgs.DEFAULT_RIGHT_MARGIN;
			Args.Layout.LowerMargin = PdfArgs.DEFAULT_LOWER_MARGIN;
			Args.Layout.LineDistance = Args.ReferenceLineDistance;

			foreach (IDraw drawable in GetPageOneDrawings())
			{
				// The first section that returns false ends the pass; the sections after it are
				// not drawn, and the constructor shrinks or splits.
				if (!drawable.Draw(Args)) return false;
			}

			return true;
		}

		/// <summary>
		/// Page two keeps the margins and line distance page one set; only the position is reset.
		/// </summary>
		private bool CreatePageTwo()
		{
			Args.Layout.AddNewPage();
			Args.State.CurrentPage = 2;

			Args.Layout.YPosition = 0;
			Args.Layout.XPosition = 0;

			if (Args.State.IsSet(PdfCreationStates.TryMode))
			{
				Args.State.TotalPages = 2;
			}

			foreach (IDraw drawable in GetPageTwoDrawings())
			{
				if (!drawable.Draw(Args)) return false;
			}

			return true;
		}

		/// <summary>
		/// Appends one validation page after the last report page for German, Austrian and Swiss
		/// reports of non-quantification analyses that carry validation info, e.g. it becomes page
		/// 3 in two-page mode.
		/// </summary>
		private void CreateFirstValidationPage()
		{
			// only for DE
			if (Args.Info.ReportCountry != ReportCountryType.Germany
			&&  Args.Info.ReportCountry != ReportCountryType.Austria
			&&  Args.Info.ReportCountry != ReportCountryType.Switzerland)
			{
				return;
			}

			// not for quantification
			if (Args.Info.AnalysisType == AnalysisType.Quantification)
			{
				return;
			}

			// only if the substance report already has been validated
			if (Args.Info.ValidationReportInfo == null)
			{
				return;
			}

			// create new page
			Args.Layout.AddNewPage();
			Args.State.CurrentPage++;

			Args.Layout.YPosition = 0;
			Args.Layout.XPosition = 0;

			if (Args.State.IsSet(PdfCreationStates.TryMode))
			{
				Args.State.TotalPages++;
			}

			var validation = new DeValidation(Args);
			validation.Draw();
		}

		/// <summary>
		/// Opens the saved PDF with the platform's handler for the path; an empty path or a missing
		/// file raises an exception instead.
		/// </summary>
		public void Show()
		{
			if (!string.IsNullOrEmpty(Args.Info.PdfFileFullName)
			&&  new FileInfo(Args.Info.PdfFileFullName).Exists)
			{
				Ute.Process.OpenUri(Args.Info.PdfFileFullName);
			}
			else
			{
				throw new Exception(Cat.GetString("No report available."));
			}
		}

		public void Print()
		{
			PdfPrinting.Print(Args.Info.PdfFileFullName);
		}

		/// <summary>
		/// Saves the layout, then deletes the file; every error is swallowed, including a layout
		/// that was never created, so the cleanup does not replace the exception being rethrown.
		/// </summary>
		private void Delete()
		{
			try
			{
				Args.Layout.Save();
				File.Delete(Args.Info.PdfFileFullName);
			}
			catch (Exception) { }
		}

		#region Properties

		/// <summary>
		/// Shared by every section: each IDraw receives this same object and reads the info, state
		/// and reference sizes from it.
		/// </summary>
		protected PdfArgs Args
		{
			get; set;
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Gets all elements to draw such like sections.
		/// </summary>
		/// <returns>list of sections</returns>
		protected List<IDraw> GetPageOneDrawings()
		{
			// List order is the top-to-bottom drawing order, and getters return null for sections
			// that do not apply. The closing sections, from final result to disclaimer, are asked
			// for page 1 and drop out in two-page mode, so they move to page two.
			List<IDraw> drawings = new List<IDraw>();
			IDraw drawing = null;

			drawing = GetHeader();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetAddress();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetSubstanceProperties();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetMethod();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetComment();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetGraphics();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetResult();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetRating();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetClassificationAdvice();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetAdditionalTest();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetFinalResult(1);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetTestCertificate(1);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetCertifcationControl(1);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetCannabisAdvice(1);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetSignature(1);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetDisclaimer(1);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetFooter();
			if (drawing != null) drawings.Add(drawing);

			return drawings;
		}

		protected List<IDraw> GetPageTwoDrawings()
		{
			// Page two repeats header, address, substance properties and additional test, then
			// carries the closing sections that page one left out, and the footer.
			List<IDraw> drawings = new List<IDraw>();
			IDraw drawing = null;

			drawing = GetHeader();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetAddress();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetSubstanceProperties();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetAdditionalTest();
			if (drawing != null) drawings.Add(drawing);

			drawing = GetFinalResult(2);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetTestCertificate(2);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetCertifcationControl(2);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetCannabisAdvice(2);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetSignature(2);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetDisclaimer(2);
			if (drawing != null) drawings.Add(drawing);

			drawing = GetFooter();
			if (drawing != null) drawings.Add(drawing);

			return drawings;
		}

		/// <summary>
		/// Gets sections such like the header
		/// </summary>
		/// <returns>section</returns>
		protected IDraw GetHeader()
		{
			// A third-party selection takes precedence over cannabis mode, which takes precedence
			// over quantification; only then is the country used, and a country without its own
			// case falls to the US header.
			IDraw header = null;

			// Substance Reports of Thirdparty Substances
            if (Args.Info.SelectionType == SubstanceSelectionType.ThirdParty)
            {
                header = new CommonThirdPartyHeader();
            }
            // Classification
			else if (Args.Info.IsCannabisMode)
			{
				header = new CommonCannabisHeader(); 
			}
			// Quantification
			else if (Args.Info.AnalysisType == AnalysisType.Quantification)
			{
				header = new CommonQuantificationHeader(); 
			}
			else
			{
#pragma warning disable IDE0010
				switch (Args.Info.ReportCountry)
				{
					case ReportCountryType.Austria:
						header = new DeAtHeader();
						break;
					case ReportCountryType.Germany:
						header = new DeDeHeader();
						break;
					case ReportCountryType.Switzerland:
						header = new DeChHeader();
						break;
					case ReportCountryType.Brazil:
						header = new PtBrHeader();
						break;
					default:
					case ReportCountryType.Usa:
						header = new EnUsHeader();
						break;
				}
#pragma warning restore IDE0010
			}

			return header;
		}

		/// <summary>
		/// Gets sections such like the addresses 
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetAddress()
		{
			IDraw address = null;

			address = new CommonAddress();

			return address;
		}

		/// <summary>
		/// Gets sections such like the substance properties
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetSubstanceProperties()
		{
			// Cannabis mode, then quantification, then country decides; Germany and Brazil have
			// their own sections and every other country gets the common one.
			IDraw substanceProperties = null;

			// Classification
			if (Args.Info.IsCannabisMode)
			{
				substanceProperties = new CommonCannabisSubstanceProperties(); 
			}
			// Quantification
			else if (Args.Info.AnalysisType == AnalysisType.Quantification)
			{
				substanceProperties = new QuantificationSubstanceProperties(); 
			}
			else
			{
				switch (Args.Info.ReportCountry)
				{
					case ReportCountryType.Germany:
						substanceProperties = new GermanySubstanceProperties();
						break;
					case ReportCountryType.Brazil:
						substanceProperties = new BrazilSubstanceProperties();
						break;
					default:
					case ReportCountryType.Usa:
					case ReportCountryType.Austria:
					case ReportCountryType.Switzerland:
						substanceProperties = new CommonSubstanceProperties();
						break;
				}
			}

			return substanceProperties;
		}

		/// <summary>
		/// Gets sections such like the method
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetMethod()
		{
			// Stays null, so there is no method section, when the report is neither cannabis nor
			// quantification and the substance is not measurable.
			IDraw method = null;

			// Classification
			if (Args.Info.IsCannabisMode)
			{
				method = new CommonCannabisMethod(); 
			}
			// Quantification
			else if (Args.Info.AnalysisType == AnalysisType.Quantification)
			{
				method = new QuantificationnMethod(); 
			}
			else if (Args.Info.IsMeasurable)
			{
				method = new CommonMethod();
			}

			return method;
		}

		/// <summary>
		/// Gets sections such like the comment 
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetComment()
		{
			IDraw comment = null;

			comment = new CommonComment();

			return comment;
		}

		/// <summary>
		/// Gets sections such like the graphic
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetGraphics()
		{
			IDraw graphics = null;

			// Non-measurable substances get the not-measurable graphic; for measurable ones the
			// result type picks the plot, and a result type without a case leaves graphics null,
			// so no graphics section is drawn.
			if (!Args.Info.IsMeasurable)
			{
				graphics = new CommonNotMeasurableGraphics();
			}
			else
			{
				switch (Args.Info.ResultType)
				{
					// Classification
					case AnalysisResultType.Quantification:
						graphics = new CommonCannabisGraphics();
						break;
					// PCA
					case AnalysisResultType.RoughIdentification:
						graphics = new CommonPcaGraphics();
						break;	
					// RNN
					case AnalysisResultType.LibraryMatchIdentification:
						graphics = new CommonRnnGraphics();
						break;						
				}
			}

			return graphics;
		}

		/// <summary>
		/// Gets sections such like the result
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetResult()
		{
			// There is no result section at all for non-measurable substances.
			if (!Args.Info.IsMeasurable)
			{
				return null;
			}

			IDraw result = null;

			// Classification - Cannabis
			if (Args.Info.IsCannabisMode)
			{
				// Cannabis mode selects by whether its result is trustable, quantification by
				// whether its result is valid; otherwise a match splits into a single
				// identification or a classification, and a non-match gets the negative result.
				if (!Args.Info.CannabisResultIsTrustable) 
				{
					result = new CommonNegativeCannabisResult(); 
				}
				else 
				{
					result = new CommonPositiveCannabisResult(); 
				}
			}
			// Quantification
			else if (Args.Info.AnalysisType == AnalysisType.Quantification)
			{
				if (!Args.Info.IsQuantificationResultValid) 
				{
					result = new NegativeQuantificationResult(); 
				}
				else 
				{
					result = new PositiveQuantificationResult(); 
				}
			}
			// Classification
			else
			{
				// Match
				if (Args.Info.IsMatch)
				{
					// Single
					if (Args.Info.ClassificationType == ClassificationType.Identified)
					{
						result = new CommonPositiveSingleResult();
					}
					// Classification
					else
					{
						result = new CommonPositiveClassificationResult();
					}
				}
				// No Match
				else
				{
					result = new CommonNegativeResult();
				}
			}

			return result; 
		}

		/// <summary>
		/// Gets sections such like the rating
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetRating()
		{
			if (!Args.Info.IsMeasurable)
			{
				return null;
			}

			IDraw rating = null;

			// A cannabis result is rated only when trustable; outside cannabis mode only
			// identification analyses are rated, and other analysis types get none.
			if (Args.Info.IsCannabisMode)
			{
				if (Args.Info.CannabisResultIsTrustable) 
				{
					rating = new CommonQuantificationRating(); 
				}
			}
			// Identification
			else if (Args.Info.AnalysisType == AnalysisType.Identification)
			{
				rating = new CommonRating();
			}

			return rating;
		}

		/// <summary>
		/// Gets sections such like the advice
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetClassificationAdvice()
		{
			// Advice appears only for measurable, non-quantification analyses classified as
			// DifferentRestrictedSimilarity.
			if (Args.Info.AnalysisType == AnalysisType.Quantification)
			{
				return null;
			}

			// Only for measured substances
			if (!Args.Info.IsMeasurable)
			{
				return null;
			}

			// Only for classification
			if (Args.Info.ClassificationType != ClassificationType.DifferentRestrictedSimilarity)
			{
				return null;
			}

			var advice = new CommonClassificationAdvice();

			return advice;
		}

		/// <summary>
		/// Gets sections such like the additional test
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetAdditionalTest()
		{
			// Always returned, so in two-page mode the additional test appears on both pages.
			return new CommonAdditionalTest();
		}

		/// <summary>
		/// Gets sections such like the final result
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetFinalResult(int page)
		{
			// The page-bound getters open with this pair of checks: the section belongs only to
			// the given page, and page 1 drops it in two-page mode.
			if (Args.State.CurrentPage != page) return null;

			// not if quantified
			if (Args.Info.AnalysisType == AnalysisType.Quantification)
			{
				return null;
			}

			// not on the first page if created on two pages
			if (Args.State.CurrentPage == 1 && Args.State.IsSet(PdfCreationStates.CreateTwoPages))
			{
				return null;
			}

			// no final result option in substance report
			if (Args.Info.ClassificationType != ClassificationType.DifferentRestrictedSimilarity && Args.Info.IsMeasurable && Args.Info.IsMatch)
			{
				return null;
			}

			// Reached for non-measurable substances, for non-matches and for
			// DifferentRestrictedSimilarity; e.g. a measurable match classified as Identified
			// returned null above.
			var scoreSheet = new CommonFinalResult(); ;
			return scoreSheet;
		}

		/// <summary>
		/// Gets sections such like the test certificate
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetTestCertificate(int page)
		{
			// Plain quantification never gets a test certificate, while quantification in cannabis
			// mode does.
			if (Args.Info.AnalysisType == AnalysisType.Quantification && !Args.Info.IsCannabisMode)
			{
				return null;
			}

			if (Args.State.CurrentPage != page) return null;

			// not on the first page if created on two pages
			if (Args.State.CurrentPage == 1 && Args.State.IsSet(PdfCreationStates.CreateTwoPages))
			{
				return null;
			}

			var testCertificate = new CommonTestCertificate();
			return testCertificate;
		}

		/// <summary>
		/// Gets sections such like the cerification control
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetCertifcationControl(int page)
		{
			if (Args.State.CurrentPage != page) return null;

			// not on the first page if created on two pages
			if (Args.State.CurrentPage == 1 && Args.State.IsSet(PdfCreationStates.CreateTwoPages))
			{
				return null;
			}

			// Only German, non-third-party reports with CertificationControl set get this section,
			// and plain quantification is excluded.
			if (Args.Info.ReportCountry != ReportCountryType.Germany) return null;

			// Substance Reports of Thirdparty Substances
			if (Args.Info.SelectionType == SubstanceSelectionType.ThirdParty) return null;

			if (!Args.Info.CertificationControl) return null;

			// Quantification
			if (!Args.Info.IsCannabisMode && Args.Info.AnalysisType == AnalysisType.Quantification) return null;

			var testCertificate = new DeDeCertificationControl();
			return testCertificate;
		}

		/// <summary>
		/// Gets sections such like the cannabis advice
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetCannabisAdvice(int page)
		{
			if (Args.State.CurrentPage != page) return null;

			// not on the first page if created on two pages
			if (Args.State.CurrentPage == 1 && Args.State.IsSet(PdfCreationStates.CreateTwoPages))
			{
				return null;
			}

			// cannabis only
			if (!Args.Info.IsCannabisMode) return null;


			// Only cannabis-mode reports get this advice.
			var advice = new CommonCannabisAdvice();
			return advice;
		}

		/// <summary>
		/// Gets sections such like the signature
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetSignature(int page)
		{
			if (Args.State.CurrentPage != page) return null;

			// not on the first page if created on two pages
			if (Args.State.CurrentPage == 1 && Args.State.IsSet(PdfCreationStates.CreateTwoPages))
			{
				return null;
			}

			// Plain quantification uses its own signature whatever the country; otherwise Germany
			// distinguishes third-party selections, and every other country gets the common
			// signature.
			if (Args.Info.AnalysisType == AnalysisType.Quantification && !Args.Info.IsCannabisMode)
			{
				return new QuantificationSignature();
			}

			if (Args.Info.ReportCountry == ReportCountryType.Germany)
			{
				// Substance Reports of Thirdparty Substances
				if (Args.Info.SelectionType == SubstanceSelectionType.ThirdParty)
				{
					return new DeDeThirdPartySignature();
				}
				else
				{
					return new DeDeSignature();
				}
			}
			else
			{
				return new CommonSignature();
			}
		}

		/// <summary>
		/// Gets sections such like the disclaimer
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetDisclaimer(int page)
		{
			if (Args.State.CurrentPage != page) return null;

			// not on the first page if created on two pages
			if (Args.State.CurrentPage == 1 && Args.State.IsSet(PdfCreationStates.CreateTwoPages))
			{
				return null;
			}

			//no disclaimer for cannabis
			if (Args.Info.IsCannabisMode) return null;

			// not for identification
			if (Args.Info.AnalysisType == AnalysisType.Identification) return null;

			// Only non-cannabis reports whose analysis type is not identification get the
			// quantification disclaimer.
			var disclaimer = new QuantificationDisclaimer();
			return disclaimer;
		}

		/// <summary>
		/// Gets sections such like the footer
		/// </summary>
		/// <returns>section</returns>
		private IDraw GetFooter()
		{
			return new CommonFooter();
		}

		#endregion Methods
	}
}
