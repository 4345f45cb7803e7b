#region Using Directives

using System.IO;
using Braverel.SysUtils;

#endregion

namespace GarlaTix.INIFile
{
    #region INIFileSetting Class

    /// <summary>
    /// Internal class to hold INI File information.
    /// </summary>
    internal class INIFileSetting
    {

        /// <summary>
        /// Only the constructor fills the section, setting and default; the read value stays null
        /// until a caller assigns it.
        /// </summary>
        private string _sectionName;
        private string _settingName;        
        private string _defaultValue;       
        private string _readValue;

        /// <summary>
        /// Internal class to hold INI File information.
        /// </summary>         
        public INIFileSetting(string section_, string setting_, string defaultValue_)
        {
            _sectionName = section_;
            _settingName = setting_;             
            _defaultValue = defaultValue_;           
        }

        /// <summary>
        /// Get and set the section name.
        /// </summary>
        public string SectionName
        {
            get { return _sectionName; }
            set { _sectionName = value; }
        }

        /// <summary>
        /// Get and set the setting name.
        /// </summary>
        public string SettingName
        {
            get { return _settingName; }
            set { _settingName = value; }
        }

       
        /// <summary>
        /// Get and set the default value.
        /// </summary>
        public string DefaultValue
        {
            // The default is stored as given and is never compared with or copied into the read
            // value by this class.
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }
        
        /// <summary>
        /// Get and set the value read.
        /// </summary>
        public string ReadValue
        {
            // Null here means nothing has been stored yet, not that the setting was empty.
            get { return _readValue; }
            set { _readValue = value; }
        }


       
    }

    #endregion
}
