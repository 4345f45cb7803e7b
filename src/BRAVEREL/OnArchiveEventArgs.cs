using System;

namespace BRAVEREL
{
    /// <summary>
    /// Carries the full path of the file that logging has just moved to.
    /// </summary>
    public class OnArchiveEventArgs : EventArgs
    {
        #region Variables...
            public string NewFilename;
        #endregion
    }
}
