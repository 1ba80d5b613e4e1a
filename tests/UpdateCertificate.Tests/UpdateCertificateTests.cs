/*
 * Tests drawing an update certificate PDF: its text for each analysis type and locale, the output
 * name and folder when no file is given, and the version form the drawer requires.
 */
using System;
using System.IO;
using System.Linq;
using Obrinex.AnalysisModule;
using Obrinex.Common.I18n;
using Obrinex.UpdateCertificate;
using Pdf.Tests;

namespace UpdateCertificate.Tests
{
	public class UpdateCertificateTests
	{
		static readonly DateTime date = new DateTime (2024, 3, 5);

		/// <summary>
		/// The version keeps its first two numbers and the dash parts, so 3.1.2-A-B shows as
		/// 3.1-A-B; Invalid is expected to get the quantifier module name.
		/// </summary>
		[Theory]
		[InlineData (AnalysisType.Identification, CatalogLocale.LocaleType.EnglishUS, "IdentModule", "05/03/2024", "Certificate")]
		[InlineData (AnalysisType.Quantification, CatalogLocale.LocaleType.DE_DE, "QuantifierModul", "05.03.2024", "Zertifikat")]
		[InlineData (AnalysisType.Invalid, CatalogLocale.LocaleType.PT_BR, "QuantifierModule", "05/03/2024", "Certificado")]
		public void RunWritesCertificate (AnalysisType type, CatalogLocale.LocaleType locale, string module, string shown_date, string certificate)
		{
			string pdf = PdfTools.TempPdf ();
			try {
				UpdateCertificateDrawer.Run ("3.1.2-A-B", date, type, locale, pdf, false);
				string text = PdfTools.Text (pdf);
				Assert.Contains (certificate, text);
				Assert.Contains (module, text);
				Assert.Contains ("3.1-A-B", text);
				Assert.DoesNotContain ("3.1.2", text);
				Assert.Contains (shown_date, text);
			} finally {
				File.Delete (pdf);
			}
		}

		[Fact]
		public void RunWithoutFileWritesToNewTempFolderUnderPredictedName ()
		{
			string name = UpdateCertificateDrawer.GetOutFilename ("3.1.2-A-B", date, AnalysisType.Identification, CatalogLocale.LocaleType.DE_DE);
			Assert.Equal ("IdentModul-3.1-A-B-Update-Zertifikat.pdf", name);

			// The new folder is found by comparing the temp folders before and after the run:
			// exactly one new folder must be named as a GUID and hold the file.
			string[] before = Directory.GetDirectories (Path.GetTempPath ());
			UpdateCertificateDrawer.Run ("3.1.2-A-B", date, AnalysisType.Identification, CatalogLocale.LocaleType.DE_DE, null, false);
			string folder = Directory.GetDirectories (Path.GetTempPath ()).Except (before)
				.Single (d => Guid.TryParse (Path.GetFileName (d), out _) && File.Exists (Path.Combine (d, name)));
			try {
				Assert.Contains ("IdentModul", PdfTools.Text (Path.Combine (folder, name)));
			} finally {
				Directory.Delete (folder, true);
			}
		}

		[Fact]
		public void VersionKeepsTwoNumbersAndThreeDashParts ()
		{
			// Of 3.2.7-rc-15-extra, only the first two numbers and the first three dash parts are
			// kept.
			Assert.Equal ("IdentModule-3.2-rc-15-Update-Certificate.pdf",
			              UpdateCertificateDrawer.GetOutFilename ("3.2.7-rc-15-extra", date, AnalysisType.Identification, CatalogLocale.LocaleType.EnglishUS));
		}

		[Theory]
		[InlineData ("3.1.2-A")]
		[InlineData ("3-A-B")]
		[InlineData ("")]
		public void VersionInOtherFormThrowsBeforeWriting (string version)
		{
			string pdf = PdfTools.TempPdf ();
			// Fewer than three dash parts, a single number or an empty string throws
			// IndexOutOfRangeException, and the given path must not exist afterwards.
			Assert.Throws<IndexOutOfRangeException> (() => UpdateCertificateDrawer.Run (version, date, AnalysisType.Identification, CatalogLocale.LocaleType.EnglishUS, pdf, false));
			Assert.False (File.Exists (pdf));
		}
	}
}
