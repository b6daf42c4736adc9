/*
 * Exception that carries an RTPStatusC value. Every constructor takes the status as its first
 * argument, passes the remaining arguments to the matching Exception constructor, and sets HResult
 * to RTP_EXCEPTION. The stored status is returned unchanged by getRTPStatus.
 */
using System;
using System.Runtime.Serialization;
using ElvoDex.Interfaces;
using ElvoDex.Classes;

namespace ElvoDex.Exceptions
{
    public class RTPException : Exception
    {
        #region Class Variables
        /// <summary>
        /// Readonly, so the status given at construction is the only value getRTPStatus can return.
        /// </summary>
        private readonly RTPStatusC status;
        #endregion

        #region Constructors
        public RTPException(RTPStatusC status)
            : base()
        {
            this.status = status;
            HResult = (int)ZalmetixCOMHRESULT.RTP_EXCEPTION;
        }

        public RTPException(RTPStatusC status, String message)
            : base(message)
        {
            this.status = status;
            HResult = (int)ZalmetixCOMHRESULT.RTP_EXCEPTION;
        }

        public RTPException(RTPStatusC status, String message, Exception innerException)
            : base(message, innerException)
        {
            this.status = status;
            HResult = (int)ZalmetixCOMHRESULT.RTP_EXCEPTION;
        }

        /// <summary>
        /// The status comes in as a separate argument rather than from the SerializationInfo.
        /// </summary>
        public RTPException(RTPStatusC status, SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.status = status;
            HResult = (int)ZalmetixCOMHRESULT.RTP_EXCEPTION;
        }
        #endregion

        #region Other Methods
        public RTPStatusC getRTPStatus()
        {
            return status;
        }
        #endregion
    }
}
