using System;
using System.Runtime.Serialization;
using ElvoDex.Interfaces;
using ElvoDex.Classes;

namespace ElvoDex.Exceptions
{
    /// <summary>
    /// Timeout variant of RTPException. Each constructor first runs the matching base constructor,
    /// which stores the status and sets RTP_EXCEPTION, and then overwrites HResult with
    /// RTP_TIMEOUT_EXCEPTION. getRTPStatus still works for this type.
    /// </summary>
    public class RTPTimeoutException : RTPException
    {
        public RTPTimeoutException(RTPStatusC status) : base(status)
        {
            HResult = (int)ZalmetixCOMHRESULT.RTP_TIMEOUT_EXCEPTION;
        }

        public RTPTimeoutException(RTPStatusC status, string message) : base(status, message)
        {
            HResult = (int)ZalmetixCOMHRESULT.RTP_TIMEOUT_EXCEPTION;
        }

        public RTPTimeoutException(RTPStatusC status, string message, Exception innerException) : base(status, message, innerException)
        {
            HResult = (int)ZalmetixCOMHRESULT.RTP_TIMEOUT_EXCEPTION;
        }

        /// <summary>
        /// Protected, unlike the other constructors, so it can be called only from this class or a
        /// derived one.
        /// </summary>
        protected RTPTimeoutException(RTPStatusC status, SerializationInfo info, StreamingContext context)
            : base(status, info, context)
        {
            HResult = (int)ZalmetixCOMHRESULT.RTP_TIMEOUT_EXCEPTION;
        }
    }
}
