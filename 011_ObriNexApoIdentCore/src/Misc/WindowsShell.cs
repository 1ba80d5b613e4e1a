/*
 * Wraps the Windows shell file-operation API to copy files or directory trees with the shell's own
 * progress dialog. CopyFiles turns the source paths and the destination into the
 * double-null-terminated lists the API reads and copies them to unmanaged memory. It then fills an
 * SHFILEOPSTRUCT for a copy with no flags. A non-zero return or an aborted operation is turned
 * into an exception. The struct and enums follow the native layout and constants.
 */
using System;
using System.Runtime.InteropServices;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Misc
{
  /// <summary>
  /// Class to access Windows file system functions
  /// </summary>
  /// <remarks>
  /// See http://www.codeproject.com/csharp/ShellFileOperations.asp for tips and tricks.
  /// </remarks>
  public class WindowsShell
  {
    /// <summary>
    /// Copies files or directory trees, also showing the standard windows file move UI
    /// </summary>
    /// <param name="source">Source directory to copy</param> 
    /// <param name="destination">Destination directory</param> 
    /// <param name="title">Title of operation to display in windows file dialog</param> 
    public static void CopyFiles(string[] source, string destination, string title)
    {
      string strSource = string.Empty;

      if (source != null && source.Length > 0)
      {
        // Each path is followed by one null character and the whole list by another, so two
        // sources a and b give "a\0b\0\0". With null or no sources the list stays empty.
        foreach (string s in source)
          strSource = strSource + s + '\0';

        strSource += '\0';
      }

      // pTo is also read as a null-separated list, so the destination needs the same two trailing
      // nulls.
      destination += '\0';
      destination += '\0';

      var shf = new SHFILEOPSTRUCT
      {
        hwnd = IntPtr.Zero,
        wFunc = (uint)FileOperations.FO_COPY,
        pFrom = Marshal.StringToHGlobalUni(strSource),
        pTo = Marshal.StringToHGlobalUni(destination),
        fFlags = 0,
        lpszProgressTitle = title,
        fAnyOperationsAborted = 0,
        hNameMappings = IntPtr.Zero
      };

      // SHFileOperation returns zero on success, and any other value becomes a localized
      // exception.
      if (SHFileOperation(ref shf) != 0)
        throw new Exception(Catalog.GetString("File operation failed."));

      // The shell can report a cancelled operation even when the call itself returned zero.
      if (shf.fAnyOperationsAborted != 0)
        throw new Exception(Catalog.GetString("File operation was aborted."));
    }

    /// <summary>
    /// The Unicode charset binds the wide-character entry point, matching the UTF-16 buffers made
    /// by StringToHGlobalUni.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

    [Flags]
    private enum ShellFileOperationFlags
    {
      FOF_MULTIDESTFILES = 0x0001,
      FOF_CONFIRMMOUSE = 0x0002,
      FOF_SILENT = 0x0004,
      FOF_RENAMEONCOLLISION = 0x0008,
      FOF_NOCONFIRMATION = 0x0010,
      FOF_WANTMAPPINGHANDLE = 0x0020,
      FOF_ALLOWUNDO = 0x0040,
      FOF_FILESONLY = 0x0080,
      FOF_SIMPLEPROGRESS = 0x0100,
      FOF_NOCONFIRMMKDIR = 0x0200,
      FOF_NOERRORUI = 0x0400,
      FOF_NOCOPYSECURITYATTRIBS = 0x0800,
      FOF_NORECURSION = 0x1000,
      FOF_NO_CONNECTED_ELEMENTS = 0x2000,
      FOF_WANTNUKEWARNING = 0x4000,
      FOF_NORECURSEREPARSE = 0x8000
    }

    private enum FileOperations
    {
      FO_MOVE = 0x0001,
      FO_COPY = 0x0002,
      FO_DELETE = 0x0003,
      FO_RENAME = 0x0004,
    }

    /// <summary>
    /// Sequential Unicode layout keeps field order and widths in line with the native structure,
    /// and the title is marshaled as a wide-string pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEOPSTRUCT
    {
      public IntPtr hwnd;
      public uint wFunc;
      public IntPtr pFrom;
      public IntPtr pTo;
      public ushort fFlags;
      public int fAnyOperationsAborted;
      public IntPtr hNameMappings;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string lpszProgressTitle;
    }
  }
}
