using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using Braverel.SysUtils;

namespace BRAVEREL
{
    /// <summary>
    /// NotRead (0) stays when instances.xml is missing.
    /// </summary>
    public enum InstancesState
    {
        NotRead,
        NoInstances,
        InstancesRead
    }

    public class BRAVERELInstances : System.Collections.IEnumerable
    {
        // Enumerate the instances list rather than iterating it to hide the instances list from client applications.
        private class InstancesEnumerator : System.Collections.IEnumerator
        {
            // Public interface
            public bool MoveNext()
            {
                // Count is read on each call, so the list changing during enumeration is not
                // detected.
                if (_position < _instances.Count - 1)
                {
                    _position++;
                    return true;
                }
                return false;
            }

            public void Reset()
            {
                _position = -1;
            }

            public object Current
            {
                get { return _instances.Instances[_position]; }
            }

            // this class private members

            private BRAVERELInstances _instances;
            private int _position = -1;

            // I/f

            internal InstancesEnumerator(BRAVERELInstances instances_)
            {
                _instances = instances_;
            }
        }

        #region Public methods

        public BRAVERELInstances(string braverelInstancesPath_)
        {
            // The file name is always instances.xml inside the given folder.
            if (!braverelInstancesPath_.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                braverelInstancesPath_ += System.IO.Path.DirectorySeparatorChar;

            _filename = braverelInstancesPath_ + "instances.xml";

            // A missing file leaves the state at its default value and the lists empty.
            if (FileFuncs.Exists(_filename))
                this.Initialise(string.Empty);
        }

        public BRAVERELInstances(string braverelInstancePath_, string braverelDeviceTypesPath_)
        {
            if (!braverelInstancePath_.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                braverelInstancePath_ += System.IO.Path.DirectorySeparatorChar;

            _filename = braverelInstancePath_ + "instances.xml";

            if (FileFuncs.Exists(_filename))
                this.Initialise(braverelDeviceTypesPath_);
        }

        private void Initialise(string braverelDeviceTypespath_)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // No resolver, so external DTDs and entities are not fetched while loading.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(_filename);
            }
            catch (System.Exception e)
            {
                // protect SAC from slightly dodgy instances.xml files which become badly formed as they're built real-time.
                _errorMessage = Xception.Traverse(e);
                // A load failure counts as one bad file; nothing is read from a partly written
                // file.
                _badlyFormedXmlLines++;
                _state = InstancesState.NoInstances;
                return;
            }

            BRAVERELDeviceInstance deviceInstance;

            // Every child with attributes is parsed as an instance whatever its element name;
            // comments and text have no attributes and are skipped.
            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                if (node.Attributes != null)
                {
                    deviceInstance = new BRAVERELDeviceInstance(node.Attributes, node.ChildNodes);
                    if (deviceInstance != null)
                    {
                        if (deviceInstance.IsValid)
                        {
                            // Device types load only when the folder exists; an empty path skips
                            // them and DeviceType stays null.
                            if (DirFuncs.Exists(braverelDeviceTypespath_))
                                deviceInstance.DeviceType = new BRAVERELDeviceType(DirFuncs.IncludeTrailingBackslash(braverelDeviceTypespath_) + deviceInstance.DeviceTypeName + ".xml");

                            _instances.Add(deviceInstance);
                        }
                        else
                        {
                            _invalidInstances.Add(deviceInstance);
                        }
                    }
                }
            }
            _state = _instances.Count == 0 ? InstancesState.NoInstances : InstancesState.InstancesRead;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new InstancesEnumerator(this);
        }

        public BRAVERELDeviceInstance GetInstance(string id_)
        {
            foreach (BRAVERELDeviceInstance instance in _instances)
            {
                if (instance.Id.Equals(id_))
                    return instance;
            }
            return null;
        }

        public List<BRAVERELDeviceInstance> GetCompositeGroupInstances(string id_)
        {
            List<BRAVERELDeviceInstance> groupInstances = new List<BRAVERELDeviceInstance>();
            BRAVERELDeviceInstance instance = this.GetInstance(id_);
            if (instance != null)
            {
                if (instance.Composite == true)
                {
                    BRAVERELDeviceInstance member;
                    foreach (BRAVERELCompositeInstanceGroupItem groupItem in instance.GroupItems)
                    {
                        member = this.GetInstance(groupItem.Instance);
                        if (member != null)
                            groupInstances.Add(member);
                    }
                }
            }
            return groupInstances;
        }

        /// <summary>
        /// Adds the supplied instance to the Instances collection iff the instance object is valid. It does nothing if the instance is not valid. The client application
        /// must save this object as the InvalidInstances collection contains a list of all instances in the old instances.xml file which are not considered valid.
        /// </summary>
        /// <param name="instance_"></param>
        /// <returns>False if the Instance object is invalid</returns>
        public bool AddInstance(BRAVERELDeviceInstance instance_)
        {
            // Adds a duplicate id without checking; GetInstance then finds only the first.
            if (instance_.IsValid)
                Instances.Add(instance_);
            return instance_.IsValid;
        }

        /// <summary>
        /// Saves the Instances collection back to instances.xml in it's current location in the system.
        /// </summary>
        /// <returns>False if an exception occured while trying to save</returns>
        /// <remarks>
        /// This function saves only the collection of instances, confirmed as valid at initialisation or via the function AddInstance().
        /// It does not save the collection InvalidInstances which contains all the problem instances offered in the instances.xml file at initialisation.
        /// </remarks>
        public bool Save()
        {
            // Always backs up first, so a failed write restores the previous file.
            return BRAVERELSaveInstances.Save(_filename, _instances, true);
        }

