using System;
using System.Runtime.Serialization;

namespace ElvoDex.Exceptions
{
    public class PEException : Exception
    {

        #region Default Constructors
        public PEException()
            : base()
        {
            HResult = -2147483645;
        }

        public PEException(String message)
            : base(message)
        {
            HResult = -2147483645;
        }

        public PEException(String message, Exception innerException)
            : base(message, innerException)
        {
            HResult = -2147483645;
        }

        public PEException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            HResult = -2147483645;
        }
        #endregion

    }
}
