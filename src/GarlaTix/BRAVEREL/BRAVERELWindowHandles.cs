using System.Runtime.InteropServices;

namespace BRAVEREL
{
    /// <summary>
    /// The host handles to connect to, from the host system's native DLL (0 = no host).
    /// </summary>
    public static class BRAVERELWindowHandles
    {
        [DllImport("BRAVEREL32.dll")]
        public static extern int GetCSIHandleFromDLL();

        [DllImport("BRAVEREL32.dll")]
        public static extern int GetIDHandleFromDLL(uint device_);

        [DllImport("BRAVEREL32.dll")]
        public static extern int GetGRDHandleFromDLL(uint device_);
    }
}
