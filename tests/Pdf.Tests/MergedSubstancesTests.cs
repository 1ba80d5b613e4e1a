using System.Collections.Generic;
using Obrinex.Pdf.MergedSubstances;

namespace Pdf.Tests
{
	public class MergedSubstancesTests
	{
		[Fact]
		public void Create_WritesEachNameBesideItsLatinName ()
		{
			var list = new MergedList {
				Text1 = "These substances are identified as one.",
				Text2 = "End of the list.",
				Version = "Version 2024-05",
				ClassName = "Phytotherapy",
			};
			list.Entries.Add (new SummarizedEntry { DefaultNames = new List<string> { "Peppermint leaf" }, LatinNames = new List<string> { "Menthae piperitae folium" } });
			list.Entries.Add (new SummarizedEntry { DefaultNames = new List<string> { "Chamomile flower", "Camomile" }, LatinNames = new List<string> { "Matricariae flos" } });
			list.Entries.Add (new SummarizedEntry { DefaultNames = new List<string> { "Sage leaf" }, LatinNames = new List<string> { "Salviae officinalis folium" } });
			list.Sort ();
			string pdf = PdfTools.TempPdf ();

			MergedCreator.Create (list, pdf);

			string text = PdfTools.Text (pdf);
			Assert.Equal (1, PdfTools.PageCount (pdf));
			Assert.Matches (@"Substance name\s+Latin name", text);
			Assert.Matches (@"Camomile\s+Matricariae flos\s*\n\s*Chamomile flower\s*\n", text);
			Assert.Matches (@"Peppermint leaf\s+Menthae piperitae folium", text);
			Assert.Matches (@"Sage leaf\s+Salviae officinalis folium", text);
			Assert.Contains ("These substances are identified as one.", text);
			Assert.Contains ("End of the list.", text);
			Assert.Matches (@"Version 2024-05\s+Page 1 of 1", text);
		}

		[Fact]
		public void Create_GoesOnOnTheNextPageWithTheRowsThatDoNotFit ()
		{
			var list = new MergedList { Text1 = "Combined.", Text2 = "End of the list.", Version = "Version 2024-05", ClassName = "Phytotherapy" };
			for (int i = 1; i <= 60; i++)
				list.Entries.Add (new SummarizedEntry { DefaultNames = new List<string> { $"Herb {i:00}" }, LatinNames = new List<string> { $"Herba {i:00}" } });
			string pdf = PdfTools.TempPdf ();

			MergedCreator.Create (list, pdf);

			Assert.Equal (2, PdfTools.PageCount (pdf));
			Assert.Matches (@"Version 2024-05\s+Page 1 of 2", PdfTools.Text (pdf, 1));
			string second = PdfTools.Text (pdf, 2);
			Assert.Contains ("Page 2 of 2", second);
			Assert.Matches (@"Herb 60\s+Herba 60", second);
			Assert.Contains ("End of the list.", second);
		}
	}
}
