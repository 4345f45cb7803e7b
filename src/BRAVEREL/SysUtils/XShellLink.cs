using System;
using System.IO;
using System.Text;

namespace Braverel.SysUtils
{
    /// <summary>
    /// Reads a shell link (.lnk) file: the target path from its link info, the description and
    /// arguments from its string data. The display name is the link's file name.
    /// </summary>
    public class XShellLink
    {
        private const int HAS_ID_LIST = 0x01, HAS_LINK_INFO = 0x02, IS_UNICODE = 0x80;

        private string _target = string.Empty;
        private string _arguments = string.Empty;
        private string _description = string.Empty;
        private string _displayName;

        public XShellLink(string lnkPath_)
        {
            _displayName = Path.GetFileNameWithoutExtension(lnkPath_);
            byte[] data = File.ReadAllBytes(lnkPath_);
            int flags = BitConverter.ToInt32(data, 0x14);
            int at = BitConverter.ToInt32(data, 0);    // header size
            if ((flags & HAS_ID_LIST) != 0)
                at += 2 + BitConverter.ToUInt16(data, at);
            if ((flags & HAS_LINK_INFO) != 0)
            {
                // a local target: base path + common path suffix, the Unicode forms when the header has them
                bool unicode = BitConverter.ToInt32(data, at + 4) >= 0x24;
                if ((BitConverter.ToInt32(data, at + 8) & 1) != 0)
                    _target = LinkInfoString(data, at, unicode ? 28 : 16, unicode) + LinkInfoString(data, at, unicode ? 32 : 24, unicode);
                at += BitConverter.ToInt32(data, at);
            }
            // string data: name (description), relative path, working dir, arguments; each flagged from 0x04 up
            string[] strings = new string[4];
            bool wide = (flags & IS_UNICODE) != 0;
            for (int i = 0; i < strings.Length; i++)
            {
                if ((flags & (0x04 << i)) != 0)
                {
                    int count = BitConverter.ToUInt16(data, at) * (wide ? 2 : 1);
                    strings[i] = (wide ? Encoding.Unicode : Encoding.Default).GetString(data, at + 2, count);
                    at += 2 + count;
                }
            }
            _description = strings[0] ?? string.Empty;
            _arguments = strings[3] ?? string.Empty;
        }

        // The null-terminated string at the offset stored at field_ of the link info.
        private static string LinkInfoString(byte[] data_, int linkInfo_, int field_, bool unicode_)
        {
            int start = linkInfo_ + BitConverter.ToInt32(data_, linkInfo_ + field_), end = start;
            if (unicode_)
            {
                while (data_[end] != 0 || data_[end + 1] != 0)
                    end += 2;
                return Encoding.Unicode.GetString(data_, start, end - start);
            }
            while (data_[end] != 0)
                end++;
            return Encoding.Default.GetString(data_, start, end - start);
        }

        public string Target { get { return _target; } }
        public string Arguments { get { return _arguments; } }
        public string Description { get { return _description; } }
        public string DisplayName { get { return _displayName; } }
    }
}
