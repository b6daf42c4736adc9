/*
 * Runs card payments, balance queries and balance top-ups on an RTP reader that has a retailer
 * display, a customer display, LEDs and a buzzer, and reports each step to the Progress object.
 * Every task follows the same order: a brief wait whose outcome is ignored, a prompt on both
 * displays, a token scan started with getToken, a wait for the token, the host transaction, and
 * then success or error feedback. Payments go through the TransactionEngine, using retry limits
 * and a network timeout read from ElvoDex.dll.config, and may be buffered when the host does not
 * answer in time. Balance queries and top-ups call the host provider directly. Device and host
 * errors reach the caller as PEException or PECanceledException, raised after the displays, buzzer
 * and LEDs have been set.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;

using Zalmetix.Payment.Classes;
using ElvoDex.Interfaces;
using ElvoDex.Classes;
using ElvoDex.Exceptions;
using static ElvoDex.ZalmetixRTPNative;
using System.Runtime.InteropServices;

namespace ElvoDex
{
    /// <summary>
    /// This is the interface with which you interact with the ElvoDex
    /// </summary>
    /// <remarks>You have access to all public members of the PaymentEngine class.</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("3FAA1604-A643-3486-922A-079ACA21414C")]
    [ComVisible(true)]
    public class PaymentEngine : IPaymentEngine
    {
        /// <summary>
        /// This is the default time that a smart card may remain in the antennas zone and the system will still be able to accept the card as payment instrument.
        /// </summary>
        private const int DefaultScanTimeout = 30000;

        /// <summary>
        /// This is the default time Payment Engine waits until an event is expected to happen (e.g. The user held a smart card on the top of the device).
        /// </summary>
        private const int DefaultEventTimeout = 60000;

        /// <summary>
        /// This is an instance of the Host Provider, an interface to the host network.
        /// </summary>
        private readonly IHostProvider _hostProvider;
        /// <summary>
        /// This is an instance of a TVM reader. In our application we use the RTP reader and mifare token infrastructure.
        /// </summary>
        private readonly IRTPDevice _device;
        /// <summary>
        /// The application ID used for all transactions. (This is one part of the identification of the payment terminal instance)
        /// </summary>
        private readonly int _aid;
        /// <summary>
        /// Holds the language last chosen by either setLanguage overload. The dictionary overload
        /// sets it to CUSTOM.
        /// </summary>
        private stringContent.Language _language;
        /// <summary>
        /// Set once in the constructor from TransactionEngine.Instance. It is used only by
        /// doPayment, which reads and changes its buffering state.
        /// </summary>
        private readonly TransactionEngine _transactionEngine;
        /// <summary>
        /// Passed to getToken when each scan starts, in milliseconds. It can be changed between
        /// tasks with setScanTimeout.
        /// </summary>
        private int _scanTimeout = DefaultScanTimeout;
        /// <summary>
        /// Passed to waitForTokenResponse after getToken, in milliseconds. It limits how long each
        /// task waits for a token.
        /// </summary>
        private int _eventTimeout = DefaultEventTimeout;
        /// <summary>
        /// Starts at Info level. setTracing changes this level and also forwards the level to the
        /// device.
        /// </summary>
        private readonly ZalmetixTrace _tracer = new ZalmetixTrace("PaymentEngine", "Payment Engine tracing", TraceLevel.Info);
        /// <summary>
        /// The config file is opened once, when the object is built. doPayment reads
        /// MaxTxnAttemptsHostEx, MaxTxnAttemptsNetworkEx and NoBufferingTimeout from it on each
        /// call, so a missing key or a value that is not an integer falls back to the default.
        /// </summary>
        private readonly Configuration _settingsConfiguration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = "ElvoDex.dll.config" }, ConfigurationUserLevel.None);

        /// <summary>
        /// Is an instance of the Progress class. It's actually a callback function that can be overwritten by you. You can then use this to provide user dialog to the terminal.
        /// </summary>
        public PaymentProgress Progress = new PaymentProgress();
        /// <summary>
        /// This variable shows the leds that light indicating that a payment process has just been started.
        /// </summary>
        public RTPLedPattern[] oneLed = new RTPLedPattern[] { new RTPLedPattern(0x01, 0) };
        /// <summary>
        /// This variable shows the leds that light indicating that a card has been found on the antenna.
        /// </summary>
        public RTPLedPattern[] twoLeds = new RTPLedPattern[] { new RTPLedPattern(0x03, 0) };
        /// <summary>
        /// This variable shows the leds that light indicating that the network transaction process have just been started.
        /// </summary>
        public RTPLedPattern[] threeLeds = new RTPLedPattern[] { new RTPLedPattern(0x07, 0) };
        /// <summary>
        /// This variable shows the leds that light to indicate that the payment is successful.
        /// </summary>
        public RTPLedPattern[] fourLeds = new RTPLedPattern[] { new RTPLedPattern(0x0F, 0) };
        /// <summary>
        /// This variable shows the leds that light in with a certain blink frequency and duty cycle to indicate that the payment was unsuccessful.
        /// </summary>
        public RTPLedPattern[] blinkingLeds = new RTPLedPattern[] { new RTPLedPattern(0x0F, 333), new RTPLedPattern(0, 333) };
        /// <summary>
        /// This variable defines how the buzzer sounds when the payment is successful.
        /// </summary>
        public RTPBuzzerPattern[] successBeeps = new RTPBuzzerPattern[] { new RTPBuzzerPattern(1500, 50), new RTPBuzzerPattern(0, 50), new RTPBuzzerPattern(1500, 50), new RTPBuzzerPattern(0, 50), new RTPBuzzerPattern(1500, 50) };
        /// <summary>
        /// This variable defines how the buzzer sounds when the payment is unsuccessful.
        /// </summary>
        public RTPBuzzerPattern[] errorBeep = new RTPBuzzerPattern[] { new RTPBuzzerPattern(1000, 500) };
        /// <summary>
        /// This variable defines how the buzzer should sound with other events that occur.
        /// </summary>
        public RTPBuzzerPattern[] shortBeep = new RTPBuzzerPattern[] { new RTPBuzzerPattern(1500, 100) };

        /// <summary>
        /// getString returns a string array. Index 0 is used for trace and exception text, and
        /// index 1 is the text shown on the device displays. setLanguage replaces this object, and
        /// the three tasks read it each time they build a message.
        /// </summary>
        public stringContent messages = new stringContent();
        /// <summary>
        /// Creates an instance of the PaymentEngine
        /// </summary>
        /// <param name="aid">An 8 digit (!) application ID used to identify this terminal.</param>
        /// <param name="device">An instance of an IRTPDevice class.</param>
        /// <param name="hostProvider">An instance of a class that implements the IHostProvider interface. This class lets the PaymentEngine talk to the host network.</param>
        public PaymentEngine(int aid, IRTPDevice device, IHostProvider hostProvider)
        {
            // Both dependencies are checked before any field is assigned. This way a null argument
            // fails before the reset call below touches the device.
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            if (hostProvider == null)
            {
                throw new ArgumentNullException("hostProvider");
            }

            // The application ID is stored unchanged. It is passed to getToken, resetPayment and
            // each PaymentEntry, so every task on this instance uses the same ID.
            _aid = aid;
            _device = device;
            _hostProvider = hostProvider;
            // The engine is built from the same host provider that balance and top-up use
            // directly. This keeps buffered payments and direct calls on one provider.
            _transactionEngine = TransactionEngine.Instance(hostProvider);

            // Puts the device into its starting state: one LED lit, both displays cleared, and the
            // payment reset for this ID. If the reader fails here, the constructor throws
            // PEException.
            reset();
        }
        /// <summary>
        /// This sets the language of display and sound feedback.
        /// </summary>
        /// <param name="language">The language currently in
        /// <list type="">
        /// <item>DE</item>
        /// <item>EN</item>
        /// <item>ES</item>
        /// <item>FR</item>
        /// <item>IT</item>
        /// <item>NL</item>
        /// <item>IS</item>
        /// <item>CUSTOM (use the override)</item>
        /// </list>
        /// </param>
        public void setLanguage(stringContent.Language language)
        {
            // The language is recorded and traced first. The message table is then rebuilt for it,
            // and the same language is forwarded to the device.
            _language = language;
            _tracer.TraceVerbose("set Language = " + _language);
            // Replacing the message table means any later prompt or error text comes from the new
            // language.
            messages = new stringContent(_language);
            // Only this overload forwards the language to the device. The dictionary overload
            // below leaves the device's language as it was.
            _device.setLanguage(_language);
        }
        public void setLanguage(Dictionary<stringContent.msg, string[]> dictionary)
        {
            // A caller-supplied dictionary is marked as CUSTOM. Each entry must provide index 0
            // and index 1 for every msg key the tasks read, because the code indexes both
            // positions.
            _language = stringContent.Language.CUSTOM;
            _tracer.TraceVerbose("set Language");
            // The device is not informed of this change, so only the texts built by this class
            // switch to the dictionary.
            messages = new stringContent(dictionary);
        }
        /// <summary>
        /// Sets the automatic time out (in milliseconds) to search for a card.
        /// </summary>
        /// <param name="timeout">The timeout in milliseconds.</param>
        public void setScanTimeout(int timeout)
        {
            // The value is not validated. It takes effect on the next getToken call of any task.
            _tracer.TraceVerbose("set Scan Timeout = " + timeout);
            // A task already waiting is not affected. The field is read only when the next scan
            // starts.
            _scanTimeout = timeout;
        }
        /// <summary>
        /// Sets the time out (in milliseconds) after which an event (e.g. holding the token) is expected to happen.
        /// </summary>
        /// <param name="timeout">The timeout in milliseconds.</param>
        public void setEventTimeout(int timeout)
        {
            // The value is not validated. It is used as the wait limit on the next
            // waitForTokenResponse after a scan starts.
            _tracer.TraceVerbose("set Event Timeout = " + timeout);
            _eventTimeout = timeout;
        }
        /// <summary>
        /// Starts the payment process
        /// Scanns for a smart card on the RTP antenna for a predefined time (ScanTimout) and than either time out ot reads the information on the card.
        /// Checks if there is enough balance on the card for the payment and then tries to deducts the sale amount from the balance of token.
        /// </summary>
        /// <param name="cents">An integer that represents the total payment amount in cents.</param>
        /// <param name="userRef">A string that identifies the payment process on the host network. This string is passed in the userReference variable of the TransactionAbstract class.</param>
        /// <returns>The TransactionDetails object that was received from the host network.</returns>
        public TransactionDetails doPayment(int cents, String userRef)
        {
            // The user reference is logged at verbose level together with the amount before any
            // device call.
            _tracer.TraceVerbose("Pay " + cents + " cents. User Ref = " + userRef);
            //Start Payment
            try
            {
                // Task and Amount are set before the first Update. Progress handlers can then read
                // them together with the Init status.
                Progress.Task = PaymentProgress.PaymentTask.Payment;
                Progress.Amount = cents;
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Init));
                try
                {
                    // A short call with a timeout of 100 is made before the new prompt. Any
                    // exception it throws, including a cancellation or a timeout, is discarded, so
                    // its outcome never aborts or affects this payment.
                    _device.waitForTokenResponse(100);
                }
                catch
                {
                }
                // Cents are converted to currency units in decimal, so no rounding occurs. For
                // example, 1250 becomes 12.50, and the C format then adds the current culture's
                // currency symbol, followed by a newline.
                decimal amount = (decimal)cents / 100;
                string valString = String.Format("{0:C}\n", amount);
                // The customer sees the payment prompt, then the amount, then the tap instruction.
                // The retailer text below omits the prompt and starts with the amount.
                String msgCardSearchCust = messages.getString(stringContent.msg.doPaymentCust)[1] + valString + messages.getString(stringContent.msg.tagCust)[1];
                String msgCardSearchRtlr = valString + messages.getString(stringContent.msg.tagRtlr)[1];
                _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, msgCardSearchRtlr);
                _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msgCardSearchCust);

                // Starts the card scan for this application ID. It must come before
                // waitForTokenResponse, which collects the token found by this scan.
                _device.getToken(_aid, _scanTimeout);

                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.CardScanning));

                // Blocks until a token arrives or the event timeout passes. Device errors and
                // cancellation from here are handled by the outer catch blocks.
                TokenInfo tokenInfo = _device.waitForTokenResponse(_eventTimeout);
                _device.setLed(twoLeds);
                _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER,messages.getString(stringContent.msg.progress)[1]);
                _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER,messages.getString(stringContent.msg.progress)[1]);
                // The card UID in hex is reported with CardFound. The same UID is passed to
                // Progress.Done when the payment ends.
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.CardFound, "", tokenInfo.getUidStringHex()));

                try
                {
                    // The default is 3 host attempts. Any failure to read or parse
                    // MaxTxnAttemptsHostEx, including a missing key, keeps this default.
                    int maxTxnAttempts = 3;
                    try
                    {
                        maxTxnAttempts = int.Parse(_settingsConfiguration.AppSettings.Settings["MaxTxnAttemptsHostEx"].Value);
                        _tracer.TraceInfo("MaxTxnAttemptsHostEx found, it is " + maxTxnAttempts);
                    }
                    catch { }
                    // The default is 25 network attempts, kept in the same way when
                    // MaxTxnAttemptsNetworkEx cannot be read or parsed.
                    int maxTxnAttemptsNetwork = 25;
                    try
                    {
                        maxTxnAttemptsNetwork = int.Parse(_settingsConfiguration.AppSettings.Settings["MaxTxnAttemptsNetworkEx"].Value);
                        _tracer.TraceInfo("MaxTxnAttemptsNetworkEx found, it is " + maxTxnAttemptsNetwork);
                    }
                    catch (Exception)
                    {
                    }
                    // The entry carries everything the TransactionEngine needs to retry the
                    // payment: a new GUID, the serialized token, and the host provider's prepared
                    // application data. The four per-attempt arrays each have one slot per allowed
                    // attempt, so the defaults give 3 + 25 = 28 slots.
                    PaymentEntry paymentEntry = new PaymentEntry
                    {
                        AID = _aid,
                        Amount = cents,
                        GUID = Guid.NewGuid(),
                        MaxAttempts = maxTxnAttempts,
                        MaxAttemptsNetwork = maxTxnAttemptsNetwork,
                        PaymentTask = PaymentTask.Payment,
                        SerializedToken = tokenInfo.Serialize(),
                        Timestamp = new DateTime[maxTxnAttempts + maxTxnAttemptsNetwork],
                        ResultCode = new int[maxTxnAttempts + maxTxnAttemptsNetwork],
                        ResultMessage = new string[maxTxnAttempts + maxTxnAttemptsNetwork],
                        DetailedMessage = new string[maxTxnAttempts + maxTxnAttemptsNetwork],
                        AttemptsPassed = 0,
                        AttemptsPassedNetwork = 0,
                        Status = PaymentStatus.NotFinished,
                        SerializedAppData = _hostProvider.prepareTxn(tokenInfo, cents, userRef)
                    };
                    _tracer.TraceInfo("new payment guid: " + paymentEntry.GUID);
                    // Given in seconds. The default of 120 means two minutes when the payment is
                    // not eligible for buffering.
                    int noBufferingTimeout = 120;
                    try
                    {
                        noBufferingTimeout = int.Parse(_settingsConfiguration.AppSettings.Settings["NoBufferingTimeout"].Value);
                        _tracer.TraceInfo("No Buffering Timeout setting is found, it is " + noBufferingTimeout);
                    }
                    catch { }
                    // The buffering timeout is raised to at least 5000 ms. For example, a
                    // configured 3000 becomes 5000 and stays 5000 for later payments, because the
                    // setting object itself is changed.
                    if (_transactionEngine.BufSettings.Timeout < 5000)
                        _transactionEngine.BufSettings.Timeout = 5000;
                    TimeSpan networkTimeout;
                    // The shorter buffering timeout is used only when buffering is enabled, the
                    // amount is below the per-transaction maximum, and adding it to the pending
                    // buffered total stays below the buffer maximum. For example, 500 cents with a
                    // maximum of 1000, 2000 pending and a buffer maximum of 5000 gives 2500 <
                    // 5000, so the buffering timeout applies.
                    if (_transactionEngine.IsBufferingEnabled &&
                        cents < _transactionEngine.BufSettings.AmountMaxTxn &&
                        cents + _transactionEngine.BufferStats.AmountPending < _transactionEngine.BufSettings.AmountMaxInBuffer)
                        networkTimeout = TimeSpan.FromMilliseconds(_transactionEngine.BufSettings.Timeout);
                    else
                    {
                        // In every other case the payment waits the NoBufferingTimeout, in
                        // seconds, rather than the buffering timeout in milliseconds.
                        networkTimeout = TimeSpan.FromSeconds(noBufferingTimeout);
                    }
                    _tracer.TraceInfo("timeout: " + networkTimeout.TotalSeconds + " sec.");
                    _tracer.TraceInfo("buffering enabled: " + _transactionEngine.IsBufferingEnabled);
                    _device.setLed(threeLeds);
                    Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.HostTxnStarted));
                    // Returns null when the network timeout passes without a result. The checks
                    // below handle the null cases before reading Status.
                    PaymentEntry result = _transactionEngine.DoPaymentWithTimeOut(paymentEntry, networkTimeout);
                    // With buffering on, a timeout is treated as accepted. The customer gets the
                    // success display, LEDs and beeps, and the caller receives a
                    // TransactionDetailsBuffered built with BufferedStatus as both arguments.
                    if (result == null && _transactionEngine.IsBufferingEnabled)
                    {
                        valString = String.Format("{0:C}\n", amount);
                        String msg = messages.getString(stringContent.msg.doPaymentSuccessCust)[1] + valString + messages.getString(stringContent.msg.thankyou)[1];
                        _tracer.TraceInfo(msg);
                        _device.setLed(fourLeds);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msg);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, msg);
                        _device.setBuzzer(successBeeps);
                        _tracer.TraceInfo("No response! Report buffered.");
                        TransactionDetailsBuffered transactionDetails = new TransactionDetailsBuffered(TransactionDetails.BufferedStatus, TransactionDetails.BufferedStatus);
                        Progress.Done(new PaymentDoneEventArgs(cents, tokenInfo.getUidStringHex(), transactionDetails));
                        return transactionDetails;
                    }
                    // Without buffering, a timeout becomes a HostTxnException with code 0. The
                    // catch below turns it into the error feedback and a PEException.
                    if (result == null && !_transactionEngine.IsBufferingEnabled)
                    {
                        throw new HostTxnException("Timeout on webservice. Buffering not active","Timeout",0);
                    }
                    if (result.Status == PaymentStatus.Succeeded)
                    {
                        // A successful host answer while buffering is configured but currently off
                        // switches buffering back on, so later payments can use the buffering
                        // timeout again.
                        if (!_transactionEngine.IsBufferingEnabled && _transactionEngine.BufSettings.BufferingEnabled)
                        {
                            _tracer.TraceInfo("Network connection is OK, enable buffering");
                            _transactionEngine.IsBufferingEnabled = true;
                        }
                        valString = String.Format("{0:C}\n", amount);
                        String msg = messages.getString(stringContent.msg.doPaymentSuccessCust)[1] + valString + messages.getString(stringContent.msg.thankyou)[1];
                        _tracer.TraceInfo(msg);
                        _device.setLed(fourLeds);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msg);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, msg);
                        _device.setBuzzer(successBeeps);
                        Progress.Done(new PaymentDoneEventArgs(cents, tokenInfo.getUidStringHex(), result.TxnDetailsBase));
                        // The details returned to the caller are deserialized from
                        // SerializedTrxDetails. This replaces the object held in TxnDetailsBase.
                        result.TxnDetailsBase = result.TxnDetailsBase.Deserialize(result.SerializedTrxDetails);
                        return result.TxnDetailsBase;
                    }
                    else if (result.Status == PaymentStatus.Failed)
                    {
                        _tracer.TraceInfo(String.Format("Payment {0} failed!", result.GUID));
                        // The message and code of the last recorded attempt are used. Host and
                        // network attempts share the arrays, so 2 host attempts plus 1 network
                        // attempt gives i = 3 and reads slot 2.
                        int i = result.AttemptsPassed + result.AttemptsPassedNetwork;
                        throw new HostTxnException(result.ResultMessage[i - 1], "Error", result.ResultCode[i - 1], new Exception(result.DetailedMessage[i - 1]));
                    }
                    else if (result.Status == PaymentStatus.NotFinished)
                    {
                        valString = String.Format("{0:C}\n", amount);
                        String msg = messages.getString(stringContent.msg.doPaymentSuccessCust)[1] + valString + messages.getString(stringContent.msg.thankyou)[1];
                        _tracer.TraceInfo(msg);
                        _device.setLed(fourLeds);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msg);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, msg);
                        _device.setBuzzer(successBeeps);
                        TransactionDetailsBuffered transactionDetails = new TransactionDetailsBuffered(TransactionDetails.BufferedStatus, TransactionDetails.BufferedStatus);
                        Progress.Done(new PaymentDoneEventArgs(cents, tokenInfo.getUidStringHex(), transactionDetails));
                        return transactionDetails;
                    }
                    // Reached only for a Status other than Succeeded, Failed or NotFinished.
                    throw new PEException("You should not see this.");
                }
                catch (HostTxnException hostEx)
                {
                    Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Failed, hostEx.Message));
                    string[] msgBundle = messages.getString(stringContent.msg.paymentError);
                    _tracer.TraceError(msgBundle[0]);
                    string msg = messages.getString(stringContent.msg.paymentError)[1];
                    _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msg);
                    _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, msg);
                    _device.setBuzzer(errorBeep);
                    _device.setLed(blinkingLeds);
                    throw new PEException(hostEx.Message, hostEx.InnerException);
                }
            }
            catch (PECanceledException peCancel)
            {
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Canceled));
                _tracer.TraceWarning("Just canceled.");
                _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, messages.getString(stringContent.msg.canceled)[1]);
                _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, messages.getString(stringContent.msg.canceled)[1]);
                throw new PECanceledException(messages.getString(stringContent.msg.canceled)[0], peCancel);
            }
            catch (RTPDeviceException rtpDevEx)
            {
                _tracer.TraceInfo("PEException will be thrown");
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Failed, rtpDevEx.Message));
                // The PEException in the finally block is thrown whether or not the feedback calls
                // succeed. If setBuzzer, setMessage or setLed throws, that exception is replaced
                // by this PEException.
                try
                {
                    _device.setBuzzer(errorBeep);
                    if (rtpDevEx.getRTPStatus().getStatusString()[1] == "")
                    {
                        string msg = messages.getString(stringContent.msg.paymentError)[1];
                        _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, msg);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msg);
                    }
                    else
                    {
                        _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, rtpDevEx.getRTPStatus().getStatusString()[1]);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, rtpDevEx.getRTPStatus().getStatusString()[1]);
                    }
                    _device.setLed(blinkingLeds);
                }
                finally
                {
                    throw new PEException(rtpDevEx.getRTPStatus().getStatusString()[0], rtpDevEx);
                }
            }
            catch (RTPException rtpOtherEx)
            {
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Failed, rtpOtherEx.Message));
                _tracer.TraceWarning("RTPException " + rtpOtherEx.Message);
                if (rtpOtherEx.InnerException != null)
                {
                    _tracer.TraceWarning("Innerexception: " + rtpOtherEx.InnerException.Message);
                }
                throw new PEException(rtpOtherEx.getRTPStatus().getStatusString()[0], rtpOtherEx);
            }
        }
        /// <summary>
        /// Reads the card's balance from the host provider and shows it on the customer display. It
        /// uses the same scan, wait and error-handling sequence as doPayment, without buffering or
        /// retries.
        /// </summary>
        public TransactionDetails showBalance()
        {
            _tracer.TraceVerbose("show Balance");
            try
            {
                // Amount starts at 0 and is replaced by the balance in cents once the host
                // answers.
                Progress.Task = PaymentProgress.PaymentTask.Balance;
                Progress.Amount = 0;
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Init));

                try
                {
                    // The same short pre-wait as in doPayment. Any outcome, including an
                    // exception, is ignored.
                    _device.waitForTokenResponse(100);
                }
                catch
                {
                }
                String msgCardSearchRtlr = messages.getString(stringContent.msg.showBalanceCardRtlr)[1];
                _tracer.TraceVerbose("retailer: " + msgCardSearchRtlr);
                _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, msgCardSearchRtlr);
                String msgCardSearchCust = messages.getString(stringContent.msg.showBalanceCardCust)[1];
                _tracer.TraceVerbose("customer: " + msgCardSearchCust);
                _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msgCardSearchCust);

                // The scan must start before the wait below. The token returned by that wait is
                // passed to the host query.
                _device.getToken(_aid, _scanTimeout);

                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.CardScanning));

                var tokenInfo = _device.waitForTokenResponse(_eventTimeout);

                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.CardFound, "", tokenInfo.getUidStringHex()));
                _device.setLed(twoLeds);
                _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, messages.getString(stringContent.msg.progress)[1]);
                _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, messages.getString(stringContent.msg.progress)[1]);
                _tracer.TraceVerbose(messages.getString(stringContent.msg.progress)[1]);
                try
                {
                    _device.setLed(threeLeds);
                    Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.HostTxnStarted));
                    TransactionDetails balanceTxnDetails = _hostProvider.performGetBalanceTxn(tokenInfo);
                    // The balance attribute is parsed as an integer number of cents. For example,
                    // "730" becomes 7.30 with the culture's currency symbol on the customer
                    // display.
                    int cents = int.Parse(balanceTxnDetails.GetTransactionAttribute(TransactionDetails.BalanceKey));
                    Progress.Amount = cents;
                    decimal amount = (decimal)cents / 100m;

                    msgCardSearchRtlr = messages.getString(stringContent.msg.showBalanceSuccessRtlr)[1];
                    msgCardSearchCust = messages.getString(stringContent.msg.showBalanceSuccessCust)[1] + String.Format("{0:C}", amount);
                    _device.setLed(fourLeds);
                    _device.setBuzzer(shortBeep);
                    _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, msgCardSearchRtlr);
                    _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msgCardSearchCust);
                    // Done receives the balance in cents as its amount, not a payment amount.
                    Progress.Done(new PaymentDoneEventArgs(cents, tokenInfo.getUidStringHex(), balanceTxnDetails));
                    return balanceTxnDetails;
                }
                catch (HostTxnException hostEx)
                {
                    Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Failed, hostEx.Message));
                    _tracer.TraceWarning(hostEx.Message);
                    if (hostEx.InnerException != null)
                    {
                        _tracer.TraceWarning(hostEx.InnerException.Message);
                    }
                    _device.setBuzzer(errorBeep);
                    string msg = hostEx.DisplayMessage == "" ? messages.getString(stringContent.msg.paymentError)[1] : hostEx.DisplayMessage;
                    _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msg);
                    _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, messages.getString(stringContent.msg.balanceError)[1] + "\n" + msg);
                    _device.setLed(blinkingLeds);
                    // Rethrows the same HostTxnException with its stack trace. Unlike doPayment,
                    // the host exception is not wrapped in PEException here.
                    throw;
                }
            }
            catch (PECanceledException peCancel)
            {
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Canceled));
                _tracer.TraceWarning("Just cancelled.");
                _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, messages.getString(stringContent.msg.canceled)[1]);
                _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, messages.getString(stringContent.msg.canceled)[1]);
                throw new PECanceledException(messages.getString(stringContent.msg.canceled)[0], peCancel);
            }
            catch (RTPDeviceException rtpDevEx)
            {
                _tracer.TraceInfo("PEException will be thrown");
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Failed, rtpDevEx.Message));
                try
                {
                    _device.setBuzzer(errorBeep);
                    // When the reader gives no display text, the balance error replaces the
                    // payment error that doPayment shows in the same case.
                    if (rtpDevEx.getRTPStatus().getStatusString()[1] == "")
                    {
                        string msg = messages.getString(stringContent.msg.balanceError)[1];
                        _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, msg);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msg);
                    }
                    else
                    {
                        _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, rtpDevEx.getRTPStatus().getStatusString()[1]);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, rtpDevEx.getRTPStatus().getStatusString()[1]);
                    }
                    _device.setLed(blinkingLeds);
                }
                finally
                {
                    throw new PEException(rtpDevEx.getRTPStatus().getStatusString()[0], rtpDevEx);
                }
            }
            catch (RTPException rtpOtherEx)
            {
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Failed, rtpOtherEx.Message));
                _tracer.TraceWarning("RTPException " + rtpOtherEx.Message);
                if (rtpOtherEx.InnerException != null)
                {
                    _tracer.TraceWarning("Innerexception: " + rtpOtherEx.InnerException.Message);
                }
                throw new PEException(rtpOtherEx.getRTPStatus().getStatusString()[0], rtpOtherEx);
            }
        }
        /// <summary>
        /// Adds the given cents to the card's balance through the host provider. It uses the same
        /// scan, wait and error-handling sequence as the other tasks.
        /// </summary>
        public TransactionDetails raiseBalance(int cents)
        {
            _tracer.TraceVerbose("Raise Balance with " + cents + " cents");
            try
            {
                try
                {
                    // In this method the short pre-wait runs before Progress.Task is set. The
                    // ignored outcome means the order makes no difference to the result.
                    _device.waitForTokenResponse(100);
                }
                catch
                {
                }
                Progress.Task = PaymentProgress.PaymentTask.Raise;
                Progress.Amount = cents;
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Init));
                decimal amount = (decimal)cents / 100;
                // The amount has a leading newline and a trailing space. For example, 500 cents
                // becomes a new line with 5.00 and the culture's currency symbol, between the
                // prompt and the tap instruction.
                String valString = String.Format("\n{0:C} ", amount);
                String msgCardSearchCust = messages.getString(stringContent.msg.raiseBalanceCust)[1] + valString + "\n" + messages.getString(stringContent.msg.tagCust)[1];
                String msgCardSearchRtlr = messages.getString(stringContent.msg.raiseBalanceRtlr)[1] + valString + "\n" + messages.getString(stringContent.msg.tagRtlr)[1];
                _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msgCardSearchCust);
                _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, msgCardSearchRtlr);

                _device.getToken(_aid, _scanTimeout);

                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.CardScanning));

                TokenInfo tokenInfo = _device.waitForTokenResponse(_eventTimeout);

                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.CardFound, "", tokenInfo.getUidStringHex()));
                _device.setLed(twoLeds);
                _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, messages.getString(stringContent.msg.progress)[1]);
                _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, messages.getString(stringContent.msg.progress)[1]);

                try
                {
                    _device.setLed(threeLeds);
                    Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.HostTxnStarted));
                    // The top-up goes straight to the host provider. It is not retried or
                    // buffered, so a HostTxnException here goes to the catch below.
                    TransactionDetails balanceTxnDetails = _hostProvider.performRaiseBalanceTxn(tokenInfo, cents);
                    _device.setLed(fourLeds);
                    _device.setBuzzer(successBeeps);
                    _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, messages.getString(stringContent.msg.raiseBalanceSuccessCust)[1]);
                    _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, messages.getString(stringContent.msg.raiseBalanceSuccessRtlr)[1]);
                    Progress.Done(new PaymentDoneEventArgs(cents, tokenInfo.getUidStringHex(), balanceTxnDetails));
                    return balanceTxnDetails;
                }
                catch (HostTxnException hostEx)
                {
                    Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Failed, hostEx.Message));
                    _device.setBuzzer(errorBeep);
                    _device.setLed(blinkingLeds);
                    // The customer sees the host's DisplayMessage when it is not empty, and the
                    // payment error otherwise. The retailer line is prefixed with the raise error
                    // text.
                    string msg = hostEx.DisplayMessage == "" ? messages.getString(stringContent.msg.paymentError)[1] : hostEx.DisplayMessage;
                    _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msg);
                    _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, messages.getString(stringContent.msg.raiseError)[1] + "\n" + msg);
                    // The original HostTxnException is rethrown as is, matching showBalance.
                    throw;
                }
            }
            catch (PECanceledException peCancel)
            {
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Canceled));
                _tracer.TraceWarning("Just cancelled.");
                _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, messages.getString(stringContent.msg.canceled)[1]);
                _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, messages.getString(stringContent.msg.canceled)[1]);
                throw new PECanceledException(messages.getString(stringContent.msg.canceled)[0], peCancel);
            }
            catch (RTPDeviceException rtpDevEx)
            {
                _tracer.TraceInfo("PEException will be thrown");
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Failed, rtpDevEx.Message));
                try
                {
                    _device.setBuzzer(errorBeep);
                    // An empty device status string falls back to the raise error text, which is
                    // specific to this task.
                    if (rtpDevEx.getRTPStatus().getStatusString()[1] == "")
                    {
                        string msg = messages.getString(stringContent.msg.raiseError)[1];
                        _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, msg);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, msg);
                    }
                    else
                    {
                        _device.setMessage(RTPDevice.Display.RTP_LCD_RETAILER, rtpDevEx.getRTPStatus().getStatusString()[1]);
                        _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, rtpDevEx.getRTPStatus().getStatusString()[1]);
                    }
                    _device.setLed(blinkingLeds);
                }
                finally
                {
                    throw new PEException(rtpDevEx.getRTPStatus().getStatusString()[0], rtpDevEx);
                }
            }
            catch (RTPException rtpOtherEx)
            {
                Progress.Update(new PaymentEventArgs(PaymentEventArgs.Status.Failed, rtpOtherEx.Message));
                _tracer.TraceWarning("RTPException " + rtpOtherEx.Message);
                if (rtpOtherEx.InnerException != null)
                {
                    _tracer.TraceWarning("Innerexception: " + rtpOtherEx.InnerException.Message);
                }

                throw new PEException(rtpOtherEx.getRTPStatus().getStatusString()[0], rtpOtherEx);
            }
        }

        /// <summary>
        /// Resets the RTP device.
        /// </summary>
        public void reset()
        {
            // The constructor also calls reset, so a device error here can surface from object
            // creation as well as from a direct call.
            _tracer.TraceVerbose("Reset");
            try
            {
                // The one-LED pattern is lit first, then both displays are cleared, and then the
                // reader's payment state for this application ID is reset.
                _device.setLed(oneLed);
                _device.clrDisplay(RTPDevice.Display.RTP_LCD_RETAILER);
                _device.clrDisplay(RTPDevice.Display.RTP_LCD_CUSTOMER);
                _device.resetPayment(_aid);
            }
            catch (RTPException rtpEx)
            {
                // Only RTPException is wrapped. The reader's message is appended to the fixed
                // prefix.
                throw new PEException("Could not reset Reader : " + rtpEx.Message, rtpEx);
            }
        }

        /// <summary>
        /// Closes the connection to the RTP device.
        /// </summary>
        public void close()
        {
            // After close, the device instance is still referenced. Further calls on this engine
            // will go to the closed device.
            _tracer.TraceVerbose("Close");
            try
            {
                _device.close();
            }
            catch (RTPException rtpEx)
            {
                // Reader errors on close are wrapped in PEException in the same way as reset.
                throw new PEException("Could not close Reader : " + rtpEx.Message, rtpEx);
            }
        }

        /// <summary>
        /// The level and fast flag are applied to this class's tracer first and then passed
        /// unchanged to the device's own tracing.
        /// </summary>
        public void setTracing(TraceLevel level, bool fast = false)
        {
            _tracer.setTraceLevel(level);
            _tracer.traceFast = fast;
            _device.setTracing(level, fast);
        }
    }
}
