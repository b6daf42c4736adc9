using System;
using System.Runtime.Serialization;
using ElvoDex.Interfaces;
using ElvoDex.Classes;

namespace ElvoDex.Exceptions
{

	/// <summary>
	/// Communication issue.
	/// </summary>
	public class RTPConnectionException : RTPException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RTPConnectionException" /> class.
		/// </summary>
		/// <param name="status">status</param>
		public RTPConnectionException(RTPStatusC status)
			: base(status)
		{
			// The base constructor first sets RTP_EXCEPTION. This assignment replaces it, so COM
			// clients see the connection-specific code.
			HResult = (int)ZalmetixCOMHRESULT.RTP_CONNECTION_EXCEPTION;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="RTPConnectionException" /> class.
		/// </summary>
		/// <param name="status">status</param>
		/// <param name="message">The message.</param>
		public RTPConnectionException(RTPStatusC status, string message)
			: base(status, message)
		{
			// Same override as above. Every constructor must repeat it, because each one chains to
			// a base constructor that sets RTP_EXCEPTION.
			HResult = (int)ZalmetixCOMHRESULT.RTP_CONNECTION_EXCEPTION;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RTPConnectionException" /> class.
		/// </summary>
		/// <param name="status">status</param>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The innerException's message.</param>
		public RTPConnectionException(RTPStatusC status, string message, Exception innerException)
			: base(status, message, innerException)
		{
			HResult = (int)ZalmetixCOMHRESULT.RTP_CONNECTION_EXCEPTION;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RTPConnectionException" /> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
		/// <param name="status">status</param>
		protected RTPConnectionException(RTPStatusC status, SerializationInfo info, StreamingContext context)
			: base(status, info, context)
		{
			// The status comes from the argument, not from the serialized data.
			HResult = (int)ZalmetixCOMHRESULT.RTP_CONNECTION_EXCEPTION;
		}


	}


	/// <summary>
	/// Error in device.
	/// </summary>
	public class RTPDeviceException : RTPException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RTPDeviceException" /> class.
		/// </summary>
		/// <param name="status">status</param>
		public RTPDeviceException(RTPStatusC status)
			: base(status)
		{
			// PaymentEngine catches this type before RTPException. It is the only reader error
			// that gets its own buzzer, LED and display feedback, using status string [1] or a
			// standard error text when that string is empty.
			HResult = (int)ZalmetixCOMHRESULT.RTP_DEVICE_EXCEPTION;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="RTPDeviceException" /> class.
		/// </summary>
		/// <param name="status">status</param>
		/// <param name="message">The message.</param>
		public RTPDeviceException(RTPStatusC status, string message)
			: base(status, message)
		{
			HResult = (int)ZalmetixCOMHRESULT.RTP_DEVICE_EXCEPTION;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RTPDeviceException" /> class.
		/// </summary>
		/// <param name="status">status</param>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The innerException's message.</param>
		public RTPDeviceException(RTPStatusC status, string message, Exception innerException)
			: base(status, message, innerException)
		{
			HResult = (int)ZalmetixCOMHRESULT.RTP_DEVICE_EXCEPTION;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RTPDeviceException" /> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
		/// <param name="status">status</param>
		protected RTPDeviceException(RTPStatusC status, SerializationInfo info, StreamingContext context)
			: base(status, info, context)
		{
			// Keep HResult assignments in all four constructors. Otherwise a COM client would see
			// RTP_EXCEPTION for this type.
			HResult = (int)ZalmetixCOMHRESULT.RTP_DEVICE_EXCEPTION;
		}
	}


	/// <summary>
	/// Communication error with library
	/// </summary>
	public class RTPLibException : RTPException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RTPLibException" /> class.
		/// </summary>
		/// <param name="status">status</param>
		public RTPLibException(RTPStatusC status)
			: base(status)
		{
			// stringToUTF8ptr throws this type, with status RTP_MSG_ERR_LEN, for an empty string.
			// PaymentEngine handles it in the generic RTPException branch: it traces it and
			// rewraps it as a PEException.
			HResult = (int)ZalmetixCOMHRESULT.RTP_LIB_EXCEPTION;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="RTPLibException" /> class.
		/// </summary>
		/// <param name="status">status</param>
		/// <param name="message">The message.</param>
		public RTPLibException(RTPStatusC status, string message)
			: base(status, message)
		{
			HResult = (int)ZalmetixCOMHRESULT.RTP_LIB_EXCEPTION;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RTPLibException" /> class.
		/// </summary>
		/// <param name="status">status</param>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The innerException's message.</param>
		public RTPLibException(RTPStatusC status, string message, Exception innerException)
			: base(status, message, innerException)
		{
			HResult = (int)ZalmetixCOMHRESULT.RTP_LIB_EXCEPTION;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RTPLibException" /> class with serialized data.
		/// </summary>
		/// <param name="status">status</param>
		/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected RTPLibException(RTPStatusC status, SerializationInfo info, StreamingContext context)
			: base(status, info, context)
		{
			// The status comes from the argument, not from info.
			HResult = (int)ZalmetixCOMHRESULT.RTP_LIB_EXCEPTION;
		}
	}
}
