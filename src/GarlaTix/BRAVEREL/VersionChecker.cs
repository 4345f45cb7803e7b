using System;
using System.IO;
using System.Globalization;
using GarlaTix.INIFile;

namespace GarlaTix.BRAVEREL{
    /// <summary>
    /// Contains methods for detecting which version of the BRAVEREL is running and where the driver INI files should be
    /// </summary>
    public sealed class VersionChecker {
        private VersionChecker() { }
        /// <summary>
        /// Gets the location of a BRAVEREL Driver Number. If there is a BRAVEREL environment, it will try to use that. If not, it will fall back to the Windows folder or the current directory
        /// </summary>
        /// <param name="driverNumber_">Driver Number</param>
        /// <param name="preferredVersion_">Prefered Driver Version</param>
        /// <returns>Path</returns>
        public static IniFileLocation GetLocation(uint driverNumber_, DriverVersion preferredVersion_) { 
           // The number is zero-padded to three digits, so 7 gives DEV_007.INI; 1234 stays
           // DEV_1234.INI.
           string driverIniFileName = "DEV_" + driverNumber_.ToString("000", CultureInfo.InvariantCulture) + ".INI";
           IniFileLocation loc = GetLocation(driverIniFileName, preferredVersion_);
           loc.DeviceID = driverNumber_;
			//Get the workstation trimmed down, first
			string ws;
			// On V4 the workstation comes from the environment; every other version reads it from
			// csi.ini in the chosen folder, including the local folder.
			if (loc.Version == DriverVersion.V4) {
				ws = System.Environment.GetEnvironmentVariable("CC_WORKSTATION");
			} else {
				using (INIFileWrangler ini = new GarlaTix.INIFile.INIFileWrangler(Path.Combine(loc.Path, "csi.ini"), true)) {
					ws = ini.ReadSetting("Network", "Workstation", false);
				}
			}

			uint iws;
			// A missing or non-numeric workstation, including a null read, becomes 0.
			if (uint.TryParse(ws, out iws)) {
				loc.Workstation = iws;
			} else {
				loc.Workstation = 0;
			}

           return loc;
        }
 
       /// <summary>
       /// Gets the location of a BRAVEREL Driver. If there is a BRAVEREL environment, it will try to use that. 
       /// If not, it will fall back to the Windows folder or the current directory
       /// </summary>
       /// <param name="iniFileName">File Name</param>
       /// <param name="preferredVersion">Prefered Driver Version. Other driver types will be used if the prefered version is unavalible</param>
       /// <returns>Path and driver type</returns>
        public static IniFileLocation GetLocation(string iniFileName, DriverVersion preferredVersion) {
            bool v4IsAvalible = false;
            bool v3IsAvalible = false;
            bool v2IsAvalible = false;
            bool localIsAvalible = false;

            IniFileLocation v4Location = new IniFileLocation();
            v4Location.Name = iniFileName;
            v4Location.Version = DriverVersion.Unknown;

            IniFileLocation v3Location = new IniFileLocation();
            v3Location.Name = iniFileName;
            v3Location.Version = DriverVersion.Unknown;

            IniFileLocation v2Location = new IniFileLocation();
            v2Location.Name = iniFileName;
            v2Location.Version = DriverVersion.Unknown;

            IniFileLocation localLocation = new IniFileLocation();
            localLocation.Name = iniFileName;
            localLocation.Version = DriverVersion.Unknown;

            string winDir = System.Environment.GetEnvironmentVariable("windir");

            //Check for v4
            if ((System.Environment.GetEnvironmentVariable("CC_ROOT") != null) && (System.Environment.GetEnvironmentVariable("CC_SYSTEM") != null)) {
                //If CC_ROOT and CC_SYSTEM are set, then we must be on v4
                v4Location.V4Root = Path.Combine(System.Environment.GetEnvironmentVariable("CC_ROOT"), System.Environment.GetEnvironmentVariable("CC_SYSTEM"));
                v4Location.Path = Path.Combine(v4Location.V4Root, "config", "system");
                v4Location.Version = DriverVersion.V4;
                v4Location.FullName = Path.Combine(v4Location.Path, v4Location.Name);
                v4IsAvalible = true;
            }

            //Check for v3
            if (File.Exists("c:\\braverel_config.ini")) {
                using (INIFileWrangler configIni = new INIFileWrangler("c:\\braverel_config.ini", true)) {
                    v3Location.Path = configIni.ReadSetting("Config", "ConfigPath", false);
                }
                // V3 only counts when ConfigPath is present; the marker file on its own is not
                // enough.
                if (v3Location.Path != null) { //Its a v3 system!
                    v3Location.Version = DriverVersion.V3;
                    v3Location.FullName = Path.Combine(v3Location.Path, v3Location.Name);
                    v3IsAvalible = true;
                }
            }

            //Check for v2
            if (File.Exists(winDir + Path.DirectorySeparatorChar + v4Location.Name)) {
                //Refers to BRAVEREL v2!
                v2Location.Path = winDir;
                v2Location.Version = DriverVersion.V2;
                v2Location.FullName = Path.Combine(v2Location.Path, v2Location.Name);
                v2IsAvalible = true;
            }

            localLocation.Path = System.Environment.CurrentDirectory;
            localLocation.Version = DriverVersion.Local;
            // This drops a trailing backslash, such as a drive root, so that joining the name
            // gives no doubled separator.
            if (localLocation.Path.EndsWith("\\", StringComparison.CurrentCultureIgnoreCase)) {
                localLocation.Path = localLocation.Path.TrimEnd('\\');
            }
            localLocation.FullName = Path.Combine(localLocation.Path, localLocation.Name);
            // The local folder is always available, so it is the last fallback and a Local
            // preference is always met.
            localIsAvalible = true;

            //If the user provied a prefered location then check to see if it is available
            if (preferredVersion == DriverVersion.V4) {
                if (v4IsAvalible) {
                    return v4Location;
                }
            }
            if (preferredVersion == DriverVersion.V3) {
                if (v3IsAvalible) {
                    return v3Location;
                }
            }
            if (preferredVersion == DriverVersion.V2) {
                if (v2IsAvalible) {
                    return v2Location;
                }
            }
            if (preferredVersion == DriverVersion.Local) {
                if (localIsAvalible) {
                    return localLocation;
                }
            }

            //If the preference cannot be met just use the auto-detect routine
            if (v4IsAvalible) {
                return v4Location;
            }
            if (v3IsAvalible) {
                return v3Location;
            }
            if (v2IsAvalible) {
                return v2Location;
            }
            
            //Default to just a local location
            return localLocation;        
        }
    }
}
