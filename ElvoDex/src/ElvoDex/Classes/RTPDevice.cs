using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ElvoDex.Exceptions;
using System.Text;
using static ElvoDex.ZalmetixRTPNative;

namespace ElvoDex.Classes
{
	/// <summary>
	/// Object representing a RTP device.
	/// </summary>
	/// <remarks>
	/// You should always use the close() methode to signal the device that the connection can be closed nicely.
	/// This cannot be done in a destructor because the communication could be lost already. If close()
	/// is not called you could end up with a terminal hanging on a connection.
	/// </remarks>
	public class RTPDevice : ZalmetixMarshalHelper, IRTPDevice
	{
		#region Constructors and destructors

		/// <summary>
		/// Don't construct from outside of this class!
		/// </summary>
		private RTPDevice(long handle)
		{
			// Instances come only from openUSB, openTCPIP and openSerial, which reject a zero
			// handle. Zero later marks a closed or restarted device.
			_handle = handle;
		}

		#endregion Constructors and destructors

		#region Enumerations

		/// <summary>
		/// LCD connected to this terminal
		/// </summary>
		public enum Display
		{
			/// <summary>
			/// The LCD on which the customer is looking equals id 0
			/// </summary>
			RTP_LCD_CUSTOMER = 0,

			/// <summary>
			/// The LCD on which the retailer is looking equals id 1
			/// </summary>
			RTP_LCD_RETAILER = 1
		} ;

		/// <summary>
		/// Indication of which antenna to use
		/// </summary>
		public enum Antenna
		{
			/// <summary>
			/// Customer antenna which is the top one
			/// </summary>
			RTP_ANTENNA_CUSTOMER = 1,

			/// <summary>
			/// Retailer antenna which is the bottom one
			/// </summary>
			RTP_ANTENNA_RETAILER = 2
		} ;

		/// <summary>
		/// AID
		/// <remarks>
		///  AID 0x00000001 is the RAW LL command
		/// </remarks> 
		/// </summary>
		public enum AID
		{
			/// <summary>
			/// The aid of the terminal software. Used for touchscreen based terminals.
			/// </summary>
			TERMINAL = 0,

			/// <summary>
			/// Third party application aid
			/// </summary>
			PING_PING = 1537,

			/// <summary>
			/// Third party application aid
			/// </summary>
			MIJN_ID = 1793,

			/// <summary>
			/// Zalmetix swipe terminal with display
			/// </summary>
			ZALMETIX = 2049,

			/// <summary>
			/// Cashless payment aid
			/// </summary>
			CASHLESS_BETALEN = 2305
		} ;

		#endregion Enumerations

		#region Obsolete constants

		/// <summary>
		/// Each obsolete constant equals the int value of the matching enum member, so the old and
		/// new forms can be mixed.
		/// </summary>
		[Obsolete("Use RTPDevice.Display")]
		public const int RTP_LCD_CUSTOMER = (int)Display.RTP_LCD_CUSTOMER;

		[Obsolete("Use RTPDevice.Display")]
		public const int RTP_LCD_RETAILER = (int)Display.RTP_LCD_RETAILER;

		[Obsolete("Use RTPDevice.Antenna")]
		public const int RTP_ANTENNA_CUSTOMER = (int)Antenna.RTP_ANTENNA_CUSTOMER;

		[Obsolete("Use RTPDevice.Antenna")]
		public const int RTP_ANTENNA_RETAILER = (int)Antenna.RTP_ANTENNA_RETAILER;

		[Obsolete("Use RTPDevice.AID")]
		public const int RTP_AID_TERMINAL = (int)AID.TERMINAL;

		[Obsolete("Use RTPDevice.AID")]
		public const int RTP_AID_PING2 = (int)AID.PING_PING;

		[Obsolete("Use RTPDevice.AID")]
		public const int RTP_AID_MTIX = (int)AID.MIJN_ID;

		[Obsolete("Use RTPDevice.AID")]
		public const int RTP_AID_ZALMETIX = (int)AID.ZALMETIX;

		[Obsolete("Use RTPDevice.AID")]
		public const int RTP_AID_CASHLESS = (int)AID.CASHLESS_BETALEN;

		#endregion Obsolete constants

		#region Fields

		/// <summary>
		/// The zalmetix handle
		/// </summary>
		private long _handle;
        
		private stringContent.Language _language = stringContent.Language.DUTCH;

