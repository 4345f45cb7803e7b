/*
 * Holds the settings and results for copying a file. FileCopyParameters is plain input,
 * FileCopyPairing checks it and keeps the accepted paths, and OnFileCopyEventArgs carries source,
 * target, reference and progress to event handlers.
 */
using System;
using System.IO;

namespace Braverel.SysUtils
{
    public class FileCopyParameters
    {
        public string Source = string.Empty;
        public string Target = string.Empty;
        public bool UseReference = false;
        public int Reference = -1;
        public bool TargetIsDirectory = false;
        public bool UseFragmentedCopy = false;

        public FileCopyParameters()
        {
        }
    }

    public class FileCopyPairing
    {
        private bool _valid = false;

        private bool _useFragmentedCopy = false;

        private string _source = string.Empty;
        private string _target = string.Empty;

        private int _reference = -1;

        /// <summary>
        /// When TargetIsDirectory is set, the caller's Target field is overwritten with the
        /// directory joined to the source file's name, before validation uses it.
        /// </summary>
        public FileCopyPairing(FileCopyParameters parameters_)
        {
            if (parameters_.TargetIsDirectory)
            {
                parameters_.Target = DirFuncs.IncludeTrailingBackslash(parameters_.Target) + new FileInfo(parameters_.Source).Name;
            }

            // Valid only when the source exists and the two paths differ ignoring case. An invalid
            // pairing keeps empty paths, reference -1 and no fragmented copy.
            this._valid = File.Exists(parameters_.Source) && !parameters_.Source.ToLower().Equals(parameters_.Target.ToLower());

            if (this._valid)
            {
                this._source = parameters_.Source;
                this._target = parameters_.Target;

                this._useFragmentedCopy = parameters_.UseFragmentedCopy;

                // Reference stays -1 unless UseReference is set.
                if (parameters_.UseReference)
                {
                    this._reference = parameters_.Reference;
                }
            }
        }

        public bool UseFragmentedCopy
        {
            get { return this._useFragmentedCopy; }
        }

        public int Reference
        {
            get { return this._reference; }
        }

        public string Source
        {
            get { return this._source; }
        }

        public string Target
        {
            get { return this._target; }
            set { this._target = value; }
        }

        public bool TargetFileExists
        {
            get
            {
                // Checks the disk on every read.
                return File.Exists(this._target);
            }
        }

        public bool Valid
        {
            get { return this._valid; }
        }
    }

    public class OnFileCopyEventArgs : EventArgs
    {
        public string Source;
        public string Target;
        public int Reference;

        public bool Success = false;

        public int AmountComplete = 0;
        public bool Complete = false;
    }
}
