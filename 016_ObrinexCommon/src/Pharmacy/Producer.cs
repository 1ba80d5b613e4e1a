using System.Collections.Generic;
using System.Linq;

namespace Obrinex.Common.Pharmacy
{
	/// <summary>
	/// Producers and suppliers of pharmacy starting materials in Germany, offered as input
	/// completions for the producer of a sample.
	/// </summary>
	public static class Producer
	{
		static readonly (string Name, string LegalForm) [] producers = {
			("Caesar & Loretz", "GmbH"),
			("Fagron", "GmbH & Co. KG"),
			("Bombastus-Werke", "AG"),
			("Alfred Galke", "GmbH"),
			("Heinrich Klenk", "GmbH & Co. KG"),
			("Hänseler", "AG"),
			("Synopharm", "GmbH & Co. KG"),
			("Merck", "KGaA"),
			("Kräuter Mix", "GmbH"),
		};

		/// <summary>
		/// The producer names, with their legal form appended when <paramref name="with_legal_form"/>
		/// is set, and in alphabetical order when <paramref name="sorted"/> is set.
		/// </summary>
		public static List<string> GetAsList (bool with_legal_form, bool sorted)
		{
			IEnumerable<string> names = producers.Select (p => with_legal_form ? p.Name + " " + p.LegalForm : p.Name);
			if (sorted)
				names = names.Order ();
			return names.ToList ();
		}
	}
}
