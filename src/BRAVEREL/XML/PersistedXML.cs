using System;
using System.IO;
using System.Xml.Serialization;

namespace Braverel.XML
{
    /// <summary>
    /// PersistedXML provides the ability to open, save and close instances of a class derived from this base class.
    /// </summary>
    [Serializable]
    public class PersistedXML
    {
        /***** Variables *****/
        #region variables
        private string _saveErrorMessage = string.Empty;
        private string _filename = string.Empty;
        #endregion

        /***** Construction *****/
        #region constructor
        /// <summary>
        /// Initialises a new instance of PersistedXML
        /// </summary>
        public PersistedXML() { }
        #endregion

        /***** Methods *****/
        #region ReadOnly Method
        private static void ReadOnly(string filename_, bool makeReadOnly_)
        {
            if (File.Exists(filename_))
            {
                // The attribute is only changed when it differs from the requested state, so an
                // existing file is never rewritten needlessly.
                bool isReadOnly = (new FileInfo(filename_).Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                if (isReadOnly != makeReadOnly_)
                {
                    if (makeReadOnly_)
                    {
                        File.SetAttributes(filename_, File.GetAttributes(filename_) | FileAttributes.ReadOnly);
                    }
                    else
                    {
                        File.SetAttributes(filename_, File.GetAttributes(filename_) & ~FileAttributes.ReadOnly);
                    }
                }
            }
        }
        #endregion
        #region Open Method
        /// <summary>
        /// Open file and deserialise content
        /// </summary>
        /// <param name="fileName_">FileName specified</param>
        /// <param name="expectedType_">Calling class type</param>
        /// <param name="xmlRootName_">Overriden class identifier</param>
        public static object Open(string fileName_, Type expectedType_, string xmlRootName_)
        {
            bool newInstance;
            string information;
            return Open(fileName_, expectedType_, out information, out newInstance, xmlRootName_);
        }
        /// <summary>
        /// Open file and deserialise content
        /// </summary>
        /// <param name="fileName_">FileName to open</param>
        /// <param name="expectedType_">Type to deserialise to</param>
        /// <param name="information_">Errors or messages</param>
        /// <param name="xmlRootName_">Overriden class identifier</param>
        public static object Open(string fileName_, Type expectedType_, out string information_, string xmlRootName_)
        {
            bool newInstance;
            return Open(fileName_, expectedType_, out information_, out newInstance, xmlRootName_);
        }
        /// <summary>
        /// Open file and deserialise content
        /// </summary>
        /// <param name="fileName_">FileName to open</param>
        /// <param name="expectedType_">Type to deserialise to</param>
        /// <param name="xmlRootName_">Overriden class identifier</param>
        public static object Open(string fileName_, Type expectedType_, out bool newInstance_, string xmlRootName_)
        {
            string information;
            return Open(fileName_, expectedType_, out information, out newInstance_, xmlRootName_);
        }
        /// <summary>
        /// Open file and deserialise content
        /// </summary>
        /// <param name="fileName_">FileName specified</param>
        /// <param name="expectedType_">Calling class type</param>
        public static object Open(string fileName_, Type expectedType_) {
            bool newInstance;
            string information;
            return Open(fileName_, expectedType_, out information, out newInstance, "");
        }
        /// <summary>
        /// Open file and deserialise content
        /// </summary>
        /// <param name="fileName_">FileName to open</param>
        /// <param name="expectedType_">Type to deserialise to</param>
        /// <param name="information_">Errors or messages</param>
        public static object Open(string fileName_, Type expectedType_, out string information_)
        {
            bool newInstance;
            return Open(fileName_, expectedType_, out information_, out newInstance, "");
        }
        /// <summary>
        /// Open file and deserialise content
        /// </summary>
        /// <param name="fileName_">FileName to open</param>
        /// <param name="expectedType_">Type to deserialise to</param>
        public static object Open(string fileName_, Type expectedType_, out bool newInstance_)
        {
            string information;
            return Open(fileName_, expectedType_, out information, out newInstance_, "");
        }
        /// <summary>
        /// Open file and deserialise content
        /// </summary>
        /// <param name="fileName_">FileName to open</param>
        /// <param name="expectedType_">Type to deserialise to</param>
        /// <param name="information_">Errors or messages</param>
        /// <param name="newInstance_">Open would have returned default class as file not found</param>
        /// <param name="xmlRootName_">Overriden class identifier</param>
        public static object Open(string fileName_, Type expectedType_, out string information_, out bool newInstance_, string xmlRootName_ = "")
        {
            information_ = string.Empty;
            newInstance_ = false;
            if (File.Exists(fileName_))
            {
                TextReader tr = null;
                try
                {
                    XmlSerializer serializer;
                    // A non-empty root name replaces the XmlRoot of the type, so the file's root
                    // element must use the same name as the one used in Save.
                    if (xmlRootName_ != "" && xmlRootName_ != null)
                    {
                        serializer = new XmlSerializer(expectedType_, new XmlRootAttribute(xmlRootName_));
                    }
                    else { serializer = new XmlSerializer(expectedType_); }
                    //create reader                    

                    tr = new StreamReader(fileName_);                    
                    //deserialise
                    object deserialisedObject = serializer.Deserialize(tr);
                    //close reader
                    tr.Close();
                    //return
                    return deserialisedObject;
                }
                catch (Exception e)
                {
                    if (tr != null)
                    {
                        tr.Close();
                    }
                    information_ = "Error deserialising class from XML file \"" + fileName_ + "\".\n";
                    while (e != null)
                    {
                        information_ += e.Message + "\n";
                        e = e.InnerException;
                    }
                    // Removes the trailing newline left by the last exception message.
                    information_ = information_.Substring(0, information_.Length - 1);
                }
            }
            else
            {
                information_ = "\"" + fileName_ + "\" not found.";
            }
            newInstance_ = true;
            return Activator.CreateInstance(expectedType_);
        }

        public static object Open(byte[] content_, Type expectedType_)
        {
            bool newInstance;
            string information;
            return Open(content_, expectedType_, out information, out newInstance, string.Empty);
        }
        public static object Open(byte[] content_, Type expectedType_, out string information_)
        {
            bool newInstance;
            return Open(content_, expectedType_, out information_, out newInstance, string.Empty);
        }
        public static object Open(byte[] content_, Type expectedType_, out bool newInstance_)
        {
            string information;
            return Open(content_, expectedType_, out information, out newInstance_,  string.Empty);
        }
        public static object Open(byte[] content_, Type expectedType_, out string information_, out bool newInstance_)
        {
            return Open(content_, expectedType_, out information_, out newInstance_, string.Empty);
        }
        /// <summary>
        /// Open xml content and deserialise content
        /// </summary>
        /// <param name="content_">Content in byte array</param>
        /// <param name="expectedType_">Type to deserialise to</param>
        /// <param name="information_">Errors or messages</param>
        /// <param name="newInstance_">Open would have returned default class as intial memorystream is null</param>
        /// <param name="xmlRootName_">Overriden class identifier</param>
        public static object Open(byte[] content_, Type expectedType_, out string information_, out bool newInstance_, string xmlRootName_ = "")
        {
            information_ = string.Empty;
            newInstance_ = false;
            // A null content_ gives no stream, so the null branch below returns a default instance.
            MemoryStream ms = content_ == null ? null : new MemoryStream(content_);
            if (ms != null)
            {
                try
                {
                    //create serialiser
                    XmlSerializer serializer;
                    if (xmlRootName_ != "" && xmlRootName_ != null)
                    {
                        serializer = new XmlSerializer(expectedType_, new XmlRootAttribute(xmlRootName_));
                    }
                    else { serializer = new XmlSerializer(expectedType_); }
                    //deserialise
                    object deserialisedObject = serializer.Deserialize(ms);
                    //close memorystream
                    ms.Close();
                    //return
                    return deserialisedObject;
                }
                catch (Exception e)
                {
                    if (ms != null)
                    {
                        ms.Close();
                    }
                    information_ = "Error deserialising class from XML stream.\n";
                    while (e != null)
                    {
                        information_ += e.Message + "\n";
                        e = e.InnerException;
                    }
                    information_ = information_.Substring(0, information_.Length - 1);
                }
            }
            else
            {
                information_ = "Null memory stream";
            }
            newInstance_ = true;
            return Activator.CreateInstance(expectedType_);
        }
        #endregion
        #region Save Methods
        /// <summary>
        /// Serialise object to place defined in Filename property
        /// </summary>
        public bool Save() {
            // Filename has to be set before this overload is used; nothing here sets it.
            if (_filename.Length == 0) {
                _saveErrorMessage = "No file name was specified.";
                return false;
            }
            return Save(_filename);
        }


        /// <summary>
        /// Serialise object to the file specified (overriding class identifier)
        /// </summary>
        /// <param name="fileName_"></param>
        /// <param name="xmlRootName_">Overriden class identifier</param>
        public bool Save(string fileName_, string xmlRootName_)
        {
            string information;
            // Unlike the other overloads, this one and the next do not back up the file.
            return Save(fileName_, out information, false, false, xmlRootName_);
        }
        /// <summary>
        /// Serialise object to the file specified (overriding class identifier)
        /// </summary>
        /// <param name="information_"></param>
        /// <param name="xmlRootName_">Overriden class identifier</param>
        public bool Save(string fileName_, out string information_, string xmlRootName_)
        {
            return Save(fileName_, out information_, false, false, xmlRootName_);
        }
        /// <summary>
        /// Serialise object to the file specified (overriding class identifier)
        /// </summary>
        /// <param name="information_"></param>
        /// <param name="readOnly_"></param>
        /// <param name="xmlRootName_">Overriden class identifier</param>
        public bool Save(string fileName_, out string information_, bool readOnly_, string xmlRootName_)
        {
            // This overload keeps a backup (backup_ true).
            return Save(fileName_, out information_, readOnly_, true, xmlRootName_);
        }
        /// <summary>
        /// Serialise object to the file specified
        /// </summary>
        /// <param name="fileName_"></param>
        public bool Save(string fileName_)
        {
            string information;
            return Save(fileName_, out information, false);
        }
        /// <summary>
        /// Serialise object to the file specified
        /// </summary>
        /// <param name="information_">error information</param>
        public bool Save(string fileName_, out string information_)
        {
            return Save(fileName_, out information_, false);
        }
        /// <summary>
        /// Serialise object to the file specified
        /// </summary>
        /// <param name="fileName_"></param>
        /// <param name="information_">error information</param>
        /// <param name="readOnly_">Make readonly</param>
        public bool Save(string fileName_, out string information_, bool readOnly_)
        {
            return Save(fileName_, out information_, readOnly_, true, "");
        }
        /// <summary>
        /// Serialise object to path defined (replacing existing file)
        /// </summary>
        /// <param name="fileName_"></param>
        /// <param name="information_">error information</param>
        /// <param name="readOnly_">Make readonly</param>
        /// <param name="xmlRootName_">Overriden class identifier</param>
        public bool Save(string fileName_, out string information_, bool readOnly_, bool backup_ , string xmlRootName_="")
        {
            bool backedUp = false;
            bool saved = true;
            information_ = string.Empty;

            // The read-only flag is cleared even when no backup is made, so the StreamWriter below
            // can overwrite the file.
            if (File.Exists(fileName_))
            {
                if (backup_)
                {
                    // If file exists - remove backup file
                    if (File.Exists(fileName_ + ".BU"))
                    {
                        // An old backup is deleted first so that File.Move, which fails when the
                        // target exists, can succeed.
                        File.Delete(fileName_ + ".BU");
                    }
                }
                // Backup file uf it exists
                ReadOnly(fileName_, false);
                if (backup_)
                {
                    try
                    {
                        // A failed move is swallowed. The save then goes on with no backup and
                        // nothing to restore on failure.
                        File.Move(fileName_, fileName_ + ".BU");
                        backedUp = true;
                    }
                    catch (IOException)
                    {
                        // ignore error
                    }
                }
            }
            TextWriter tw = null;
            try
            {
                //c reate serialiser
                XmlSerializer serializer;
                if (xmlRootName_ != "" && xmlRootName_ != null)
                {
                    serializer = new XmlSerializer(this.GetType(), new XmlRootAttribute(xmlRootName_));
                }
                else
                {
                    serializer = new XmlSerializer(this.GetType());
                }
                tw = new StreamWriter(fileName_);
                serializer.Serialize(tw, this);
                tw.Close();
                // StreamWriter creates the file, so this only fails if the file disappears after
                // it is written.
                if (!File.Exists(fileName_))
                {
                    information_ = "Failed to serialise XML class to \"" + fileName_ + "\".";
                    _saveErrorMessage = information_;
                    saved = false;
                }
            }
            catch (Exception e)
            {
                if (tw != null)
                {
                    tw.Close();
                }
                information_ = "Error serialising XML class \"" + this.GetType().ToString() + "\"to \"" + fileName_ + "\".\n";
                while (e != null)
                {
                    information_ += e.Message + "\n";
                    e = e.InnerException;
                }
                information_ = information_.Substring(0, information_.Length - 1);
                _saveErrorMessage = information_;
                saved = false;
            }
            // Remove backup file
            if (backedUp)
            {
                if (saved)
                { // File has been succesfully written - delete backup file
                    try
                    {
                        File.Delete(fileName_ + ".BU");
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
                else
                { // Recover file
                    // On failure the partly written file is replaced by the backup. Exceptions
                    // here are not caught and reach the caller.
                    File.Delete(fileName_);
                    File.Move(fileName_ + ".BU", fileName_);
                }
            }
            // Applied whether or not the save succeeded, and even to a restored backup.
            if (readOnly_) { ReadOnly(fileName_, true); }
            return saved;
        }

        /// <summary>
        /// Serialise object to a byte buffer
        /// </summary>
        public byte[] SaveToBuffer()
        {
            string information;
            return SaveToBuffer(out information, string.Empty);
        }
        /// <summary>
        /// Serialise object to a byte buffer (overriding class identifier)
        /// </summary>
        /// <param name="xmlRootName_">Overriden class identifier</param>
        public byte[] SaveToBuffer(string xmlRootName_ = "")
        {
            string information;
            return SaveToBuffer(out information, xmlRootName_);
        }
        /// <summary>
        /// Serialise object to a byte buffer (overriding class identifier)
        /// </summary>
        /// <param name="information_">Error information</param>
        public byte[] SaveToBuffer(out string information_, string xmlRootName_ = "")
        {
            information_ = string.Empty;
            byte[] returnBuffer = null;
            try
            {
                //c reate serialiser
                XmlSerializer serializer;
                if (xmlRootName_ != "" && xmlRootName_ != null)
                {
                    serializer = new XmlSerializer(this.GetType(), new XmlRootAttribute(xmlRootName_));
                }
                else
                {
                    serializer = new XmlSerializer(this.GetType());
                }
                MemoryStream stream = new MemoryStream();
                serializer.Serialize(stream, this);
                // ToArray copies only the bytes written, not the unused end of the internal array.
                returnBuffer = stream.ToArray();
            }
            catch (Exception e)
            {
                information_ = "Error serialising XML class \"" + this.GetType().ToString() + "\" to  memory.\n";
                while (e != null)
                {
                    information_ += e.Message + "\n";
                    e = e.InnerException;
                }
                information_ = information_.Substring(0, information_.Length - 1);
                _saveErrorMessage = information_;
                returnBuffer = null;
            }
            return returnBuffer;
        }
        #endregion
        /***** Properties *****/
        #region properties
        /// <summary>
        /// Gets or sets filename of file serialised to
        /// </summary>
        [XmlIgnore]
        public string Filename { get { return _filename; } set { _filename = value; } }
        /// <summary>
        /// Gets and clears any serialisation error message
        /// </summary>
        [XmlIgnore]
        public string SaveErrorMessage { get { string returnString = _saveErrorMessage; _saveErrorMessage = string.Empty; return returnString; } }
        #endregion
    }
}
