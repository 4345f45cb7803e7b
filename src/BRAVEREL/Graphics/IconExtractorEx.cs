/*
 * Pulls icons out of a file through the Shell32 ExtractIconEx call and hands them back as managed
 * Icon objects. The single-icon method asks for one icon at a given index and destroys every
 * native handle it received before returning. The array method calls it with indices 0, 1, 2 and
 * so on until one yields null, collecting the results in order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Braverel.Graphics
{
	#region IconExtractorEx Class

	static public class IconExtractorEx
	{
		#region External Calls

		[DllImport("Shell32", CharSet = CharSet.Auto)]
		extern static private int ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phIconLarge, IntPtr[] phIconSmall, int nIcons);

		[DllImport("user32.dll", SetLastError = true)]
		static extern private int DestroyIcon(IntPtr hIcon);

		#endregion

		#region Functions

		static public Icon ExtractIconFromExe(string filename_, bool largeIcon_ )
		{
			return ExtractIconFromExe(filename_, largeIcon_, 0);
		}

		static public Icon ExtractIconFromExe(string filename_, bool largeIcon_, int iconIndex_ )
		{
			// set up our API call variables, plus an results variable
			int iconCount = 0;
			IntPtr[] hSmallIcons = new IntPtr[] { IntPtr.Zero };
			IntPtr[] hLargeIcons = new IntPtr[] { IntPtr.Zero };

			try
			{
				// try and extract the icon(s) from the file
				if (largeIcon_)
				{
					// For small icons the output arrays are swapped, so hLargeIcons[0] always ends
					// up holding the requested size; the other array receives the unwanted size
					// and is cleaned up in finally.
					iconCount = ExtractIconEx(filename_, iconIndex_, hLargeIcons, hSmallIcons, 1);
				}
				else
					iconCount = ExtractIconEx(filename_, iconIndex_, hSmallIcons, hLargeIcons, 1);
				
				// did we succeed?
				if (iconCount > 0)
				{
					if ( hLargeIcons[0] != IntPtr.Zero)
					{
						// The handles are destroyed in finally before the caller ever uses the
						// result, which is why a clone is returned rather than the Icon wrapping
						// the handle.
						return (Icon)Icon.FromHandle( hLargeIcons[0]).Clone();
					}
					else
						return null;
				}
				else // no icons in this file so return null
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				// was not able to extract the icon(s)
				throw new ApplicationException("Could not extract icon", ex);
			}
			finally
			{
				// release resources
				foreach (IntPtr ptr in hLargeIcons)
				{
					if (ptr != IntPtr.Zero)
						DestroyIcon(ptr);
				}

				foreach (IntPtr ptr in hSmallIcons)
				{
					if (ptr != IntPtr.Zero)
						DestroyIcon(ptr);
				}
			}
		}

		static public Icon[] ExtractIconsFroExe(string filename_, bool largeIcon_)
		{
			Icon icon;
			List<Icon> icons = new List<Icon>();
			int iControl = -1;

			// Stops at the first index that gives no icon; a failing extraction throws
			// ApplicationException out of this loop instead.
			while ((icon = ExtractIconFromExe(filename_, largeIcon_, ++iControl)) != null)
			{
				icons.Add(icon);
			}

			if (icons.Count > 0)
			{
				Icon[] iFinalIcons = new Icon[icons.Count];

				iControl = -1;
				foreach(Icon i in icons)
				{
					iFinalIcons[++iControl] = i;
			}

				return iFinalIcons;
			}

			// A file with no icon at index 0 gives null, not an empty array.
			return null;
		}

		#endregion
	}

	#endregion
}