		/// <summary>
		/// Starts at Info; setTracing changes the level and the fast flag.
		/// </summary>
		private readonly ZalmetixTrace _tracer = new ZalmetixTrace("RTPDevice", "RTPDevice tracing",TraceLevel.Info);

		#endregion Fields

		#region Methods

		/// <summary>
		/// list wich USB terminals are plugged in
		/// </summary>
		/// <returns>
		/// RTUsbDesc array with a RTPUsbDesc element for every terminal connected to the USB bus
		/// </returns>
		public static RTPUsbDesc[] listUSB()
		{
			// The native list is a chain of RTPUsbDescNative nodes ending at a zero next pointer.
			// With no terminals the result is an empty array.
			IntPtr         usbList    = ZalmetixRTPNative.RTPlistUSB();
			ArrayList      result     = new ArrayList();
			RTPUsbDescNative devDesc = new RTPUsbDescNative();

			while (usbList.ToInt64() != 0)
			{
				devDesc = (RTPUsbDescNative) Marshal.PtrToStructure(usbList, typeof (RTPUsbDescNative));
				// Each text field is a fixed byte buffer. Only the bytes before the first zero are
				// decoded as UTF-8.
				result.Add(new RTPUsbDesc(UTF8Encoding.UTF8.GetString(devDesc.manufacturer, 0, getNullIndex(devDesc.manufacturer)),
					UTF8Encoding.UTF8.GetString(devDesc.productName, 0, getNullIndex(devDesc.productName)),
					UTF8Encoding.UTF8.GetString(devDesc.serialNumber, 0, getNullIndex(devDesc.serialNumber)),
					UTF8Encoding.UTF8.GetString(devDesc.canonicalId, 0, getNullIndex(devDesc.canonicalId))));
				usbList = devDesc.next;
			}
			RTPUsbDesc[] array = new RTPUsbDesc[result.Count];
			result.CopyTo(array);
			return array;
		}

		/// <summary>
		/// opens an USB connection to a RTP device
		/// </summary>
		/// <param name="canonical">canonical name retrieved with listUSB()</param>
		/// <returns>RTPDevice object when the connection is open</returns>
		/// <exception cref="RTPConnectionException">Connection error</exception>
		public static RTPDevice openUSB(string canonical)
		{
			// Zero is the native failure value. No status comes with it, so a generic RTP_ERROR is
			// reported.
			long deviceHandle = ZalmetixRTPNative.RTPopenUSB(canonical).ToInt64();

			if (deviceHandle == 0)
			{
				throw new RTPConnectionException(RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_ERROR), "Failed to open connection to terminal via USB");
			}
			return new RTPDevice(deviceHandle);
		}

		/// <summary>
		/// Opens the TCP/IP device.
		/// </summary>
		/// <param name="hostname">The hostname.</param>
		/// <param name="port">The port.</param>
		/// <returns>RTPDevice object when the connection is open</returns>
		/// <exception cref="RTPConnectionException">
		/// Connection error
		/// </exception>
		public static RTPDevice openTCPIP(string hostname, int port)
		{
			// The port is narrowed to ushort, so values outside 0..65535 wrap; 65536 becomes 0.
			long deviceHandle = ZalmetixRTPNative.RTPopenTCPIP(hostname, (ushort) port).ToInt64();

			if (deviceHandle == 0)
			{
				throw new RTPConnectionException(RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_ERROR), "Failed to open connection to terminal via TCP/IP");
			}

