/*
 * Declares four exception types that derive directly from System.Exception and add no members, so
 * callers can tell the failures apart by catching each type. Each has the three usual
 * constructors, which pass any message and inner exception unchanged to the base class.
 */
using System;

namespace GarlaTix.BRAVEREL {
    /// <summary>
    /// These types share no base class other than Exception, so no single catch clause covers only
    /// these four.
    /// </summary>
    public class BraverelIfModeException : Exception {
        public BraverelIfModeException() { }
        public BraverelIfModeException(String message_) : base(message_) { }
        public BraverelIfModeException(String message_, Exception innerException_) : base(message_, innerException_) { }
    }
    
    public class BraverelNotConnectedException : Exception {
        public BraverelNotConnectedException() { }
        public BraverelNotConnectedException(String message_) : base(message_) { }
        public BraverelNotConnectedException(String message_, Exception innerException_) : base(message_, innerException_) { }
    }
    
    public class BraverelWrongDriverTypeException : Exception {
        public BraverelWrongDriverTypeException() { }
        public BraverelWrongDriverTypeException(String message_) : base(message_) { }
        public BraverelWrongDriverTypeException(String message_, Exception innerException_) : base(message_, innerException_) { }
    }

    /// <summary>
    /// The two-argument constructor keeps the wrapped error as InnerException, so handlers can
    /// still see its cause.
    /// </summary>
    public class BraverelCommunicationException : Exception {
        public BraverelCommunicationException() { }
        public BraverelCommunicationException(String message_) : base(message_) { }
        public BraverelCommunicationException(String message_, Exception innerException_) : base(message_, innerException_) { }
    }
}
