namespace Braverel.Comms
{
    /// <summary>
    /// Replay state of a CCDLogServer. The order matters: states after Ready count as running.
    /// </summary>
    public enum ReplayStatus { Stopped, Ready, Initialising, Playing }

    public enum ReplayResult { Success, SuccessIgnore, SuccessEof, Failure, CallbackNotDefined }

    /// <summary>
    /// Which side of a capture log a replay plays; None sends nothing.
    /// </summary>
    public enum ProcessRole { None, Client, Server }

    public delegate void ReplayEventHandler(object sender, ReplayEventArgs e);
    public delegate void HourlyUpdateEventHandler(object sender, HourlyUpdateEventArgs e);
    public delegate void InitialisedEventHandler(object sender, InitialisedEventArgs e);
    public delegate void InitialisingEventHandler(object sender, InitialisingEventArgs e);

    public enum CommsSettingsCompareCriteria { ExcludeName, IncludeName }

    /// <summary>
    /// Serial data bits; each value casts to the same SerialPort.DataBits.
    /// </summary>
    public enum DataBit { Five = 5, Six = 6, Seven = 7, Eight = 8 }
}