			return new RTPDevice(deviceHandle);
		}


		/// <summary>
		/// Opens the serial device.
		/// </summary>
		/// <param name="portName">Name of the port.</param>
		/// <param name="baudRate">The baud rate.</param>
		/// <returns>RTPDevice object when the connection is open</returns>
		/// <exception cref="RTPConnectionException">
		/// Connection error
		/// </exception>
		public static RTPDevice openSerial(string portName, int baudRate)
		{
			long deviceHandle = ZalmetixRTPNative.RTPopenSerial(portName, baudRate).ToInt64();

			if (deviceHandle == 0)
			{
				throw new RTPConnectionException(RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_ERROR), "Failed to open connection to terminal via Serial Port");
			}

			return new RTPDevice(deviceHandle);
		}


		/// <summary>
		/// Closes the connection.
		/// </summary>
		/// <seealso cref="Classes.IRTPDevice.close"/>
		public void close()
		{
			_tracer.TraceVerbose("Close device");
			// Closing an already closed device throws here.
			checkAndThrowValidDevice();
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPclose(new IntPtr(_handle));
			// Cleared before the status check, so even a failed close leaves the device unusable
			// and a second close throws.
			_handle = 0;
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}


		/// <summary>
		/// Check the response from the terminal and throws an exception when an error has occured.
		/// </summary>
		/// <param name="status">stauts to be checked</param>
		/// <exception cref="RTPException">Conection error</exception>
		private void checkAndThrowRtpStatus(RTPStatusC status)
		{
			if (status.getStatus() == RTPStatusC.RTPStatus.RTP_SUCCESS)
			{
				return;
			}

			if (status.isConnectionError())
			{
				throw new RTPConnectionException(status, status.getStatusString()[0]);
			}
			if (status.isLibError())
			{
				throw new RTPLibException(status, status.getStatusString()[0]);
			}
			if (status.isTimeoutError())
			{
				throw new RTPTimeoutException(status, status.getStatusString()[0]);
			}
			if (status.isDeviceError())
			{
				throw new RTPDeviceException(status, status.getStatusString()[0]);
			}
			if (status.isCancelledError())
			{
				throw new PECanceledException();
			}
			throw new RTPException(status, "Unknown Error. (" + status.getStatus() + ")");

		}


		/// <summary>
		/// Checks the and throw valid device.
		/// </summary>
		private void checkAndThrowValidDevice()
		{
			// Zero means the device was closed or restarted.
			if (_handle == 0)
			{
				throw new RTPConnectionException(RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_ERROR), "Connection not open!");
			}
		}

		#region base API function calls

		/// <summary>
		/// Echo a string
		/// </summary>
		/// <param name="input">String to be echo'ed</param>
		/// <param name="output">echo'ed string</param>
		/// <returns>Lenth of output string</returns>
		/// <exception cref="RTPException">Connection error</exception>
		public int echo(string input, out string output)
		{
			_tracer.TraceVerbose("echo " + input);
			// Over-long input is rejected with RTP_MSG_ERR_LEN before the handle check and before
			// any native call. So on a closed device it reports the length error.
			if (input.Length > maxLen)
			{
				_tracer.TraceWarning("string is too long!");
				throw new RTPException(RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_MSG_ERR_LEN), "input string too long");
			}

			checkAndThrowValidDevice();
			int inputLen;
			IntPtr outputptr = allocUTF8ptr();
			IntPtr inputptr = stringToUTF8ptr(input, out inputLen);
			int outputLen = 0;

			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPecho(new IntPtr(_handle), inputptr, inputLen, outputptr, ref outputLen);
			// Freed before the status check, so a failing status still releases the input buffer.
			freeUTF8ptr(inputptr);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
            
			// outputLen is the byte count set by the native call. The return value is this byte
			// count, which can differ from output.Length for non-ASCII text.
			output = utf8_ptrToString(outputptr, outputLen);
			return outputLen;
		}

		#region RTP interface

		/// <summary>
		/// Scan for a card.
		/// </summary>
		/// <param name="cardType">Type of the card.</param>
		/// <param name="antenna">The antenna.</param>
		public void scanCard(ZalmetixRTPNative.RTPCardType cardType, Antenna antenna, int timeout)
		{
			_tracer.TraceVerbose("Scan for card type " + cardType + " on antenna " + antenna + " timeout = " + timeout);
			checkAndThrowValidDevice();
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPscanCard(new IntPtr(_handle), cardType, (byte) antenna, timeout);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}


		/// <summary>
		/// Waits for card response.
		/// </summary>
		/// <param name="ucType">Type of the ucc.</param>
		public void waitForCardResponse(int timeout, out byte ucType)
		{
			ucType = 0;
			_tracer.TraceVerbose("wait for card Response");
			checkAndThrowValidDevice();
			// Failures are traced as warnings, including the inner exception message, then
			// rethrown unchanged.
			try
			{
				int detected = 0;

				RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPwaitForCardResponse(new IntPtr(_handle), ref detected, timeout);
				checkAndThrowRtpStatus(RTPStatusC.Instance(status));
				// Only the low byte of detected is kept; 0x102 becomes 0x02.
				ucType = (byte) detected;
			}
			catch (Exception e)
			{
				_tracer.TraceWarning(e.Message);
				if (e.InnerException != null)
				{
					_tracer.TraceWarning(e.InnerException.Message);
				}
				throw;
			}
		}


		/// <summary>
		/// Cancel a scan card
		/// </summary>
		/// <remarks>This command will not be send</remarks>
		public void cancelCardScan()
		{
			_tracer.TraceVerbose("Cancel card scan");
			checkAndThrowValidDevice();
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPcancelCardScan(new IntPtr(_handle));
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}

		/// <summary>
		/// Allows for direct exchange of APDU messages with the card.
		/// </summary>
		/// <param name="sendBuffer">The APDU messages to send.</param>
		/// <param name="recvBuffer">The respons APDU messages.</param>
		public void exchangePICCAPDU(byte[] sendBuffer, out byte[] recvBuffer)
		{
			_tracer.TraceVerbose("Exchange APDU");
			checkAndThrowValidDevice();

			// The reply buffer is fixed at 500 bytes. The native call replaces this value with the
			// actual reply length.
			int recvBufferLength = 500;

			IntPtr recvBufferBytes = Marshal.AllocHGlobal(recvBufferLength);
			IntPtr sendBufferBytes = Marshal.AllocHGlobal(sendBuffer.Length);
			try
			{
				Marshal.Copy(sendBuffer, 0, sendBufferBytes, sendBuffer.Length);

				RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPexchangePICCAPDU(new IntPtr(_handle), sendBufferBytes, sendBuffer.Length, recvBufferBytes,
					ref recvBufferLength);
				recvBuffer = new byte[recvBufferLength];
				Marshal.Copy(recvBufferBytes, recvBuffer, 0, recvBufferLength);
				checkAndThrowRtpStatus(RTPStatusC.Instance(status));
			}
			catch (Exception e)
			{
				_tracer.TraceWarning(e.Message);
				if (e.InnerException != null)
				{
					_tracer.TraceWarning(e.InnerException.Message);
				}
				throw;
			}
			finally
			{
				// Both unmanaged buffers are freed on every path, including exceptions.
				Marshal.FreeHGlobal(recvBufferBytes);
				Marshal.FreeHGlobal(sendBufferBytes);
			}
		}

		/// <summary>
		/// Exchanges APDU messages with the SAM.
		/// </summary>
		/// <param name="sendBuffer">The send buffer.</param>
		/// <param name="recvBuffer">The recv buffer.</param>
		public void exchangeSAMAPDU(int samSlotID, byte[] sendBuffer, out byte[] recvBuffer)
		{
			_tracer.TraceVerbose("Exchange with SAM");
			checkAndThrowValidDevice();

			// The SAM reply buffer holds maxLen bytes, unlike the 500 bytes used for the card
			// exchange.
			IntPtr recvBufferBytes = Marshal.AllocHGlobal(maxLen);
			IntPtr sendBufferBytes = Marshal.AllocHGlobal(sendBuffer.Length);

			// Passed in as buffer capacity and replaced by the native call with the reply length.
			int recvBufferLength = maxLen;
			try
			{
				Marshal.Copy(sendBuffer, 0, sendBufferBytes, sendBuffer.Length);
				RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPexchangeSAMAPDU(new IntPtr(_handle), samSlotID, sendBufferBytes, sendBuffer.Length,
					recvBufferBytes, ref recvBufferLength);
				checkAndThrowRtpStatus(RTPStatusC.Instance(status));
				recvBuffer = new byte[recvBufferLength];
				Marshal.Copy(recvBufferBytes, recvBuffer, 0, recvBufferLength);
			}
			catch (Exception e)
			{
				_tracer.TraceWarning(e.Message);
				if (e.InnerException != null)
				{
					_tracer.TraceWarning(e.InnerException.Message);
				}
				throw;
			}
			finally
			{
				Marshal.FreeHGlobal(recvBufferBytes);
				Marshal.FreeHGlobal(sendBufferBytes);
			}
		}

		/// <summary>
		/// Get a token from an application AID
		/// </summary>
		/// <param name="aid">AID to use</param>
		/// <remarks>This is an asynchrone command. You should also use waitForTokenResponse() to wait for the result</remarks>
		public void getToken(int aid, int timeout)
		{
			_tracer.TraceVerbose("Get token from app " + aid + " timeout = " + timeout);
			checkAndThrowValidDevice();
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPgetToken(new IntPtr(_handle), aid, timeout);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}

		/// <summary>
		/// Wait for the token response from the terminal.
		/// </summary>
		///<remarks>Use this command after a succesfull getToken() call</remarks>
		public TokenInfo waitForTokenResponse(int timeout)
		{
			_tracer.TraceVerbose("wait for token response timeout = " + timeout);
			checkAndThrowValidDevice();
			// Filled by the native call through ref. It is converted to TokenInfo only after the
			// status check passes.
			RTPTokenInfo tokeninfo = new RTPTokenInfo();

			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPwaitForTokenResponse(new IntPtr(_handle), ref tokeninfo, timeout);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
			return new TokenInfo(tokeninfo);
		}

		/// <summary>
		/// Do a standalone payment using the API
		/// </summary>
		/// <param name="aid">AID</param>
		/// <param name="userRef">User reference to be logged</param>
		/// <param name="cents">Total amaount in cents</param>
		/// <remarks>This is an asynchrone command. You should also use waitForPaymentResponse() to wait for the result</remarks>
		/// <exception cref="RTPConnectionException">Connection error</exception>
		public void doPayment(int aid, string userRef, uint cents, int timeout)
		{
			_tracer.TraceVerbose("Do standalone payment aid = " + aid + " user ref = " + userRef + " cents = " + cents + " timeout = " + timeout);
			checkAndThrowValidDevice();
			int len;
			IntPtr userRefptr = stringToUTF8ptr(userRef, out len);

			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPdoPayment(new IntPtr(_handle), aid, userRefptr, cents, timeout);
			// Freed before the status check, so the UTF-8 copy is released on failure too.
			freeUTF8ptr(userRefptr);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}


		/// <summary>
		/// Wait for the result of a standalone payment (cashless payments)
		/// </summary>
		public void waitForPaymentResponse(int timeout)
		{
			_tracer.TraceVerbose("Wait for payment response. Timeout = " + timeout);
			checkAndThrowValidDevice();

			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPwaitForPaymentResponse(new IntPtr(_handle), timeout);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}


		/// <summary>
		/// Abort a payment.
		/// </summary>
		/// <param name="aid">AID for which the transaction is aborted</param>
		/// <exception cref="RTPConnectionException">Connection error</exception>
		public void resetPayment(int aid)
		{
			_tracer.TraceVerbose("Reset payment. AID = " + aid);
			checkAndThrowValidDevice();
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPresetPayment(new IntPtr(_handle), aid);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}


		/// <summary>
		/// Set a string on 1 of the connected LCDs.
		/// </summary>
		/// <param name="lcd">Id of LCD to set. @see Display</param>
		/// <param name="message">Message to set</param>
		/// <exception cref="RTPConnectionException">Connection error</exception>
		public void setMessage(Display lcd, string message)
		{
			_tracer.TraceVerbose("Set message " + message + " on LCD " + lcd);
			checkAndThrowValidDevice();
			int len;
			IntPtr messageptr = stringToUTF8ptr(message, out len);
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPsetMessage(new IntPtr(_handle), (int) lcd, messageptr);
			freeUTF8ptr(messageptr);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}


		/// <summary>
		/// Clear a LCD
		/// </summary>
		/// <param name="lcd">Id of LCD to set. @see Display</param>
		/// <exception cref="RTPConnectionException">Connection error</exception>
		public void clrDisplay(Display lcd)
		{
			_tracer.TraceVerbose("Clear LCD " + lcd);
			checkAndThrowValidDevice();
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPclrDisplay(new IntPtr(_handle), (int) lcd);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}

		/// <summary>
		/// Generate a pattern of sounds
		/// </summary>
		/// <param name="pattern">pattern description. see header file</param>
		/// <example>
		/// RTPBuzzerPattern bpattern[1];
		/// bpattern[0].duration = 100;
		/// bpattern[0].repeats = 1;
		/// echoCode = setBuzzer( bpattern ); API_RTPsetBuzzer
		/// </example>
		/// <exception cref="RTPConnectionException">Connection error</exception>
		public void setBuzzer(ZalmetixRTPNative.RTPBuzzerPattern[] pattern)
		{
			_tracer.TraceVerbose("set buzzer");
			checkAndThrowValidDevice();
			// The count is taken from the array length. A null pattern throws
			// NullReferenceException before any native call.
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPsetBuzzer(new IntPtr(_handle), pattern, pattern.Length);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}

		/// <summary>
		/// Generate a pattern of led
		/// </summary>
		/// <param name="pattern">pattern description. see header file</param>
		/// <example>
		/// RTPLedPattern lpattern[1];
		/// lpattern[0].duration = 100;
		/// lpattern[0].repeats = 1;
		/// lpattern[0].red = 1;
		/// echoCode = setLed( lpattern ); API_RTPsetLed
		/// </example>
		/// <exception cref="RTPConnectionException">Connection error</exception>
		public void setLed(ZalmetixRTPNative.RTPLedPattern[] pattern)
		{
			_tracer.TraceVerbose("set led");
			checkAndThrowValidDevice();
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPsetLed(new IntPtr(_handle), pattern, pattern.Length);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}

		/// <summary>
		/// Get the settings of the specified AID
		/// </summary>
		/// <param name="aid">The aid.</param>
		/// <returns>The settings string</returns>
		public string getSettings(int aid)
		{
			_tracer.TraceVerbose("Get settings from AID " + aid);
			checkAndThrowValidDevice();
			IntPtr settings = allocUTF8ptr();
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPgetSettings(new IntPtr(_handle), aid, settings, maxLen);
			// The text ends at the first zero byte in the maxLen-byte buffer.
			int nullIndex = getNullIndex(settings);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
			return utf8_ptrToString(settings, nullIndex);

		}

		/// <summary>
		/// Sets the settings xml.
		/// </summary>
		/// <param name="settingsXml">The settings string, should be a valid xml.</param>
		public void setSettings(string settingsXml)
		{
			_tracer.TraceVerbose("Set settings");
			checkAndThrowValidDevice();
			int len;
			IntPtr ptr = stringToUTF8ptr(settingsXml, out len);
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPsetSettings(new IntPtr(_handle), ptr);
			freeUTF8ptr(ptr);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}

		/// <summary>
		/// Get the terminal software version
		/// </summary>
		/// <returns>Terminal versions</returns>
		public string RTPgetVersion()
		{
			_tracer.TraceVerbose("Get version");
			checkAndThrowValidDevice();
			IntPtr version = allocUTF8ptr();
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPgetVersion(new IntPtr(_handle), version, maxLen);
			int nullIndex = getNullIndex(version);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
			return utf8_ptrToString(version, nullIndex);
		}

		/// <summary>
		/// Gets the type A card information.
		/// </summary>
		/// <returns>Typa A card detail structure</returns>
		public InfoTypeA RTPgetCardInfoTypeA()
		{
			_tracer.TraceVerbose("get card type A");
			checkAndThrowValidDevice();
			IntPtr infoTypeA = allocUTF8ptr();
			try
			{
				RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPgetCardInfoTypeA(new IntPtr(_handle), infoTypeA, maxLen);
				// Checks the status directly, so every non-success status becomes RTPLibException
				// whatever its category, unlike checkAndThrowRtpStatus.
				if (status == RTPStatusC.RTPStatus.RTP_SUCCESS)
				{
					// The buffer is read as RTPInfoTypeA, so that layout must fit within maxLen
					// bytes.
					RTPInfoTypeA rtpinfoA = (RTPInfoTypeA) Marshal.PtrToStructure(infoTypeA, typeof (RTPInfoTypeA));
					return new InfoTypeA(rtpinfoA);
				}
				throw new RTPLibException(RTPStatusC.Instance(status), "RTPgetCardInfoTypeA could not execute successfully");
			}
			finally
			{
				// Freed on every path, including the throw above.
				freeUTF8ptr(infoTypeA);
			}
		}


		/// <summary>
		/// Gets the type B card information.
		/// </summary>
		/// <returns>Typa B card detail structure</returns>
		public InfoTypeB RTPgetCardInfoTypeB()
		{
			_tracer.TraceVerbose("Get card type B");
			checkAndThrowValidDevice();
			IntPtr infoTypeB = allocUTF8ptr();
			try
			{
				RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPgetCardInfoTypeB(new IntPtr(_handle), infoTypeB, maxLen);
				if (status == RTPStatusC.RTPStatus.RTP_SUCCESS)
				{
					RTPInfoTypeB rtpinfoB = (RTPInfoTypeB) Marshal.PtrToStructure(infoTypeB, typeof (RTPInfoTypeB));
					return new InfoTypeB(rtpinfoB);
				}
				throw new RTPLibException(RTPStatusC.Instance(status), "RTPgetCardInfoTypeB could not execute successfully");
			}
			finally
			{
				freeUTF8ptr(infoTypeB);
			}
		}

		/// <summary>
		/// Resets and powers up the SAM card in the terminal and retrieves the ATR from the card.
		/// </summary>
		/// <param name="samSlotID">See ZalmetixRTPNative header file</param>
		/// <param name="samVoltage">See ZalmetixRTPNative header file</param>
		/// <param name="historicalChars">The card ATR.</param>
		public void RTPPowerOnSAM(int samSlotID, int samVoltage, out byte[] historicalChars)
		{
			_tracer.TraceVerbose("Power on SAM");
			checkAndThrowValidDevice();
			IntPtr historicalCharsPointer = allocUTF8ptr();
			try
			{
				// Passed in as buffer capacity and replaced by the native call with the ATR
				// length.
				int histLength = maxLen;
				RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPpowerOnSAM(new IntPtr(_handle), samSlotID, samVoltage, historicalCharsPointer, ref histLength);
				if (status == RTPStatusC.RTPStatus.RTP_SUCCESS)
				{
					historicalChars = new byte[histLength];
					Marshal.Copy(historicalCharsPointer, historicalChars, 0, histLength);
				}
				else
				{
					throw new RTPLibException(RTPStatusC.Instance(status), "Could not power up SAM on slot " + samSlotID);
				}
			}
			finally
			{
				freeUTF8ptr(historicalCharsPointer);
			}
		}

		/// <summary>
		/// Power off the SAM card in the terminal
		/// </summary>
		/// <param name="samSlotID">See ZalmetixRTPNative header file</param>
		public void RTPPowerOffSAM(int samSlotID)
		{
			_tracer.TraceVerbose("Power off SAM");
			checkAndThrowValidDevice();
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPpowerOffSAM(new IntPtr(_handle), samSlotID);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
		}

		
		/// <summary>
		/// Sets the tracing level.
		/// </summary>
		/// <param name="traceLevel">The trace level.</param>
		/// <param name="fast">Fast mode could cause some entries in log missing!!!</param>
		public void setTracing(TraceLevel traceLevel , bool fast = false)
		{
			// The local tracer and the helper are updated before the switch. An unknown level
			// therefore throws only after they have already changed.
			_tracer.setTraceLevel(traceLevel);
			_tracer.traceFast = fast;
			setTracingMH(traceLevel, fast);
			// Maps TraceLevel to native debug levels 0 (Off) through 4 (Verbose).
			switch (traceLevel)
			{
				case TraceLevel.Off:
					ZalmetixRTPNative.RTPsetDebugLevel(0);
					break;
				case TraceLevel.Error:
					ZalmetixRTPNative.RTPsetDebugLevel(1);
					break;
				case TraceLevel.Warning:
					ZalmetixRTPNative.RTPsetDebugLevel(2);
					break;
				case TraceLevel.Info:
					ZalmetixRTPNative.RTPsetDebugLevel(3);
					break;
				case TraceLevel.Verbose:
					ZalmetixRTPNative.RTPsetDebugLevel(4);
					break;
				default:
					throw new Exception("Unknown trace level");
			}
		}


		/// <summary>
		/// Restarts the terminal; the connection handle is no longer valid afterwards
		/// </summary>
		/// <param name="noConfirm">Wait for confirmation</param>
		/// <param name="tmsAfterRestart">Do TMS after restart</param>
		public void restart(bool noConfirm, bool tmsAfterRestart)
		{
			RTPStatusC.RTPStatus status = ZalmetixRTPNative.RTPrestart(new IntPtr(_handle), noConfirm, tmsAfterRestart);
			checkAndThrowRtpStatus(RTPStatusC.Instance(status));
			// Reached only on success. On failure the exception skips this line and the handle
			// stays set.
			_handle = 0;
		}

		/// <summary>
		/// Sets the language for error messages and parameter returns
		/// </summary>
		public void setLanguage(stringContent.Language language)
		{
			this._language = language;
			// Changes the language on RTPStatusC.Instance(), which produces the status texts used
			// in this class's exceptions.
			RTPStatusC.Instance().ChangeLanguage(_language);
		}


		#endregion RTP interface

		#endregion base API function calls

		#endregion Methods
	}
}
