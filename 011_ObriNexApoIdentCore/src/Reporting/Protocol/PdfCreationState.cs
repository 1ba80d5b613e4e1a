/*
 * Holds the page counters and bit flags of a report build; a new state has Init and TryMode on and
 * CreateTwoPages off, and Set and IsSet switch and test flags by OR, AND-NOT and a mask compare.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol
{
	/// <summary>
	/// This holds the pdf creation states.
	/// </summary>
	public class PdfCreationState
	{
		#region Fields

		public int CurrentPage = 1;

		#endregion Fields

		#region Constructors

		public PdfCreationState()
		{
			Set(PdfCreationStates.Init, true);
			Set(PdfCreationStates.TryMode, true);
			Set(PdfCreationStates.CreateTwoPages, false);
		}

		#endregion Constructors

		#region Properties

		public int TotalPages
		{
			get; set;
		} = 1;

		public PdfCreationStates Current
		{
			get; set;
		}

		#endregion Properties

		#region Methods

		public void Set(PdfCreationStates state, bool on)
		{
			if (on)
			{
				Current |= state;
			}
			else
			{
				Current &= ~state;
			}
		}

		public bool IsSet(PdfCreationStates state)
		{
			// With a combined mask this is true only when every bit in it is on.
			if ((Current & state) == state)
			{
				return true;
			}

			return false;
		}

		#endregion Methods
	}
}
