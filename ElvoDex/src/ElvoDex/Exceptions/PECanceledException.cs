using System;
using System.Runtime.Serialization;

namespace ElvoDex.Exceptions
{
    public class PECanceledException : Exception
    {

        #region Default Constructors
        public PECanceledException()
            : base()
        {
            HResult = -2147483646;
        }

        public PECanceledException(String message)
            : base(message)
        {
            HResult = -2147483646;
        }

        public PECanceledException(String message, Exception innerException)
            : base(message, innerException)
        {
            HResult = -2147483646;
        }

        public PECanceledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            HResult = -2147483646;
        }
        #endregion

    }
}
