/*
 * Defines the handler type and the data for archive events, which carry the new log file name.
 */
using System;

namespace BRAVEREL
{
    public delegate void OnArchiveEventHandler(object sender, OnArchiveEventArgs e);

    public class OnArchiveEventArgs : EventArgs
    {
        #region Variables...
            public string NewFilename;
        #endregion
    }
}
