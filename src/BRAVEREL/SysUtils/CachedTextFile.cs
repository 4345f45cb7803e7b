using System;
using System.Collections.Generic;
using System.IO;

namespace Braverel.SysUtils
{
    /// <summary>
    /// Loads a text file's lines into memory once. Later reads come from that copy until Refresh is
    /// called.
    /// </summary>
    public class CachedTextFile
    {
        //Super fast reading of text file lines from memory (as opposed to read access of loads)
        //N.B. Those could already be in memory, but loading from disk to memory still slower.

        private string _filename = string.Empty;
        private string _id = string.Empty;
        private string[] _content;
        private long _size = 0;

        public CachedTextFile(string filename_)
        {
            this._filename = filename_;
            // A new random Id is made per instance, even for the same file name.
            this._id = Guid.NewGuid().ToString();

            this.Refresh();
        }

        public bool Refresh()
        {
            // load the contents into this._content
            // as extreme as it may seem we should only be look at cached content
            this._content = new string[0];
            if (File.Exists(_filename))
            {
                // Size is the file's byte length on disk at load time, not a character count.
                this._size = new FileInfo(_filename).Length;
                List<string> tmp_Content_ = new List<string>();
                TextReader tr_ = new StreamReader(this._filename);
                string line_;
                while ((line_ = tr_.ReadLine()) != null)
                {
                    tmp_Content_.Add(line_);
                }

                tr_.Close();
                this._content = new string[tmp_Content_.Count];
                int index_ = -1;
                foreach (string line in tmp_Content_)
                {
                    this._content[++index_] = line;
                }
                return true;
            }
            return false;
        }

        public string Filename
        {
            get { return this._filename; }
        }

        public string Id
        {
            get { return this._id; }
        }

        public string[] Content
        {
            get
            {
                // Returns a copy of the line array so callers cannot alter the cached one.
                string[] localContent = new string[this._content.Length];
                int index_ = -1;
                foreach (string line_ in this._content)
                {
                    localContent[++index_] = line_;
                }
                return localContent;
            }
        }

        public long Size
        {
            get { return _size; }
        }
    }
}