        #endregion Public methods

        #region Properties

        /// <summary>
        /// The full set of valid instances as per instances.xml and the associated device types.
        /// </summary>
        public List<BRAVERELDeviceInstance> Instances
        {
            get { return _instances; }
        }

        /// <summary>
        /// The invalid instances will not be returned when iterating this object.
        /// </summary>
        public List<BRAVERELDeviceInstance> InvalidInstances
        {
            get { return _invalidInstances; }
        }

        public string Filename
        {
            get { return _filename; }
        }

        public InstancesState State
        {
            get { return _state; }
        }

        public int Count
        {
            get { return _instances.Count; }
        }

        public int BadlyFormedXmlLines
        {
            get { return _badlyFormedXmlLines; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }
        #endregion Properties

        #region private members

        private InstancesState _state;
        private int _badlyFormedXmlLines = 0;
        private List<BRAVERELDeviceInstance> _instances = new List<BRAVERELDeviceInstance>();
        private List<BRAVERELDeviceInstance> _invalidInstances = new List<BRAVERELDeviceInstance>();
        private string _filename = string.Empty;
        private string _errorMessage = string.Empty;

        #endregion private members
    }

    public static class BRAVERELSaveInstances
    {
        /// <summary>
        /// Save the list of device instances formatted as BRAVEREL does. No changes will be made to any existing BRAVEREL instances.xml
        /// file - it will be entirely overwritten with the supplied content.
        /// </summary>
        /// <param name="filename_">Full path to instances.xml.</param>
        /// <param name="instances_">The list of BRAVEREL device instances.</param>
        /// <returns>False if an exception occured while trying to save</returns>
        public static bool Save(string filename_, List<BRAVERELDeviceInstance> instances_)
        {
            return Save (filename_, instances_, false);
        }

        /// <summary>
        /// Saves a list of BRAVEREL instances to instances.xml file passed in as filename_. If backupBeforeSaving_ is set to true, before saving
        /// the file specified at filename_ is moved to a temporary name prior to the save operation which is then deleted. the temporary
        /// file is restored if the save operation failed. 
        /// </summary>
        /// <param name="filename_"></param>
        /// <param name="instances_"></param>
        /// <param name="backupBeforeSaving_"></param>
        /// <returns>False if an error occured during the save operation to the supplied filename.</returns>
        public static bool Save(string filename_, List<BRAVERELDeviceInstance> instances_, bool backupBeforeSaving_)
        {
            string path = string.Empty;
            // result starts true only when there is no existing file to protect.
            bool result = FileFuncs.Exists(filename_) == false;

            // Without backup an existing file is simply overwritten.
            if (result == false && backupBeforeSaving_ == false)
                result = true;

            if (result == false)
            {
                // The old file is moved aside; if the move did not produce the temp file, nothing
                // is written and false is returned.
                path = FileFuncs.GenerateUniqueFilename(filename_, ".tmp");
                FileFuncs.Move(filename_, path);
                result = FileFuncs.Exists(path);
            }

            if (result)
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlNode rootNode = xmlDoc.CreateElement("instances");
                xmlDoc.AppendChild(rootNode);

                XmlNode node;
                XmlAttribute attribute;

                foreach (BRAVERELDeviceInstance instance in instances_)
                {
                    node = xmlDoc.CreateElement("instance");
                    attribute = xmlDoc.CreateAttribute("composite");
                    // An unknown composite (null) is written as "no".
                    attribute.Value = instance.Composite == true ? "yes" : "no";
                    node.Attributes.Append(attribute);
                    attribute = xmlDoc.CreateAttribute("id");
                    attribute.Value = instance.Id;
                    node.Attributes.Append(attribute);
                    attribute = xmlDoc.CreateAttribute("type");
                    attribute.Value = instance.DeviceTypeName;
                    node.Attributes.Append(attribute);
                    attribute = xmlDoc.CreateAttribute("location");
                    attribute.Value = instance.Location;
                    node.Attributes.Append(attribute);
                    // A composite instance has no reference, so no ref is written for it.
                    if (instance.Reference != null)
                    {
                        attribute = xmlDoc.CreateAttribute("ref");
                        attribute.Value = instance.Reference.ToString();
                        node.Attributes.Append(attribute);
                    }
                    attribute = xmlDoc.CreateAttribute("alt_id");
                    attribute.Value = instance.AltID;
                    node.Attributes.Append(attribute);
                    foreach (KeyValuePair<string, string> extra in instance.ExtraAttributes)
                    {
                        attribute = xmlDoc.CreateAttribute(extra.Key);
                        attribute.Value = extra.Value;
                        node.Attributes.Append(attribute);
                    }
                    foreach (BRAVERELCompositeInstanceGroupItem groupItem in instance.GroupItems)
                    {
                        XmlElement group = xmlDoc.CreateElement("group");
                        group.SetAttribute("id", groupItem.Id);
                        group.SetAttribute("instance", groupItem.Instance);
                        node.AppendChild(group);
                    }

                    rootNode.AppendChild(node);
                }

                // A failed write gives false, so the original is restored from the temp name.
                try
                {
                    xmlDoc.Save(filename_);
                    result = FileFuncs.Exists(filename_);
                }
                catch (Exception)
                {
                    result = false;
                }

                // path is empty when no backup was made, so no delete or restore happens.
                if (FileFuncs.Exists(path))
                    if (result)
                        FileFuncs.Delete(path);
                    else
                        FileFuncs.Move(path, filename_);
            }

            return result;
        }
    }
}
