using Obrinex.Common;

// Gtk is single-threaded: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GtkExtensions.Tests
{
	static class Gui
	{
		static Gui()
		{
			Backend.Init(Backend.BackendToolkitType.GTK, true);
		}

		/// <summary>Call before any Gtk, Cairo or Pango use.</summary>
		public static void Init() { }
	}
}
