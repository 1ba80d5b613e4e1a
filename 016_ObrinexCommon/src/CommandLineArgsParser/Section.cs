namespace Obrinex.Common.CommandLineArgsParser
{
	/// <summary>A text block of the help.</summary>
	public class Section
	{
		public string Description { get; set; }
	}
}
