using System;
using System.Runtime.Serialization;
using ElvoDex.Interfaces;

namespace ElvoDex.Exceptions
{
    /// <summary>
    /// Error from a host transaction. It carries the host stack's error code and an optional
    /// end-user text. Every constructor sets HResult to HOST_TXN_EXCEPTION, so COM clients can tell
    /// it apart.
    /// </summary>
    public class HostTxnException : Exception
    {
        // easy constructor: no inner exception
        public HostTxnException() : base()
        {
            // ErrCode stays 0 and DisplayMessage stays "" with this constructor.
            HResult = (int)ZalmetixCOMHRESULT.HOST_TXN_EXCEPTION;
        }

        /// <summary>
        /// Standard HostTxnException constructor, no inner exception
        /// </summary>
        /// <param name="message">Exception Message</param>
        /// <param name="displayMessage">Message that needs to be shown to end users (may be blank)</param>
        /// <param name="errorCode">errorCode from ZalmetixBase-stack</param>
        public HostTxnException(string message, string displayMessage, int errorCode)
            : base(message)
        {
            ErrCode = errorCode;
            DisplayMessage = displayMessage;
            HResult = (int)ZalmetixCOMHRESULT.HOST_TXN_EXCEPTION;
        }

        /// <summary>
        /// Standard HostTxnException constructor, has inner exception
        /// </summary>
        /// <param name="message">Exception Message</param>
        /// <param name="displayMessage">Message that needs to be shown to end users (may be blank)</param>
        /// <param name="errorCode">errorCode from ZalmetixBase-stack</param>
        /// <param name="innerException">Inner Exception (may be null?)</param>
        public HostTxnException(string message, string displayMessage, int errorCode, Exception innerException)
            : base(message, innerException)
        {
            ErrCode = errorCode;
            DisplayMessage = displayMessage;
            HResult = (int)ZalmetixCOMHRESULT.HOST_TXN_EXCEPTION;
        }

        // inherited from Exception
        public HostTxnException(int errorCode, string displayMessage, SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // errorCode and displayMessage come from the arguments, not from info.
            ErrCode = errorCode;
            DisplayMessage = displayMessage;
            HResult = (int)ZalmetixCOMHRESULT.HOST_TXN_EXCEPTION;
        }

        #region Custom Members
        public int ErrCode = 0;
        /// <summary>
        /// PaymentEngine treats "" as "no display text" and shows its standard error message
        /// instead.
        /// </summary>
        public string DisplayMessage = "";
        #endregion
    }
}
