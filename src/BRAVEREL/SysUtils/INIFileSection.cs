/*
 * Holds one bracketed section: its settings in a dictionary whose key comparison follows the
 * file's case option, plus blank and comment lines keyed by where they sat among the section's
 * lines. INIFile fills it through AddSetting and AddComment while reading and through SetValue
 * when writing. ToText rebuilds the text by writing the header and the settings, then inserting
 * each stored comment or blank back at its recorded position.
 */
using System;
using System.Collections.Generic;

namespace Braverel.SysUtils
{
    internal class INIFileSection
    {
        /// <summary>
        /// Without case-sensitive keys the dictionary uses OrdinalIgnoreCase, so "Width" and
        /// "WIDTH" are one key. An empty name leaves _name empty, which makes IsValid false.
        /// </summary>
        public INIFileSection(string name_, bool caseSensitiveKeys_)
        {
            if (caseSensitiveKeys_)
                _settings = new Dictionary<string, string>();
            else
                _settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (name_.Length > 0)
                _name = EnsureSectionParenthisis(name_);
        }

        #region PRIVATE MEMBERS

        private Dictionary<string, string> _settings;
        /// <summary>
        /// Keys encode the position: a blank is stored as "n" and a comment as "{n}" followed by
        /// its text, with the value telling which form applies.
        /// </summary>
        private Dictionary<string, INILineType> _comments = new Dictionary<string, INILineType>();
        private string _name = string.Empty;

        #endregion //PRIVATE MEMBERS

        #region PUBLIC METHODS

        /// <summary>
        /// Adds only the missing bracket: "Main" and "[Main" both become "[Main]", and "[Main]" is
        /// unchanged.
        /// </summary>
        public static string EnsureSectionParenthisis(string sectionName_)
        {
            if (!sectionName_.StartsWith("["))
                sectionName_ = "[" + sectionName_;
            if (!sectionName_.EndsWith("]"))
                sectionName_ = sectionName_ + "]";
            return sectionName_;
        }

        /// <summary>
        /// Splits at the first '='. The key is trimmed, but the value is kept verbatim, so "a =
        /// b=c" gives key "a" and value " b=c". A key already present under the comparer is ignored
        /// and returns false, so the first occurrence wins.
        /// </summary>
        public bool AddSetting(string line_)
        {
            int equalsIndex = line_.IndexOf('=');
            if (equalsIndex > 0)
            {
                string key = line_.Substring(0, equalsIndex).Trim();
                if (_settings.ContainsKey(key))
                    return false;

                _settings.Add(key, line_.Substring(equalsIndex + 1));

                return true;
            }
            return false;
        }

        public void AddComment(string line_)
        {
            INILineType type = line_.Trim().Length == 0 ? INILineType.Blank : INILineType.Comment;

            // The position is the number of lines already stored in this section, e.g. two
            // settings and one comment give 3: the line is later re-inserted after that many lines.
            int index = _settings.Count + _comments.Count;
            string dictionaryKey = type == INILineType.Blank ? index.ToString() : ("{" + index.ToString() + "}" + line_);

            _comments.Add(dictionaryKey, type);
        }
        
        /// <summary>
        /// Unlike AddSetting, an existing key is overwritten, so the last write wins.
        /// </summary>
        public void SetValue(string key_, string value_)
        {
            if (_settings.ContainsKey(key_))
                _settings[key_] = value_;
            else
                _settings.Add(key_, value_);
        }

        /// <summary>
        /// Returns null for a missing key; matching uses the comparer chosen at construction.
        /// </summary>
        public string GetValue(string key_, bool caseSensitiveKeys_)
        {
            if (_settings.ContainsKey(key_))
                return _settings[key_];
            return null;
        }

        public List<string> GetValues()
        {
            List<string> values = new List<string>();
            foreach (KeyValuePair<string, string> kvp in _settings)
                values.Add(kvp.Value);
            return values;
        }

        public List<string> GetKeys()
        {
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, string> kvp in _settings)
                keys.Add(kvp.Key);
            return keys;
        }

        public override string ToString()
        {
            return IsValid ? _name : base.ToString();
        }

        #endregion //PUBLIC METHODS

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Writes the header, then the key=value lines, then inserts each comment or blank at its
        /// recorded position plus one for the header, clamped to the end of the list. For example,
        /// with a=1 and b=2 and a comment ";x" recorded at position 1, the text [S], a=1, b=2
        /// becomes [S], a=1, ;x, b=2.
        /// </summary>
        public List<string> ToText    // converts everything in this section to lines of text
        {
            get
            {
                List<string> text = new List<string>();
                if (IsValid)
                {
                    text.Add(_name);
                    foreach (KeyValuePair<string, string> kvp in _settings)
                        text.Add( kvp.Key + "=" + kvp.Value);

                    int lineToInsertAt;
                    foreach (KeyValuePair<string, INILineType> kvp in _comments)
                    {
                        switch (kvp.Value)
                        {
                            case INILineType.Blank:
                                if (int.TryParse(kvp.Key, out lineToInsertAt))
                                    text.Insert(Math.Min(lineToInsertAt + 1, text.Count), string.Empty);
                                break;
                            case INILineType.Comment:
                                // comment keys are formatted like "{x}" followed by the comment text
                                int rightBracket = kvp.Key.IndexOf('}');
                                if (rightBracket > -1)
                                {
                                    // For a key "{3};note", the digits between the braces give
                                    // position 3 and the text after '}' gives ";note".
                                    if (int.TryParse(kvp.Key.Substring(1, rightBracket - 1), out lineToInsertAt))
                                        text.Insert(Math.Min(lineToInsertAt + 1, text.Count), kvp.Key.Substring(rightBracket + 1));
                                }
                                break;
                        }
                    }
                }
                return text;
            }
        }

        public string Name { get { return _name; } }

        /// <summary>
        /// Strips the first and last characters, so "[Main]" gives "Main"; this relies on the name
        /// being bracketed and non-empty.
        /// </summary>
        public string NameWithoutParenthesis { get { return _name.Substring(1, _name.Length - 2); } }

        public bool IsValid { get { return (_name.Length > 0); } }

        /// <summary>
        /// Exposes the live dictionary, so EraseSetting's removal changes this section directly.
        /// </summary>
        public Dictionary<string, string> Settings { get { return _settings; } }

        #endregion //PUBLIC PROPERTIES
    }
}
