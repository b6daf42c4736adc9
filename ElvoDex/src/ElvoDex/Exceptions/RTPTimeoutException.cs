using System;
using System.Runtime.Serialization;
using ElvoDex.Classes;

namespace ElvoDex.Exceptions
{
    public class RTPTimeoutException : RTPException
    {
        public RTPTimeoutException(RTPStatusC status) : base(status)
        {
            HResult = -2147483640;
        }

        public RTPTimeoutException(RTPStatusC status, string message) : base(status, message)
        {
            HResult = -2147483640;
        }

        public RTPTimeoutException(RTPStatusC status, string message, Exception innerException) : base(status, message, innerException)
        {
            HResult = -2147483640;
        }

        protected RTPTimeoutException(RTPStatusC status, SerializationInfo info, StreamingContext context)
            : base(status, info, context)
        {
            HResult = -2147483640;
        }
    }
}
