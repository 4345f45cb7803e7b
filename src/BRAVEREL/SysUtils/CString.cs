/*
 * Wraps a string and turns literal backslash-n, backslash-r and backslash-t pairs into the real
 * control characters on read. Length and ToBuffer use that escaped form, while Value and ToString
 * return the text as stored.
 */
using System;

namespace Braverel.SysUtils
{
    public class CString
    {
        private string _value = string.Empty;

        public CString()
        {
        }

        public CString(string value_)
        {
            this._value = value_;
        }

        public override string ToString()
        {
            return this._value;
        }

        public byte[] ToBuffer()
        {
            return new DataBuffer(this.EscapedValue).Buffer;
        }

        public string Value
        {
            get { return this._value; }
            set { this._value = value; }
        }

        public string EscapedValue
        {
            get
            {
                return this._value.Replace(@"\n", "\n").Replace(@"\r", "\r").Replace(@"\t", "\t");
            }
        }

        public int Length
        {
            get
            {
                return this.EscapedValue.Length;
            }
        }
    }
}
