using System.IO;
using GarlaTix.BRAVEREL;

namespace BRAVEREL
{
    /// <summary>
    /// The folders of this BRAVEREL system: its config folder and its log folder.
    /// </summary>
    public class BRAVERELFilePaths
    {
        public string ConfigPath;
        public string LogFilePath;
    }

    /// <summary>
    /// Facts about this workstation's BRAVEREL system, taken from the location VersionChecker finds.
    /// </summary>
    public static class BRAVERELUtilities
    {
        /// <summary>
        /// This workstation's number (CC_WORKSTATION on V4, else [Network] Workstation in csi.ini); 0 when unknown.
        /// </summary>
        public static uint GetWorkstation()
        {
            return VersionChecker.GetLocation(0, DriverVersion.Unknown).Workstation;
        }

        /// <summary>
        /// On V4 the config and log folders are CC_ROOT/CC_SYSTEM/config and CC_ROOT/CC_SYSTEM/log;
        /// otherwise both are the folder that holds csi.ini.
        /// </summary>
        public static BRAVERELFilePaths GetBRAVERELFilePaths()
        {
            IniFileLocation loc_ = VersionChecker.GetLocation("csi.ini", DriverVersion.Unknown);
            BRAVERELFilePaths paths_ = new BRAVERELFilePaths();

            if (loc_.Version == DriverVersion.V4)
            {
                paths_.ConfigPath = Path.Combine(loc_.V4Root, "config");
                paths_.LogFilePath = Path.Combine(loc_.V4Root, "log");
            }
            else
            {
                paths_.ConfigPath = loc_.Path;
                paths_.LogFilePath = loc_.Path;
            }

            return paths_;
        }
    }
}
