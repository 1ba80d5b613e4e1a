using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obrinex.Pdf.SubstanceOverview;

// PDFsharp's font resolver and font caches are global, so these tests run one at a time.
[assembly: Xunit.CollectionBehavior (DisableTestParallelization = true)]

namespace Pdf.Tests
{
	public class SubstanceOverviewTests
	{
		/// <summary>
		/// Classification and member count default to empty and 0; only the first substance below
		/// has them.
		/// </summary>
		static PdfSubstanceEntry Substance (string id, string name, string latin_name, string classification = "", int members = 0)
		{
			return new PdfSubstanceEntry {
				SubstanceId = id,
				DefaultNames = new List<string> { name },
				LatinNames = new List<string> { latin_name },
				ClassificationName = classification,
				NumberOfClassificationMembers = members,
			};
		}

		static PdfModelClassEntry Class (string name, params PdfSubstanceEntry[] substances)
		{
			return new PdfModelClassEntry { ModelClassName = name, Substances = substances.ToList () };
		}

		static PdfModelStructure TwoClasses ()
		{
			var structure = new PdfModelStructure { Version = "Models 2024-05", ListOfContentsHeader = "Table of Contents - Available Substances" };
			structure.ModelClasses.Add (Class ("Herbal drugs",
				Substance ("h1", "Peppermint leaf", "Menthae piperitae folium", "Mint leaves", 2),
				Substance ("h2", "Sage leaf", "Salviae officinalis folium")));
			structure.ModelClasses.Add (Class ("Minerals",
				Substance ("m1", "Talc", "Talcum"),
				Substance ("m2", "Zinc oxide", "Zinci oxidum"),
				Substance ("m3", "Magnesium oxide", "Magnesii oxidum")));
			return structure;
		}

		[Fact]
		public void Create_WritesTheContentsAndOneTablePerClass ()
		{
			string pdf = PdfTools.TempPdf ();

			OverviewPdfCreator.Create (TwoClasses (), "Example Pharmacy", pdf, OverviewErrorType.None);

			// Contents (padded to an even page count), then one page per class.
			Assert.Equal (4, PdfTools.PageCount (pdf));
			string contents = PdfTools.Text (pdf, 1);
			Assert.Contains ("Table of Contents - Available Substances", contents);
			// The contents sit on page 1 and a padding page on page 2, so the classes start on
			// pages 3 and 4.
			Assert.Matches (@"Herbal drugs\s+3\s", contents);
			Assert.Matches (@"Minerals\s+4\s", contents);
			Assert.Contains ("Page 1 of 4", contents);
			// The padding page carries no substances.
			Assert.DoesNotContain ("Talc", PdfTools.Text (pdf, 2));

			string herbal = PdfTools.Text (pdf, 3);
			Assert.Matches (@"Classifier:\s+Herbal drugs", herbal);
			Assert.Matches (@"Substance name\s+Latin name\s+Classification", herbal);
			// A classification is printed with its member count in brackets.
			Assert.Matches (@"Peppermint leaf\s+Menthae piperitae folium\s+Mint leaves \(2 substances\)", herbal);
			// Without a classification the line ends after the Latin name.
			Assert.Matches (@"Sage leaf\s+Salviae officinalis folium\s*\n", herbal);
			Assert.Contains ("Page 3 of 4", herbal);

			string minerals = PdfTools.Text (pdf, 4);
			Assert.Matches (@"Classifier:\s+Minerals", minerals);
			Assert.Matches (@"Talc\s+Talcum", minerals);
			Assert.Matches (@"Zinc oxide\s+Zinci oxidum", minerals);
			Assert.Matches (@"Magnesium oxide\s+Magnesii oxidum", minerals);
			Assert.DoesNotContain ("Peppermint", minerals);
		}

		[Fact]
		public void Create_OnAnEmptyList_WritesTheSorryPageOnlyForAnErrorType ()
		{
			string pdf = PdfTools.TempPdf ();
			// An empty structure with an error type gives one page explaining the error.
			OverviewPdfCreator.Create (new PdfModelStructure (), "Example Pharmacy", pdf, OverviewErrorType.NotMeasurablePdf);

			Assert.Equal (1, PdfTools.PageCount (pdf));
			string text = PdfTools.Text (pdf);
			Assert.Contains ("Cannot show the list of not-measurable substances.", text);
			Assert.Contains ("Possible reasons for this error are:", text);
			Assert.Contains ("- There are no entries of not-measurable substances.", text);

			string blank_pdf = PdfTools.TempPdf ();
			// A null structure with no error type gives a single blank page and no exception.
			OverviewPdfCreator.Create (null, "Example Pharmacy", blank_pdf, OverviewErrorType.None);
			Assert.Equal (1, PdfTools.PageCount (blank_pdf));
			Assert.Equal (string.Empty, PdfTools.Text (blank_pdf).Trim ());
		}

		[Fact]
		public void WriteThenRead_GivesTheSameStructure ()
		{
			string file = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName () + ".xml");
			PdfModelStructure written = TwoClasses ();

			PdfModelStructure.Write (written, file);
			PdfModelStructure read = PdfModelStructure.Read (file);
			// Deleted before the assertions, so a failing assertion leaves no file behind.
			File.Delete (file);

			Assert.Equal (written.Version, read.Version);
			Assert.Equal (written.ModelClasses.Select (c => c.ModelClassName), read.ModelClasses.Select (c => c.ModelClassName));
			for (int i = 0; i < written.ModelClasses.Count; i++) {
				var expected = written.ModelClasses [i].Substances;
				var actual = read.ModelClasses [i].Substances;
				Assert.Equal (expected.Select (s => s.SubstanceId), actual.Select (s => s.SubstanceId));
				Assert.Equal (expected.Select (s => s.ClassificationName), actual.Select (s => s.ClassificationName));
				Assert.Equal (expected.SelectMany (s => s.DefaultNames), actual.SelectMany (s => s.DefaultNames));
				Assert.Equal (expected.SelectMany (s => s.LatinNames), actual.SelectMany (s => s.LatinNames));
			}
		}

		[Fact]
		public void Minus_GivesTheSubstancesAndClassesOnlyInTheFirst ()
		{
			PdfModelStructure now = TwoClasses ();
			now.ModelClasses.Add (Class ("Acids", Substance ("a1", "Citric acid", "Acidum citricum")));
			var before = new PdfModelStructure ();
			// Listed in another order than now. Herbal drugs is identical, so it drops out;
			// Minerals lacks m2 and Acids is missing.
			before.ModelClasses.Add (Class ("Minerals", Substance ("m1", "Talc", "Talcum"), Substance ("m3", "Magnesium oxide", "Magnesii oxidum")));
			before.ModelClasses.Add (Class ("Herbal drugs", Substance ("h1", "Peppermint leaf", "Menthae piperitae folium"), Substance ("h2", "Sage leaf", "Salviae officinalis folium")));

			PdfModelStructure difference = now - before;

			// Sorted by class name; classes without new substances are left out.
			Assert.Equal (new [] { "Acids", "Minerals" }, difference.ModelClasses.Select (c => c.ModelClassName));
			Assert.Equal (new [] { "a1" }, difference.ModelClasses [0].Substances.Select (s => s.SubstanceId));
			Assert.Equal (new [] { "m2" }, difference.ModelClasses [1].Substances.Select (s => s.SubstanceId));
			// Subtracting an empty structure gives null, not a copy of now.
			Assert.Null (now - new PdfModelStructure ());
		}
	}
}
