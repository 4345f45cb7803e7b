using System;
using System.Text.RegularExpressions;

namespace Braverel.Comms
{
    public static class CommsUtils
    {
        private const string Octet = @"(25[0-5]|2[0-4]\d|1?\d?\d)";
        private const string Label = @"[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?";

        /// <summary>
        /// True for a dotted IPv4 address or a host name (localhost included), each with an
        /// optional ":port"; false for null or "".
        /// </summary>
        public static bool IsValidIPAddress(string address_)
        {
            if (String.IsNullOrEmpty(address_))
            { return false; }
            return Regex.IsMatch(address_, "^(" + Octet + @"(\." + Octet + "){3}|(?=[^:]*[A-Za-z])"
                + Label + @"(\." + Label + @")*)(:\d{1,5})?$");
        }
    }
}
