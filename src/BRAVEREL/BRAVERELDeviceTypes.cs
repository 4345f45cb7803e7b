using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Braverel.SysUtils;
using System.IO;

namespace BRAVEREL
{
    /// <summary>
    /// Loads one device type per distinct file named by the instances, and attaches a type to every
    /// instance.
    /// </summary>
    public class BRAVERELDeviceTypes
    {
        private string _filePath = string.Empty;
        private System.Collections.Generic.List<string> _errors = new System.Collections.Generic.List<string>();
        protected System.Collections.Generic.List<BRAVERELDeviceType> _deviceTypes = new System.Collections.Generic.List<BRAVERELDeviceType>();

        public BRAVERELDeviceTypes(string filePath_, System.Collections.Generic.List<BRAVERELDeviceInstance> instances_)
        {
            // A trailing separator is added so that the type name can be appended directly to
            // build the file name.
            if (!(filePath_.EndsWith(Path.DirectorySeparatorChar.ToString())))
            {
                filePath_ += Path.DirectorySeparatorChar;            
            }

            _filePath = filePath_;

            if (Directory.Exists(_filePath))
            {
                this.Initialise(instances_);
            }
        }

        protected virtual void Initialise(List<BRAVERELDeviceInstance> instances_)
        {
            if (Directory.Exists(_filePath))
            {
                System.Collections.Generic.List<string> fileList = new System.Collections.Generic.List<string>();

                foreach (BRAVERELDeviceInstance instance in instances_)
                {
                    string errorMessage = string.Empty;
                    // The type name is lowercased so that instances whose type names differ only
                    // in case share one file and one entry.
                    string filename = _filePath + instance.DeviceTypeName.ToLower() + ".xml";
                    BRAVERELDeviceType type = new BRAVERELDeviceType(filename);
                    if (!type.Loaded)
                    {
                        errorMessage = filename + ": " + (type.ErrorMessage.Length > 0 ? type.ErrorMessage : "not found");
                        type = null;
                    }

                    // Only the first instance for a file adds the type to the list. Later
                    // instances still get a new object of their own, not the one in the list.
                    if (!(fileList.Contains(filename)) && errorMessage.Length == 0)
                    {
                        fileList.Add(filename);
                        _deviceTypes.Add(type);
                    }
                    else if (errorMessage.Length > 0 && !(_errors.Contains(errorMessage)))
                    {
                        // An error message is recorded only once, even if several instances refer
                        // to the same bad file.
                        _errors.Add(errorMessage);
                    }

                    // A type that did not load is null, so the instance ends up with no device
                    // type.
                    instance.DeviceType = type;
                }
            }
        }

        public System.Collections.Generic.List<BRAVERELDeviceType> DeviceTypes { get { return _deviceTypes; } }
        public string FilePath { get { return _filePath; } }
        public System.Collections.Generic.List<string> Errors { get { return _errors; } }
    }
}
