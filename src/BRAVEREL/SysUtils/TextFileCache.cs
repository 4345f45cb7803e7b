/*
 * Keeps the lines of several text files in memory, keyed by the filename string exactly as given.
 * Add loads a file through CachedTextFile and records its byte size. Each Add and Remove calls
 * UpdateFilesList, which rebuilds FilesList, optionally sorted by last write time, and discards
 * the flattened Content so it is rebuilt on the next read. When MaxSize is non-zero, entries are
 * evicted from the front of FilesList, which in date order means the oldest files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Braverel.SysUtils
{
    public class TextFileCache
    {
        /// <summary>
        /// Zero means no limit.
        /// </summary>
        private uint _maxSize = 0;
        private bool _keepInDateOrder = false;

        private Dictionary<string, string[]> _files = new Dictionary<string, string[]>();

        private TextFileLine[] _content;
        private string[] _filesList;

        private Dictionary<string, long> _sizes = new Dictionary<string, long>();

        public TextFileCache()
        {
        }

        public TextFileCache(uint maxSize_)
        {
            this._maxSize = maxSize_;
        }

        public TextFileCache(bool keepInDateOrder_)
        {
            this._keepInDateOrder = keepInDateOrder_;
        }

        public TextFileCache(uint maxSize_, bool keepInDateOrder_)
        {
            this._maxSize = maxSize_;
            this._keepInDateOrder = keepInDateOrder_;
        }

        /// <summary>
        /// Evicts the first removeAmount_ entries of FilesList; nothing happens before a first Add
        /// has built FilesList.
        /// </summary>
        private void Remove(uint removeAmount_)
        {
            if (null == this.FilesList)
            {
                return;
            }

            uint index = 0;
            List<string> removeKeys = new List<string>();
            foreach (string key_ in this.FilesList)
            {
                if (++index > removeAmount_)
                {
                    break;
                }
                removeKeys.Add(key_);
            }

            foreach (string key_ in removeKeys)
            {
                this.RemoveFile(key_);
            }

            this.UpdateFilesList();
        }

        private void RemoveFile(string filename_)
        {
            this._sizes.Remove(filename_);
            this._files.Remove(filename_);
        }

        private void UpdateFilesList()
        {
            this._content = null;
            // Without date ordering the list follows the dictionary's enumeration order.
            this._filesList = new string[this._files.Count];
            int index = -1;
            foreach (KeyValuePair<string, string[]> pair in this._files)
            {
                this._filesList[++index] = pair.Key;
            }

            if (this._keepInDateOrder && this._files.Count > 1)
            {
                Dictionary<DateTime, string> sortKeyList = new Dictionary<DateTime, string>();
                foreach (string filename_ in this._filesList)
                {
                    // Last write times are read from disk at each rebuild. Equal times are pushed
                    // on by one second until unique, so two files both written at time t sort as t
                    // and t plus one second.
                    DateTime sortKey_ = new FileInfo(filename_).LastWriteTime;
                    while (true)
                    {
                        try
                        {
                            sortKeyList.Add(sortKey_, filename_);
                            break;
                        }
                        catch(ArgumentException)
                        {
                            //add one second a go until it's unique...
                            sortKey_ = sortKey_.AddSeconds(1);
                        }
                        
                    }
                }

                //Now sort the keys...
                List<DateTime> sortKeys_ = sortKeyList.Keys.ToList<DateTime>();
                sortKeys_.Sort();

                index = -1;
                foreach (DateTime sortKey_ in sortKeys_)
                {
                    this._filesList[++index] = sortKeyList[sortKey_];
                }
            }
        }

        /// <summary>
        /// Returns false when the file is missing or its exact name is already cached. When Count
        /// equals a non-zero MaxSize it evicts one entry first.
        /// </summary>
        public bool Add(string filename_)
        {
            if (File.Exists(filename_))
            {
                KeyValuePair<string, string[]>? file_ = this.Find(filename_);
                if (!file_.HasValue)
                {
                    if (0 < this._maxSize && this._files.Count == this._maxSize)
                    {
                        this.Remove(1);
                    }

                    CachedTextFile localCachedFile = new CachedTextFile(filename_);
                    this._sizes[filename_] = localCachedFile.Size;
                    this._files.Add(filename_, localCachedFile.Content);
                    this.UpdateFilesList();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Skips names repeated within the list, ignoring case, though the cache itself compares
        /// names exactly. Returns how many were newly added.
        /// </summary>
        public int Add(List<string> filenames_)
        {
            List<string> localFilesList = new List<string>();
            int addedAmount = 0;
            foreach (string filename_ in filenames_)
            {
                if (!localFilesList.Contains(filename_.ToLower()))
                {
                    localFilesList.Add(filename_.ToLower());
                    if (this.Add(filename_))
                    {
                        addedAmount++;
                    }
                }
            }

            return addedAmount;
        }

        public void Add(KeyValuePair<string, string[]>? pair_)
        {
            this.Add(pair_.Value);
        }

        /// <summary>
        /// Adds the given lines without reading the disk or recording a size, so Size doesn't count
        /// them. Dictionary.Add throws if the key is already present.
        /// </summary>
        public void Add(KeyValuePair<string, string[]> pair_)
        {
            this._files.Add(pair_.Key, pair_.Value);
            this.UpdateFilesList();
        }

        /// <summary>
        /// Also resets MaxSize to no limit and turns off date ordering.
        /// </summary>
        public void ClearAll()
        {
            this._maxSize = 0;
            this._keepInDateOrder = false;

            this.ClearData();
        }
        public void ClearData()
        {
            this._files.Clear();
            this._sizes.Clear();
            this._content = null;
            this._filesList = null;
        }

        public bool Remove(string filename_)
        {
            KeyValuePair<string, string[]>? file_ = this.Find(filename_);
            if (!file_.HasValue)
            {
                return false;
            }

            this.RemoveFile(file_.Value.Key);
            this.UpdateFilesList();

            return true;
        }

        /// <summary>
        /// Returns the stored array itself rather than a copy.
        /// </summary>
        public string[] GetContent(string filename_)
        {
            KeyValuePair<string, string[]>? file_ = this.Find(filename_);
            if (file_.HasValue)
            {
                return file_.Value.Value;
            }

            return null;
        }

        /// <summary>
        /// Linear scan with exact, case-sensitive string comparison; null when absent.
        /// </summary>
        public KeyValuePair<string, string[]>? Find(string filename_)
        {
            foreach (KeyValuePair<string, string[]> file_ in this._files)
            {
                if (file_.Key.Equals(filename_))
                {
                    return file_;
                }
            }

            return null;
        }
        public uint MaxSize
        {
            get
            {
                return this._maxSize;
            }
            set
            {
                if (this._maxSize != value)
                {
                    this._maxSize = value;

                    if (0 < this._maxSize && this._files.Count > this._maxSize)
                    {
                        // Lowering the limit removes the entries past it from the front of
                        // FilesList.
                        this.Remove((uint)this._files.Count - _maxSize);
                    }
                }
            }
        }

        public bool KeepInDateOrder
        {
            get { return this._keepInDateOrder; }
            // Takes effect at the next Add or Remove, when UpdateFilesList runs.
            set { this._keepInDateOrder = value; }
        }

        public int Count
        {
            get { return this._files.Count; }
        }

        public string[] FilesList
        {
            get { return this._filesList; }
        }

        /// <summary>
        /// Built lazily. It sums the line counts to size the array, then walks FilesList so lines
        /// appear in list order, tagging each with its file's position in that list. For two files
        /// of 3 and 2 lines, the references are 0, 0, 0, 1, 1. The array is cached and handed out
        /// itself until the next change.
        /// </summary>
        public TextFileLine[] Content
        {
            get
            {
                if (null == this._content)
                {
                    uint localSize = 0;
                    foreach (KeyValuePair<string, string[]> localFile in this._files)
                    {
                        localSize += (uint)localFile.Value.Length;
                    }

                    this._content = new TextFileLine[localSize];
                    int index = -1;
                    uint fileIndex = 0;
                    foreach (string filename_ in this._filesList ?? new string[0])
                    {
                        string[] localContent = this._files[filename_];

                        foreach (string line_ in localContent)
                        {
                            this._content[++index] = new TextFileLine(line_, fileIndex);
                        }
                        fileIndex++;
                    }
                }

                return this._content;
            }
        }

        /// <summary>
        /// Sum of the on-disk byte lengths that Add(string) recorded at load time.
        /// </summary>
        public long Size
        {
            get { return this._sizes.Values.Sum(); }
        }
    }
}

namespace Braverel.SysUtils
{
    /// <summary>
    /// One cached line, together with the position its file had in FilesList when Content was
    /// built.
    /// </summary>
    public class TextFileLine
    {
        private uint _fileReference;
        private string _text = string.Empty;

        public TextFileLine(string text_, uint fileReference_)
        {
            this._text = text_;
            this._fileReference = fileReference_;
        }

        public string Text
        {
            get { return this._text; }
        }

        public uint FileReference
        {
            get { return this._fileReference; }
        }
    }
}
