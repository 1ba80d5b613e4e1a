namespace Obrinex.Common
{
	/// <summary>
	/// Names printed on the documents and reports.
	/// </summary>
	public static class DefaultNames
	{
		public static class Obrinex
		{
			public const string ADDRESS = "Obrinex GmbH";
		}

		public static class IdentServer
		{
			public const string PRODUCTNAME = "Ident Module";
		}

		public static class QuantifierServer
		{
			public const string PRODUCTNAME = "Quantifier Module";
		}
	}
}
