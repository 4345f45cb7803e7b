namespace BRAVEREL
{
    /// <summary>
    /// The text command types. Unknown is lowest; the parser walks InfoWrite to GPILock, so those
    /// stay contiguous.
    /// </summary>
    public enum NetworkMessageType
    {
        Unknown,
        InfoWrite,
        InfoPoll,
        InfoQuery,
        InfoLock,
        RouterModify,
        RouterCrosspoint,
        RouterPoll,
        RouterQuery,
        RouterLock,
        GPISet,
        GPIPoll,
        GPIQuery,
        GPILock
    }

    /// <summary>
    /// The fields after the device: s string, u uint, b 1 or 0, S optional mask. The parser counts
    /// fields by the length of the name.
    /// </summary>
    public enum NetworkCommandParams
    {
        InvalidRequest,
        su,
        ub,
        uusb,
        uu,
        uub,
        uuS
    }

    /// <summary>
    /// UI labels for a type's fields; null where the type has no such field.
    /// </summary>
    public class BraverelNWMFriendlyPropertyNames
    {
        public string BooleanFriendlyName { get; set; }
        public string StringFriendlyName { get; set; }
        public string Uint1FriendlyName { get; set; }
        public string Uint2FriendlyName { get; set; }
    }
}
