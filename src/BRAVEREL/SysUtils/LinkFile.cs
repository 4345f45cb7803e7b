/*
 * Describes a launchable item, built either from a target path and display name given directly or
 * from a file on disk; only a .lnk shell link yields a target here. For a link, XShellLink
 * supplies the names, target and arguments. A missing target under "Program Files (x86)" is
 * retried without "(x86)". Once a target is known, the icon comes from the target's embedded icons
 * or from a same-named .ico beside the link, in an order set by IconLoadBehaviour. A fresh GUID
 * string identifies each instance, and callers can attach an image and a process through the
 * settable properties.
 */
using System;
using System.Drawing;

using Braverel.Graphics;

namespace Braverel.SysUtils
{
    public class LinkFile
    {
        private string _description = string.Empty;
        private string _displayName = string.Empty;
        private string _filename = string.Empty;
        private string _target;
        private string _arguments;
        /// <summary>
        /// A fresh GUID per instance, so two objects for the same link still have different ids.
        /// </summary>
        private string _uid = Guid.NewGuid().ToString(); // unique id to track this file
        private Image _image;
        private System.Diagnostics.Process _process;
        private IconLoadBehaviour _iconBehaviour;

        #region CONSTRUCTORS

        /// <summary>
        /// No file is touched: no icon is loaded, Arguments stays null, and Filename stays empty.
        /// </summary>
        public LinkFile(string target_, string displayName_)
        {
            _target = target_;
            _displayName = displayName_;
        }

        public LinkFile(string filename_)
        {
            this.Initialise(filename_, IconLoadBehaviour.IgnoreExternalICOFile);
        }

        public LinkFile(string filename_, IconLoadBehaviour iconBehaviour_)
        {
            this.Initialise(filename_, iconBehaviour_);
        }

        #endregion //CONSTRUCTORS

        #region PRIVATE METHODS

        // 1) Read the .ico out of a .exe or .dll "ICON"
        // 2) Read an external .ico file

        private void Initialise(string filename_, IconLoadBehaviour iconBehaviour_)
        {
            // Nothing more is loaded if the file is missing, and a file that is not a .lnk never
            // gets a target, so no icon is extracted.
            _filename = filename_;
            string externalIconFilename = null;

            if (System.IO.File.Exists(filename_))
            {
                _iconBehaviour = iconBehaviour_;

                System.IO.FileInfo fi = new System.IO.FileInfo(filename_);
                if (fi.Extension.ToLower().Equals(".lnk"))    // shell link
                {
                    int dotIndex;

                    // get external icon
                    if (_iconBehaviour > IconLoadBehaviour.IgnoreExternalICOFile)
                    {
                        dotIndex = filename_.LastIndexOf('.');
                        if (dotIndex > -1)
                        {
                            externalIconFilename = filename_.Substring(0, dotIndex) + ".ico";
                            if (!System.IO.File.Exists(externalIconFilename))
                                externalIconFilename = null;
                        }
                    }

                    XShellLink link = new XShellLink(filename_);
                    _displayName = link.DisplayName;
                    _description = link.Description;

                    // The link's target and arguments are taken only if the target file exists;
                    // otherwise the x86 fallback below is the only way to get a target.
                    if (System.IO.File.Exists(link.Target))
                    {
                        _target = link.Target;
                        _arguments = link.Arguments;
                    }
                    else
                    {
                        int x86Index = link.Target.ToLower().IndexOf("program files (x86)");
                        if (x86Index > -1)
                        {
                            // try without (x86) on 64bit O.S architecture
                            string target = link.Target;
                            // Index + 13 is just past "program files", and removing 6 characters
                            // drops " (x86)", so "C:\Program Files (x86)\App\a.exe" becomes
                            // "C:\Program Files\App\a.exe".
                            target = target.Remove(x86Index + 13, 6);
                            if (System.IO.File.Exists(target))
                            {
                                _target = target;
                                _arguments = link.Arguments;
                            }
                        }
                    }
                }
                if (_target != null)
                {
                    bool extracted = false;

                    // The embedded icon is tried first only for behaviours ranked below
                    // IgnoreInternalIcon. Next comes the external .ico if one was found.
                    // PrimaryExternalIconFile gets a last internal attempt if both failed.
                    if (_iconBehaviour < IconLoadBehaviour.IgnoreInternalIcon)
                        extracted = this.ExtractInternalIcon();

                    if (!extracted && externalIconFilename != null)
                        extracted = this.ExtractExternalIcon(externalIconFilename);

                    // ok try internal now
                    if (!extracted && _iconBehaviour == IconLoadBehaviour.PrimaryExternalIconFile)
                        this.ExtractInternalIcon();
                }
            }
        }

        /// <summary>
        /// Any failure opening the target or converting its first icon returns false instead of
        /// throwing, and leaves _image unchanged.
        /// </summary>
        private bool ExtractInternalIcon()  // from an .exe or .dll
        {
            IconExtractor extractor = null;
            try 
            { 
                extractor = new IconExtractor(_target); 
            }
            catch (Exception) { }
            if (extractor != null)
            {
                if (extractor.IconCount > 0)
                {
                    try
                    {
                        _image = new Picture(extractor.Icons[0].ToBitmap()).ToImage;   // just get the first icon
                        return true;
                    }
                    catch (Exception) { }
                }
            }
            return false;
        }

        /// <summary>
        /// Success is judged by Picture's image being non-null; errors raised by Picture are not
        /// caught here.
        /// </summary>
        private bool ExtractExternalIcon(string externalICOFilename_)
        {
            _image = new Picture(externalICOFilename_).ToImage;
            return (null != _image);
        }

        #endregion //PRIVATE METHODS

        #region PUBLIC METHODS

        /// <summary>
        /// Without a target this falls back to the default type name; otherwise only the last path
        /// part is shown, e.g. "C:\Apps\tool.exe" gives "tool.exe".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(_target))
                return base.ToString();
            string name = _target;
            // Shows only the last part of the target path.
            int separatorIndex = name.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            if (separatorIndex > -1)
                name = name.Substring(separatorIndex+1);
            return name; 
        }

        #endregion //PUBLIC METHODS

        #region PUBLIC PROPERTIES

        public IconLoadBehaviour IconBehaviour { get { return _iconBehaviour; } }
        public string Arguments { get { return _arguments; } }
        public string Description { get { return _description; } }
        public string DisplayName { get { return _displayName; } }
        public string Target { get { return _target; } }
        public string Filename { get { return _filename; } }
        public string Uid { get { return _uid; } }
        public Image Image { get { return _image; } set { _image = value; } }
        public System.Diagnostics.Process Process { get { return _process; } set { _process = value; } }

        #endregion //PUBLIC PROPERTIES
    }
}
