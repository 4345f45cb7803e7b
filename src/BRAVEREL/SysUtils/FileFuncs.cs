using System;
using System.IO;

namespace Braverel.SysUtils
{
    public static class FileFuncs
    {
        /// <summary>
        /// False for a null or empty name.
        /// </summary>
        public static bool Exists(string file_)
        {
            return !string.IsNullOrEmpty(file_) && File.Exists(file_);
        }

        public static void Delete(string file_)
        {
            File.Delete(file_);
        }

        /// <summary>
        /// Moves from_ to to_, replacing to_ when it exists already.
        /// </summary>
        public static void Move(string from_, string to_)
        {
            if (File.Exists(to_))
            {
                File.Delete(to_);
            }

            File.Move(from_, to_);
        }

        /// <summary>
        /// A name in the folder of file_ that does not exist yet, ending in extension_.
        /// </summary>
        public static string GenerateUniqueFilename(string file_, string extension_)
        {
            string folder_ = Path.GetDirectoryName(Path.GetFullPath(file_));
            string unique_;

            do
            {
                unique_ = Path.Combine(folder_, Path.GetFileNameWithoutExtension(file_) + "." + Guid.NewGuid().ToString("N") + extension_);
            }
            while (File.Exists(unique_));

            return unique_;
        }

        /// <summary>
        /// False for an empty path or one with characters a path cannot hold; never throws.
        /// </summary>
        public static bool IsValidFilePath(string file_)
        {
            if (string.IsNullOrEmpty(file_) || file_.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }

            try
            {
                return Path.GetFileName(Path.GetFullPath(file_)).IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
