using System.IO;

namespace Braverel.SysUtils
{
    public static class DirFuncs
    {
        /// <summary>
        /// False for a null or empty path.
        /// </summary>
        public static bool Exists(string path_)
        {
            return !string.IsNullOrEmpty(path_) && Directory.Exists(path_);
        }

        /// <summary>
        /// Appends the directory separator unless the path is empty or ends in one.
        /// </summary>
        public static string IncludeTrailingBackslash(string path_)
        {
            if ((path_.Length > 0) && (path_[path_.Length - 1] != Path.DirectorySeparatorChar))
            {
                path_ += Path.DirectorySeparatorChar;
            }

            return path_;
        }
    }
}
