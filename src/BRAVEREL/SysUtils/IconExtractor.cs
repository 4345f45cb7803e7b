using System.Drawing;

using Braverel.Graphics;

namespace Braverel.SysUtils
{
    /// <summary>
    /// The large icons of a program file (.exe or .dll); none for a file without icons.
    /// </summary>
    public class IconExtractor
    {
        private Icon[] _icons;

        public IconExtractor(string filename_)
        {
            _icons = IconExtractorEx.ExtractIconsFroExe(filename_, true) ?? new Icon[0];
        }

        public int IconCount { get { return _icons.Length; } }
        public Icon[] Icons { get { return _icons; } }
    }
}
