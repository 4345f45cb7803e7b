/*
 * Loads INI-style settings from a file on disk or from an XML document, holds them as a list of
 * INIFileSection objects, and serves typed reads and writes over them. Each constructor sets its
 * options and then calls Initialise. A path that exists goes through Read, which first tries the
 * file as XML and otherwise parses it line by line as INI text; an XDocument goes straight to the
 * XML path. Each successful write or erase marks the content edited and, in Disk write mode, saves
 * at once. Save, SaveAs and the formatted variants flatten the sections through ToText, and Write
 * touches the disk only when something is edited and the path is valid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Braverel.SysUtils
{
    public class INIFile
    {
        /// <summary>
        /// True while the content differs from what was last written; Write only writes while this
        /// is set and clears it afterwards.
        /// </summary>
        private bool _edited;
        /// <summary>
        /// With WriteMode.Disk, each successful write or erase calls Save immediately instead of
        /// waiting for an explicit save.
        /// </summary>
        private WriteMode _writeMode;
        /// <summary>
        /// Drives both section-name matching in GetSection and the key comparer every new
        /// INIFileSection is built with.
        /// </summary>
        private bool _caseSensitiveKeys;
        private bool _keepTextFormatted;
        /// <summary>
        /// When true, ReadString stores a missing value's default and saves it before returning it.
        /// </summary>
        private bool _writeDefaultsToFileWhenReturned;
        private string _filename = string.Empty;
        /// <summary>
        /// Recomputed from FileFuncs.IsValidFilePath when the file is missing, after XML loading,
        /// and whenever Filename changes; Write refuses to write while it is false.
        /// </summary>
        private bool _isValidFilename = true;
        /// <summary>
        /// Sections in the order they were first met; names stay unique under GetSection's
        /// comparison because every add is guarded by a GetSection lookup.
        /// </summary>
        private List<INIFileSection> _sections = new List<INIFileSection>();

        /// <summary>
        /// Options not passed here keep their field defaults (false, and WriteMode's default value)
        /// before Initialise loads the file.
        /// </summary>
        public INIFile(string filename_)
        {
            _filename = filename_;
            Initialise();
        }

        public INIFile(string filename_, bool caseSensitiveKeys_)
        {
            _filename = filename_;
            _caseSensitiveKeys = caseSensitiveKeys_;
            Initialise();
        }

        public INIFile(string filename_, WriteMode writeMode_)
        {
            _filename = filename_;
            _writeMode = writeMode_;
            Initialise();
        }

        public INIFile(string filename_, bool caseSensitiveKeys_, bool keepTextFormatted_)
        {
            _filename = filename_;
            _caseSensitiveKeys = caseSensitiveKeys_;
            _keepTextFormatted = keepTextFormatted_;
            Initialise();
        }

        public INIFile(string filename_, bool caseSensitiveKeys_, WriteMode writeMode_)
        {
            _filename = filename_;
            _caseSensitiveKeys = caseSensitiveKeys_;
            _writeMode = writeMode_;
            Initialise();
        }

        public INIFile(string filename_, bool caseSensitiveKeys_, bool keepTextFormatted_, WriteMode writeMode_)
        {
            _filename = filename_;
            _caseSensitiveKeys = caseSensitiveKeys_;
            _keepTextFormatted = keepTextFormatted_;
            _writeMode = writeMode_;
            Initialise();
        }

        /// <summary>
        /// The XDocument constructors leave _filename as an empty string until SaveAs or the
        /// Filename property sets a path.
        /// </summary>
        public INIFile(XDocument document_)
        {
            Initialise(document_);
        }

        public INIFile(XDocument document_, bool caseSensitiveKeys_)
        {
            _caseSensitiveKeys = caseSensitiveKeys_;
            Initialise(document_);
        }

        public INIFile(XDocument document_, WriteMode writeMode_)
        {
            _writeMode = writeMode_;
            Initialise(document_);
        }

        public INIFile(XDocument document_, bool caseSensitiveKeys_, bool keepTextFormatted_)
        {
            _caseSensitiveKeys = caseSensitiveKeys_;
            _keepTextFormatted = keepTextFormatted_;
            Initialise(document_);
        }

        public INIFile(XDocument document_, bool caseSensitiveKeys_, WriteMode writeMode_)
        {
            _caseSensitiveKeys = caseSensitiveKeys_;
            _writeMode = writeMode_;
            Initialise(document_);
        }

        public INIFile(XDocument document_, bool caseSensitiveKeys_, bool keepTextFormatted_, WriteMode writeMode_)
        {
            _caseSensitiveKeys = caseSensitiveKeys_;
            _keepTextFormatted = keepTextFormatted_;
            _writeMode = writeMode_;
            Initialise(document_);
        }

        private void Initialise()
        {
            // An existing file is loaded; a missing one only has its path checked, so the instance
            // starts empty and the file is created by the first successful Write.
            if (FileFuncs.Exists(_filename))
                Read();
            else
                _isValidFilename = FileFuncs.IsValidFilePath(_filename);
        }

        /// <summary>
        /// Each child of the root element becomes a section named after the element, bracketed by
        /// GetSection and INIFileSection, and each attribute becomes a key=value setting. For
        /// example, an element Main with attribute Width="3" becomes section [Main] with Width=3.
        /// An element whose name matches an existing section merges into it, and AddSetting ignores
        /// a repeated key, so the first value wins. Every attribute sets _edited, so XML-sourced
        /// content counts as unsaved and a later Save rewrites the file as INI text.
        /// </summary>
        private void Initialise(XDocument xmlDocument_)
        {
            bool create;
            string name;
            INIFileSection section;
            foreach (XElement element in xmlDocument_.Root.Elements())
            {
                create = false;
                name = element.Name.ToString();
                section = GetSection(name);
                if (section == null)
                {
                    section = new INIFileSection(name, _caseSensitiveKeys);
                    create = true;
                }
                foreach (XAttribute attribute in element.Attributes())
                {
                    section.AddSetting(attribute.Name.ToString() + "=" + attribute.Value);
                    _edited = true;
                }
                // A new section is listed only after it has been filled, and only once, even if
                // its element carries no attributes.
                if (create) _sections.Add(section);
            }
            _isValidFilename = FileFuncs.IsValidFilePath(_filename);
        }

        /// <summary>
        /// The order of the tests matters: a bracketed line is a section even if it contains '=', a
        /// line starting with ';' is a comment even if it contains '=', and only then does an '='
        /// after the first character mark a setting. A line like "=x" (the '=' at index 0) and "[]"
        /// (length 2) both fall through to Unknown, which Read ignores.
        /// </summary>
        private INILineType GetLineType(string line_)
        {
            if (line_.Length > 2 && line_.StartsWith("[") && line_.TrimEnd().EndsWith("]"))
                return INILineType.Section;
            
            if (line_.Length > 0 && line_.StartsWith(";"))
                return INILineType.Comment;

            if (line_.IndexOf('=') > 0)
                return INILineType.Setting;

            if (line_.Trim().Length == 0)
                return INILineType.Blank;

            return INILineType.Unknown;
        }

        /// <summary>
        /// The argument is bracketed before comparing, so "Main" and "[Main]" find the same
        /// section; without case-sensitive keys both names are lowercased. An empty name never
        /// matches and returns null.
        /// </summary>
        private INIFileSection GetSection(string sectionName_)
        {
            if (sectionName_.Length > 0)
            {
                sectionName_ = INIFileSection.EnsureSectionParenthisis(sectionName_);
                foreach (INIFileSection section in _sections)
                {
                    if (_caseSensitiveKeys)
                    {
                        if (section.Name.Equals(sectionName_))
                            return section;
                    }
                    else
                    {
                        if (section.Name.ToLower().Equals(sectionName_.ToLower()))
                            return section;
                    }
                }
            }
            return null;
        }

        private void Read()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, XmlDocument does not fetch external entities or DTDs while
            // loading.
            doc.XmlResolver = null;
            try
            {
                doc.Load(_filename);
                // A file that loads as XML is reparsed as an XDocument and handled like the
                // XDocument constructors, and the text parser is skipped.
                XDocument document = XDocument.Parse(doc.OuterXml);
                Initialise(document);
                return;
            }
            catch (XmlException) { }

            // Only an XmlException falls through to INI parsing; other errors, such as a missing
            // or locked file, propagate to the caller.
            TextReader r = new StreamReader(_filename);
            
            string line;
            // Lines before the first header have no current section and are dropped. A section
            // joins _sections only when the next header or the end of the file is reached.
            INIFileSection currentSection = null;
            while ((line = r.ReadLine()) != null)
            {
                // Leading whitespace is removed so indented lines are recognised; trailing
                // whitespace on a setting line stays in its value.
                line = line.TrimStart();
                switch (this.GetLineType(line))
                {
                    case INILineType.Section:
                        if (currentSection != null && GetSection(currentSection.Name) == null)
                            _sections.Add(currentSection);      // add the section to a list

                        line = line.TrimEnd();
                        // A repeated header resumes the existing section, so its later lines merge
                        // into it, and the GetSection check above keeps it from being listed
                        // twice.
                        currentSection = GetSection(line);

                        if (currentSection == null)
                        {
                            currentSection = new INIFileSection(line, _caseSensitiveKeys);
                            if (!currentSection.IsValid)
                                currentSection = null;
                        }
                        break;

                    case INILineType.Setting:
                        if (currentSection != null)
                            currentSection.AddSetting(line);
                        break;

                    case INILineType.Blank:
                    case INILineType.Comment:
                        // Blank and comment lines are recorded with their position so
                        // INIFileSection.ToText can put them back.
                        if (currentSection != null)
                            currentSection.AddComment(line);
                        break;
                }
            }
            // The last section has no following header to trigger its add, so it is added here.
            if (currentSection != null && GetSection(currentSection.Name) == null)
                _sections.Add(currentSection);      // last one

            r.Close();
        }

        /// <summary>
        /// Overwrites the whole file with the given lines. Returns false without writing when
        /// nothing changed or the path is invalid, so a second Save in a row is a no-op.
        /// </summary>
        private bool Write(List<string> text_)
        {
            if (_edited && _isValidFilename)
            {
                TextWriter w = new StreamWriter(_filename, false);
                foreach (string line in text_)
                    w.WriteLine(line);
                w.Close();
                _edited = false;
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return _filename;
        }

        public bool Save()
        {
            return Write(ToText);
        }

        public bool SaveAs(string filename_)
        {
            // Assigning a different name marks the content edited, so SaveAs to a new path writes
            // even without changes; the same name only writes pending edits.
            Filename = filename_;
            return Write(ToText);
        }

        /// <summary>
        /// Drops every blank line, including restored blanks, then puts exactly one empty line
        /// before each header after the first. For example, "[A]", "x=1", "", "", "[B]" becomes
        /// "[A]", "x=1", "", "[B]".
        /// </summary>
        public bool SaveFormatted()
        {
            if (_isValidFilename)
            {
                List<string> text = ToText;
                List<string> formatted = new List<string>();
                foreach (string line in text)
                {
                    if (line.Trim().Length > 0)
                    {
                        if (line.StartsWith("[") && line.EndsWith("]") && formatted.Count > 0)
                            formatted.Add(string.Empty);
                        formatted.Add(line);
                    }
                }
                return Write(formatted);
            }
            return false;
        }

        public bool SaveFormattedAs(string filename_)
        {
            Filename = filename_;
            return SaveFormatted();
        }

        /// <summary>
        /// Returns null when ToText yields no lines, or when any step throws, including two keys in
        /// one section that end up as the same attribute name. The root element is named after the
        /// file-name part of _filename, preceded by a comment naming the source.
        /// </summary>
        public XDocument ConvertToXmlDocument()
        {
            try
            {
                List<string> lineArray = ToText;
                if (lineArray.Count > 0)
                {
                    XDocument xmlDocument = new XDocument(
                        new XComment("Converted from " + _filename),
                        new XElement(new FileInfo(_filename).Name));
               
                    foreach (INIFileSection section in _sections)
                    {
                        
                        //make valid XML section
                        string sectionName = section.NameWithoutParenthesis.Replace('&', '_').Replace('<', '_').Replace('>', '_').Replace('\'', '_').Replace('"', '_').Replace(' ', '_').Replace('(', '_').Replace(')', '_');
                        XElement xmlSection = new XElement(sectionName);

                        foreach (KeyValuePair<string, string> kvp in section.Settings)
                        {
                            string xmlKey = kvp.Key;
                            //rename xml key where necessary
                            xmlKey = xmlKey.Replace('&', '_').Replace('<', '_').Replace('>', '_').Replace('\'', '_').Replace('"', '_').Replace(' ', '_').Replace('(', '_').Replace(')', '_');
                            
                            try
                            {
                                int n; 
                                // A key starting with a digit gets a leading '_', so "2nd value"
                                // becomes "_2nd_value" after the space replacement above.
                                if (int.TryParse(xmlKey[0].ToString(), out n)) //attr name(or element name) can't start with a number(eg diff1="44")
                                    xmlKey = "_" + xmlKey;

                                xmlSection.Add(new XAttribute(xmlKey, kvp.Value)); //settings are added as attributes of the section element
                            }
                            catch { return null; }
                        }
                        
                        xmlDocument.Root.Add(xmlSection);
                        
                    }
                    return xmlDocument;
                }
            }
            catch { }
            return null;
        }

        #region PUBLIC METHODS

        public List<string> GetSectionNames()
        {
            return GetSectionNames(false);
        }

        /// <summary>
        /// Names follow list order, bracketed only when returnParenthesis_ is true.
        /// </summary>
        public List<string> GetSectionNames(bool returnParenthesis_)
        {
            List<string> sections = new List<string>();
            foreach (INIFileSection section in _sections)
                sections.Add(returnParenthesis_ ? section.Name : section.NameWithoutParenthesis);
            return sections;
        }

        /// <summary>
        /// Returns default_ when either the section or the key is missing. With
        /// WriteDefaultsToFileWhenReturned set, the default is first stored, creating the section
        /// if needed, and saved. Key matching follows the section's comparer, which ignores case
        /// unless the file was opened with case-sensitive keys.
        /// </summary>
        public string ReadString(string section_, string key_, string default_)
        {
            INIFileSection section = GetSection(section_);
            if (section == null)
            {
                if (_writeDefaultsToFileWhenReturned)
                {
                    WriteString(section_, key_, default_);
                    Save();
                }

                return default_;
            }
            string ret = section.GetValue(key_, _caseSensitiveKeys);
            if (ret == null)
            {
                if (_writeDefaultsToFileWhenReturned)
                {
                    WriteString(section_, key_, default_);
                    Save();
                }

                return default_;
            }
            return ret;
        }

        /// <summary>
        /// The default goes through ReadString as text, so a missing key returns default_ (and may
        /// be written out in its string form), and a present but non-numeric value such as "abc"
        /// also yields default_.
        /// </summary>
        public int ReadInt(string section_, string key_, int default_)
        {
            string read = ReadString(section_, key_, default_.ToString());
            if (read != null)
            {
                int ret;
                if (int.TryParse(read, out ret))
                    return ret;
            }
            return default_;
        }

        /// <summary>
        /// Accepts "true" or "false" in any case and with surrounding spaces, or any integer with
        /// non-zero meaning true: "1" and "-5" give true, "0" gives false, and "yes" gives
        /// default_.
        /// </summary>
        public bool ReadBool(string section_, string key_, bool default_)
        {
            string read = ReadString(section_, key_, null);
            if (read != null)
            {
                switch (read.ToLower().Trim())
                {
                    case "true": return true;
                    case "false": return false;
                }

                int ret;
                if (int.TryParse(read.Trim(), out ret))
                    return ret != 0;
            }
            return default_;
        }

        /// <summary>
        /// default_.ToString() and double.TryParse both use the current culture, matching the text
        /// WriteDouble produces.
        /// </summary>
        public double ReadDouble(string section_, string key_, double default_)
        {
            string read = ReadString(section_, key_, default_.ToString());
            if (read != null)
            {
                double ret;
                if (double.TryParse(read, out ret))
                    return ret;
            }
            return default_;
        }

        /// <summary>
        /// Returns the values without their keys, or null for a missing section.
        /// </summary>
        public List<string> ReadSection(string section_)
        {
            INIFileSection section = GetSection(section_);
            if (section != null)
                return section.GetValues();
            return null;
        }

        public List<string> ReadSectionKeys(string section_)
        {
            INIFileSection section = GetSection(section_);
            if (section != null)
                return section.GetKeys();
            return null;
        }

        /// <summary>
        /// Lines are the header, the settings and the restored comments and blanks, as the section
        /// would be saved.
        /// </summary>
        public List<string> ReadSectionText(string section_)
        {
            INIFileSection section = GetSection(section_);
            if (section != null)
                return section.ToText;
            return null;
        }

        /// <summary>
        /// Returns false for a missing section or key, with key matching following the section's
        /// comparer. In Disk mode the removal stays in memory even when Save then returns false.
        /// </summary>
        public bool EraseSetting(string section_, string key_)
        {
            INIFileSection section = GetSection(section_);
            if (section != null && section.Settings.ContainsKey(key_))
            {
                bool ret = section.Settings.Remove(key_);

                _edited = true;

                // In disk mode the result of Save is returned.
                if (ret && _writeMode == WriteMode.Disk)
                    return Save();
                    
                return ret;
            }
            return false;
        }

        /// <summary>
        /// Removes the section with all its settings and comments; in Disk mode it returns Save's
        /// result.
        /// </summary>
        public bool EraseSection(string section_)
        {
            INIFileSection section = GetSection(section_);
            if (section != null)
            {
                _sections.Remove(section);

                _edited = true;

                if (_writeMode == WriteMode.Disk)
                    return Save();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Stored as "1" or "0", which ReadBool reads back through its integer branch.
        /// </summary>
        public bool WriteBool(string section_, string key_, bool value_)
        {
            return WriteString(section_, key_, value_ ? "1" : "0");
        }

        /// <summary>
        /// A missing section is created, but it is listed only after its value is set and only if
        /// its name is non-empty, the only case IsValid rejects. Returns true even in Disk mode
        /// when the save writes nothing.
        /// </summary>
        public bool WriteString(string section_, string key_, string value_)
        {
            bool isNewSection = false;

            INIFileSection section = GetSection(section_);
            if (section == null) 
            {
                section = new INIFileSection(section_, _caseSensitiveKeys);
                isNewSection = true;
            }

            if (section.IsValid)
            {
                section.SetValue(key_, value_);

                if (isNewSection)
                    _sections.Add(section);

                _edited = true;

                if (_writeMode == WriteMode.Disk)
                    Save();
                
                return true;
            }
            return false;
        }

        public bool WriteInt(string section_, string key_, int value_)
        {
            return WriteString(section_, key_, value_.ToString());
        }

        /// <summary>
        /// Stored as "true" or "false", read back by ReadBool's text branch.
        /// </summary>
        public bool WriteBoolAsText(string section_, string key_, bool value_)
        {
            return WriteString(section_, key_, value_ ? "true" : "false");
        }

        public bool WriteDouble(string section_, string key_, double value_)
        {
            return WriteString(section_, key_, value_.ToString());
        }

        #endregion //PUBLIC METHODS

        #region PUBLIC PROPERTIES

        public bool Edited { get { return _edited; } }

        public string Filename
        {
            get { return _filename; }
            set
            {
                // Validity is recomputed, and the content counts as unsaved, only when the name
                // changes.
                if (!_filename.Equals(value))
                {
                    _filename = value;
                    _edited = true;
                    _isValidFilename = FileFuncs.IsValidFilePath(_filename);
                }
            }
        }

        /// <summary>
        /// Sections with empty names are skipped. An empty line separates sections unless the
        /// previous section's text already ended with one, as happens when a restored blank comes
        /// last.
        /// </summary>
        public List<string> ToText    // converts contents into lines of text
        {
            get
            {
                List<string> lines = new List<string>();
                foreach (INIFileSection section in _sections)
                {   
                    if (section.IsValid)
                    {
                        if (lines.Count > 0 && lines[lines.Count - 1].Length > 0)
                            lines.Add(string.Empty);	// add space between each section
                        foreach (string line in section.ToText)
                            lines.Add(line);
                    }
                }
                return lines;
            }
        }

        public bool WriteDefaultsToFileWhenReturned
        {
            get { return _writeDefaultsToFileWhenReturned; }
            set { _writeDefaultsToFileWhenReturned = value; }
        }

        public WriteMode WriteMode
        {
            get { return _writeMode; }
            set { _writeMode = value; }
        }

        #endregion //PUBLIC PROPERTIES
    }
}
