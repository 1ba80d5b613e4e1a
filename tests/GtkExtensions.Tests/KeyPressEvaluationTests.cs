using System;
using System.Runtime.InteropServices;
using Gtk;
using Obrinex.GtkExtensions;

namespace GtkExtensions.Tests
{
	public class KeyPressEvaluationTests
	{
		// a key press event as Gdk delivers it, with the key and the time in milliseconds
		static KeyPressEventArgs Press(Gdk.Key key, uint time)
		{
			Gui.Init();
			Gdk.Event ev = Gdk.EventHelper.New(Gdk.EventType.KeyPress);
			// GdkEventKey: type, window, send_event, time (guint32), state, keyval
			int time_offset = 2 * IntPtr.Size + 4;
			Marshal.WriteInt32(ev.Handle, time_offset, unchecked((int) time));
			Marshal.WriteInt32(ev.Handle, time_offset + 8, (int) key);
			var args = new KeyPressEventArgs();
			args.Args = new object[] { new Gdk.EventKey(ev.Handle) };
			return args;
		}

		// the start key, then `keys` digits 1 ms apart, then Return `return_after` ms after the start key
		static bool Scan(int keys, uint start, uint return_after)
		{
			bool result = KeyPressEvaluation.IsReturnFromScanner(Press(Gdk.Key.numbersign, start));
			for (uint i = 1; i <= keys; i++)
				result |= KeyPressEvaluation.IsReturnFromScanner(Press(Gdk.Key.Key_1, start + i));
			return result | KeyPressEvaluation.IsReturnFromScanner(Press(Gdk.Key.Return, start + return_after));
		}

		[Fact]
		public void ReturnIsTakenAsScanWhenKeysCameFasterThan50MsOnAverage()
		{
			Assert.Equal(Gdk.Key.Return, Press(Gdk.Key.Return, 7).Event.Key);
			Assert.Equal(7u, Press(Gdk.Key.Return, 7).Event.Time);

			Assert.True(Scan(8, 1000, 270));   // a scanner
			Assert.False(Scan(8, 5000, 1080)); // typed by hand
			// the start key counts twice: 10 keys, so 499 ms pass and 500 ms do not
			Assert.True(Scan(8, 10000, 499));
			Assert.False(Scan(8, 20000, 500));
			// a Return long after the last start key is passed on
			Assert.False(KeyPressEvaluation.IsReturnFromScanner(Press(Gdk.Key.Return, 40000)));
		}
	}
}
