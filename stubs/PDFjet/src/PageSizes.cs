// Stand-in for PDFjet.NET's page size classes: { width, height } in points (ISO A3, A4, A5, B5 and
// US Letter), landscape swapping the two.
namespace PDFjet.NET
{
	public static class A3
	{
		public static readonly float[] PORTRAIT = { 842f, 1191f };
		public static readonly float[] LANDSCAPE = { 1191f, 842f };
	}

	public static class A4
	{
		public static readonly float[] PORTRAIT = { 595f, 842f };
		public static readonly float[] LANDSCAPE = { 842f, 595f };
	}

	public static class A5
	{
		public static readonly float[] PORTRAIT = { 420f, 595f };
		public static readonly float[] LANDSCAPE = { 595f, 420f };
	}

	public static class B5
	{
		public static readonly float[] PORTRAIT = { 499f, 709f };
		public static readonly float[] LANDSCAPE = { 709f, 499f };
	}

	public static class Letter
	{
		public static readonly float[] PORTRAIT = { 612f, 792f };
		public static readonly float[] LANDSCAPE = { 792f, 612f };
	}
}
