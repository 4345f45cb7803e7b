/*
 * Abstract base for protocol descriptions that carries a display name, version and transmission
 * mode and turns them into a one-line description in ToString. Subclasses set the protected fields
 * directly and choose the mode through the write-only Mode setter, whose stored result also
 * depends on whether the instance is a GenericRXProtocol.
 */
using System;

using Braverel.XML;

namespace Braverel.Protocol
{
    #region GenericProtocol Class

    public abstract class GenericProtocol
    {
        /// <summary>
        /// Starts as Tx, so a subclass that never sets Mode reports one-way TX.
        /// </summary>
        TransmissionMode _mode = TransmissionMode.Tx;
        protected TransmissionMode Mode
        {
            set
            {
                switch (value)
                {
                    case TransmissionMode.Rx:
                        // The stored mode depends on the runtime type: a GenericRXProtocol stores
                        // TxRx for TxRx and Rx otherwise, while every other class always ends up as
                        // Tx.
                        _mode = (this is GenericRXProtocol) ? TransmissionMode.Rx : TransmissionMode.Tx;
                        break;
                    case TransmissionMode.Tx:
                        _mode = (this is GenericRXProtocol) ? TransmissionMode.Rx : TransmissionMode.Tx;
                        break;
                    case TransmissionMode.TxRx:
                        _mode = (this is GenericRXProtocol) ? TransmissionMode.TxRx : TransmissionMode.Tx;
                        break;
                    // Any other value leaves the stored mode unchanged.
                    default:
                        break;
                }
            }
        }

        #region Fields

        protected String _displayName = "Anonymous Protocol";
        /// <summary>
        /// Must not be null, since ToString reads its Length.
        /// </summary>
        protected string _version = String.Empty;

        #endregion

        #region Constructor

        protected GenericProtocol()
        {
        }

        #endregion

        #region ToString override

        public override string ToString()
        {
            // With display name "Serial", version "2.1" and mode Tx the result is "Serial (2.1) -
            // [One way TX only]"; an empty version drops the parentheses.
            String s = _displayName;

            if (_version.Length > 0)
                s += " (" + _version + ")";

            switch (_mode)
            {
                case TransmissionMode.Rx:
                    s += " - [One way RX only]";
                    break;
                case TransmissionMode.Tx:
                    s += " - [One way TX only]";
                    break;
                case TransmissionMode.TxRx:
                    s += " - [Two way TX/RX]";
                    break;
            }

            return s;
        }

        #endregion

        #region Properties

        public string DisplayName { get { return _displayName; } }
        public string Version { get { return _version; } }
        public TransmissionMode TransmissionMode { get { return _mode; } }

        #endregion
    }
    #endregion
}
