namespace Braverel.Protocol
{
    public enum TransmissionMode { Rx, Tx, TxRx }

    /// <summary>
    /// Base for protocols that receive; GenericProtocol keeps their RX modes.
    /// </summary>
    public abstract class GenericRXProtocol : GenericProtocol
    {
    }
}
