// Stand-in for PDFjet.NET's PDF class (PDFjet.NET is not served): the document that pages are
// added to; Flush writes it, through PDFsharp 6.2.4, to the stream it was made with.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf;

namespace PDFjet.NET
{
	public class PDF
	{
		readonly Stream stream;
		internal readonly PdfDocument Document = new PdfDocument ();
		internal readonly List<Page> Pages = new List<Page> ();

		static PDF ()
		{
			LiberationFontResolver.Install ();
		}

		public PDF (Stream stream)
		{
			this.stream = stream;
		}

		public void SetTitle (string title) => Document.Info.Title = title;

		public void SetSubject (string subject) => Document.Info.Subject = subject;

		public void SetAuthor (string author) => Document.Info.Author = author;

		/// <summary>Ends drawing on every page and writes the document to the stream.</summary>
		public void Flush ()
		{
			foreach (Page page in Pages)
				page.Close ();
			Document.Save (stream, false);
			stream.Flush ();
		}
	}
}
