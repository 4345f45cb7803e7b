namespace Braverel.SysUtils
{
    /// <summary>
    /// Where a LinkFile takes its icon from: the order matters, LinkFile compares the values.
    /// </summary>
    public enum IconLoadBehaviour
    {
        IgnoreExternalICOFile,      // the program's own icon only
        IgnoreInternalIcon,         // the .ico beside the link only
        PrimaryExternalIconFile     // the .ico first, then the program's icon
    }
}
