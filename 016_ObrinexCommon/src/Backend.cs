using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Obrinex.Common
{
	/// <summary>
	/// Starts the drawing toolkit that the Gtk-based parts (bitmaps, PDF images, plots, label and
	/// report drawings) use, under whichever GUI toolkit hosts the program.
	/// </summary>
	public static class Backend
	{
		public enum BackendToolkitType
		{
			GTK,
			Avalonia,
		}

		// GtkSharp names its native libraries by their Windows file names.
		static readonly Dictionary<string, string> linux_library_names = new Dictionary<string, string> {
			{ "libglib-2.0-0.dll", "libglib-2.0.so.0" },
			{ "libgobject-2.0-0.dll", "libgobject-2.0.so.0" },
			{ "libgio-2.0-0.dll", "libgio-2.0.so.0" },
			{ "libgtk-3-0.dll", "libgtk-3.so.0" },
			{ "libgdk-3-0.dll", "libgdk-3.so.0" },
			{ "libgdk_pixbuf-2.0-0.dll", "libgdk_pixbuf-2.0.so.0" },
			{ "libcairo-2.dll", "libcairo.so.2" },
			{ "libpango-1.0-0.dll", "libpango-1.0.so.0" },
			{ "libpangocairo-1.0-0.dll", "libpangocairo-1.0.so.0" },
			{ "libatk-1.0-0.dll", "libatk-1.0.so.0" },
		};

		static bool native_libraries_mapped;
		static bool initialized;

		/// <summary>
		/// Maps GtkSharp's library names to this system's (Linux only) and, with
		/// <paramref name="init_gtk"/>, initialises Gtk. Later calls do nothing.
		/// </summary>
		public static void Init (BackendToolkitType toolkit, bool init_gtk)
		{
			if (initialized)
				return;
			initialized = true;
			InitNativeLibraries ();
			if (init_gtk)
				Gtk.Application.Init ();
		}

		internal static void InitNativeLibraries ()
		{
			if (native_libraries_mapped || !OperatingSystem.IsLinux ())
				return;
			native_libraries_mapped = true;
			foreach (Assembly assembly in new [] {
				typeof (GLib.Object).Assembly, typeof (GLib.Application).Assembly, typeof (Gtk.Widget).Assembly,
				typeof (Gdk.Pixbuf).Assembly, typeof (Cairo.Context).Assembly, typeof (Pango.Layout).Assembly,
				typeof (Atk.Object).Assembly }) {
				NativeLibrary.SetDllImportResolver (assembly, Resolve);
			}
		}

		static IntPtr Resolve (string name, Assembly assembly, DllImportSearchPath? path)
		{
			if (linux_library_names.TryGetValue (name, out string linux_name))
				return NativeLibrary.Load (linux_name, assembly, path);
			return IntPtr.Zero;
		}
	}
}
