/*
 * Managed mirror of the Win32 WINDOWPLACEMENT structure, laid out sequentially so it can be passed
 * to native window-placement calls.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Braverel.SysUtils
{
  [Serializable]
  [StructLayout( LayoutKind.Sequential )]
  public struct WINDOWPLACEMENT {
    public int Length;
    public int Flags;
    public ShowWindowCommands ShowCmd;
    public System.Drawing.Point MinPosition;
    public System.Drawing.Point MaxPosition;
    public System.Drawing.Rectangle NormalPosition;

    public static WINDOWPLACEMENT Default {
      get {
        WINDOWPLACEMENT result = new WINDOWPLACEMENT();
        // Win32 expects Length to hold the structure's size in bytes, so Default fills it in.
        result.Length = Marshal.SizeOf( result );
        return result;
      }
    }
  }
}
