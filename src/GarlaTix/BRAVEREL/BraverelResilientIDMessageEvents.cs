/*
 * Builds event arguments only for the four resilience request messages, returning null for any
 * other message number so the receiver skips raising ResiliencyMessageHandled. The receiver fills
 * Response with its answer before raising the event.
 */
using System;

namespace GarlaTix.BRAVEREL
{
    public delegate void ResilientIDMessageEventHandler(object sender, ResilientIDMessageEventArgs args);

    public class ResilientIDMessageEventArgs : EventArgs
    {
        public static ResilientIDMessageEventArgs CreateEventArgs(int message_)
        {
            switch (message_)
            {
                case (int)NativeMethods.NativeMessage.BBC_REQDEVGORXONLY:
                case (int)NativeMethods.NativeMessage.BBC_REQDEVGOTXRX:
                case (int)NativeMethods.NativeMessage.BBC_INQDEVGOTXRX:
                case (int)NativeMethods.NativeMessage.BBC_DEVICEIDINUSE:

                    return new ResilientIDMessageEventArgs(message_);
            }

            return null;
        }

        public bool Response { get; set; }

        public BRAVERELResilienceMessageType MessageType { get; private set; }

        private ResilientIDMessageEventArgs(int message_)
        {
            // The cast keeps the raw window message number as the enum value, with no separate
            // mapping.
            this.MessageType = (BRAVERELResilienceMessageType)message_;
        }
    }
}
