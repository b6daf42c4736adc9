/*
 * Exception type for a cancelled PE operation. Every constructor passes its arguments to the
 * matching base Exception constructor and then sets HResult to PE_CANCELLED_EXCEPTION, so the
 * HResult identifies this type.
 */
using System;
using System.Runtime.Serialization;
using ElvoDex.Interfaces;

namespace ElvoDex.Exceptions
{
    public class PECanceledException : Exception
    {

        #region Default Constructors
        public PECanceledException()
            : base()
        {
            HResult = (int)ZalmetixCOMHRESULT.PE_CANCELLED_EXCEPTION;
        }

        public PECanceledException(String message)
            : base(message)
        {
            HResult = (int)ZalmetixCOMHRESULT.PE_CANCELLED_EXCEPTION;
        }

        public PECanceledException(String message, Exception innerException)
            : base(message, innerException)
        {
            HResult = (int)ZalmetixCOMHRESULT.PE_CANCELLED_EXCEPTION;
        }

        /// <summary>
        /// Deserialization constructor; HResult is set again after the base constructor restores
        /// the serialized state.
        /// </summary>
        public PECanceledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            HResult = (int)ZalmetixCOMHRESULT.PE_CANCELLED_EXCEPTION;
        }
        #endregion

    }
}
