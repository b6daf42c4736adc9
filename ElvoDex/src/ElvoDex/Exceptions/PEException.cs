/*
 * General PE exception. Its four constructors mirror the standard Exception ones, pass their
 * arguments to the base, and then set HResult to PE_EXCEPTION.
 */
using System;
using System.Runtime.Serialization;
using ElvoDex.Interfaces;

namespace ElvoDex.Exceptions
{
    public class PEException : Exception
    {

        #region Default Constructors
        public PEException()
            : base()
        {
            HResult = (int)ZalmetixCOMHRESULT.PE_EXCEPTION;
        }

        public PEException(String message)
            : base(message)
        {
            HResult = (int)ZalmetixCOMHRESULT.PE_EXCEPTION;
        }

        public PEException(String message, Exception innerException)
            : base(message, innerException)
        {
            HResult = (int)ZalmetixCOMHRESULT.PE_EXCEPTION;
        }

        /// <summary>
        /// Deserialization constructor; it overwrites any restored HResult with PE_EXCEPTION.
        /// </summary>
        public PEException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            HResult = (int)ZalmetixCOMHRESULT.PE_EXCEPTION;
        }
        #endregion

    }
}
