/*
 * Connects a point-of-sale host to a cashless payment web service. It checks the settings, builds
 * signed payment, charge and wallet requests from a token, sends them through a WCF client, and
 * turns the reply code into either a success result or an exception. Order lines added with
 * setOrderLine wait in a shared list until the next request build attaches them and empties the
 * list. A payment can run straight from a token, or in two steps: prepareTxn serializes the data
 * and the byte[] overload of performPaymentTxn sends it later. Each request creates its own client
 * and closes or aborts it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using TaldaRen.Classes;
using schemas.multicard.nl.cashless.services;

using ElvoDex;
using ElvoDex.Interfaces;
using ElvoDex.Exceptions;
using ElvoDex.Classes;


namespace TaldaRen
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this object only through the interfaces it
    /// implements, not through a generated class interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ZalmetixCashlessProvider : ICashlessHostprovider, IHostProvider
    {
        // general settings
        private const string Currency = "EUR";

        /// <summary>
        /// Sent as CertificateID in every request and included in every signature; taken unchanged
        /// from the "Certificate ID" setting.
        /// </summary>
        private readonly string _certificate;
        /// <summary>
        /// RSA key and its password, given to CashlessSignature each time a request is signed; the
        /// constructor requires both settings.
        /// </summary>
        private readonly string _rsaKey;
        private readonly string _rsaKeyPwd;
        /// <summary>
        /// Service endpoint address; an https scheme switches the binding to transport security in
        /// CreateWebServiceInstance.
        /// </summary>
        private readonly string _cashlessUrl;

        /// <summary>
        /// Shared between setOrderLine and the request builders, and emptied whenever
        /// DoTransactionRequest receives it with at least one line, so lines belong only to the
        /// next payment or charge built from this list.
        /// </summary>
        private readonly List<TransactionItem> _orderLines;

        // Get queue settings from settings file
        private readonly string _queueEnabled;
        /// <summary>
        /// Kept as a string and parsed at each use; the constructor raises values below 15000 to
        /// "15000", so any later int.Parse sees at least 15000.
        /// </summary>
        private readonly string _networkTimeout;
        /// <summary>
        /// Both limits are parsed once in the constructor and passed unchanged to BufferSettings in
        /// TempReturnBufferSettings.
        /// </summary>
        private readonly int _bufferMaxPerTransaction;
        private readonly int _bufferMaxTotal;
        /// <summary>
        /// Raw retry setting; TempReturnBufferSettings parses it and raises it to at least 630.
        /// </summary>
        private readonly string _retryString;

        // language support
        private CashlessLanguage _cashlang;

        /// <summary>
        /// Keys of the settings dictionary given to the constructor; the certificate, URL, key and
        /// key password entries are required, and the rest get defaults.
        /// </summary>
        public static readonly string PosReferenceSettingId = "POS Reference";
        public static readonly string CertificateSettingId = "Certificate ID";
        public static readonly string UrlSettingId = "Cashless URL";

        public static readonly string PrivateKeySettingId = "RSA key";
        public static readonly string PrivateKeyPwdSettingId = "key pwd";
        public static readonly string NetworkTimeoutId = "Network Timeout";
        public static readonly string BufferMaxTransactionId = "Buffer maximum per transaction";
        public static readonly string BufferMaxTotalId = "Buffer maximum total";
        public static readonly string TrxQueueEnabledId = "Queue Payments";
        public static readonly string TrxRetryTimeId = "Auto retry time";

        /// <summary>
        /// Holds information about the Cashless transaction details.
        /// </summary>
        [Serializable]
        public class TransactionDetailsBase : TransactionDetails
        {
            /// <summary>
            /// Public so that XmlSerializer includes it; Serialize and Deserialize carry only
            /// public state.
            /// </summary>
            public string _paymentStatusValue;
            public string TrxRef;
            public int NewBalance;

            public TransactionDetailsBase() { }

            public TransactionDetailsBase(string paymentStatusValue)
            {
                _paymentStatusValue = paymentStatusValue;
            }

            public TransactionDetailsBase(string paymentStatusValue, int newBalance)
            {
                _paymentStatusValue = paymentStatusValue;
                NewBalance = newBalance;
            }

            public TransactionDetailsBase(string paymentStatusValue, string trxRef)
            {
                _paymentStatusValue = paymentStatusValue;
                TrxRef = trxRef;
            }

            /// <summary>
            /// Maps the base class keys to fields: StatusKey and BufferedStatus both return the
            /// status string, BalanceKey the balance as text, and TransactionRef the ticket
            /// reference. Any other key returns the key followed by " not present" rather than
            /// null. A null key throws, because Equals is called on it.
            /// </summary>
            public override string GetTransactionAttribute(string key)
            {
                if (key.Equals(StatusKey)) return _paymentStatusValue;
                else if (key.Equals(BalanceKey)) return NewBalance.ToString();
                else if (key.Equals(TransactionRef)) return TrxRef;
                else if (key.Equals(BufferedStatus)) return _paymentStatusValue;
                else return key + " not present";
            }

            /// <summary>
            /// Writes this object as XML through a MemoryStream and returns the bytes; Deserialize
            /// reads the same form back.
            /// </summary>
            public override byte[] Serialize()
            {
                var sr = new XmlSerializer(typeof(TransactionDetailsBase));
                byte[] serializedByte;
                using (var ms = new MemoryStream())
                {
                    sr.Serialize(ms, this);
                    serializedByte = ms.ToArray();
                    ms.Close();
                }
                return serializedByte;
            }

            public override TransactionDetails Deserialize(byte[] input)
            {
                TransactionDetailsBase serializedDetails;
                // Null input gives a null result instead of an exception; bytes that are not this
                // XML form make XmlSerializer throw.
                if (input == null) return null;
                var sr = new XmlSerializer(typeof(TransactionDetailsBase));

                using (var ms = new MemoryStream(input))
                {
                    serializedDetails = (TransactionDetailsBase)sr.Deserialize(ms);
                    ms.Close();

                }

                return serializedDetails;
            }
        }

        /// <summary>
        /// Sets the current language.
        /// </summary>
        /// <param name="language">the selected language</param>
        public void SetLanguage(CashlessLanguage.Language language)
        {
            // Replaces the language used for error texts; the constructor has already used the
            // default language for its own configuration errors.
            _cashlang = new CashlessLanguage(language);
        }

        /// <summary>
        /// Sets the current language by an imported dictionary
        /// </summary>
        /// <param name="dictionary"></param>
        public void SetLanguage(IDictionary<string, string[]> dictionary)
        {
            _cashlang = new CashlessLanguage(dictionary);
        }

        /// <summary>
        /// Validates settings and fills in defaults. Missing required keys throw PEException, whose
        /// message is the localized prefix plus the missing key. Missing optional keys are added to
        /// the caller's dictionary itself: queue "False", retry "60", timeout "15000",
        /// per-transaction buffer "1500", total buffer "10000".
        /// </summary>
        public ZalmetixCashlessProvider(IDictionary<string, string> settings)
        {
            _orderLines = new List<TransactionItem>();

            _cashlang = new CashlessLanguage();
            string completeErrorPrefix = _cashlang.getZalmetixLangEntry(CashlessLanguage.internalErrorCode.ZALMETIX_MISSING_CONFIGURATION);

            if (!settings.ContainsKey(CertificateSettingId)) throw new PEException(completeErrorPrefix + CertificateSettingId);
            if (!settings.ContainsKey(UrlSettingId)) throw new PEException(completeErrorPrefix + UrlSettingId);
            if (!settings.ContainsKey(PrivateKeySettingId)) throw new PEException(completeErrorPrefix + PrivateKeySettingId);
            if (!settings.ContainsKey(PrivateKeyPwdSettingId)) throw new PEException(completeErrorPrefix + PrivateKeyPwdSettingId);

            // Adding the defaults here means every TryGetValue below finds a value.
            if (!settings.ContainsKey(TrxQueueEnabledId)) settings.Add(TrxQueueEnabledId, false.ToString());
            if (!settings.ContainsKey(TrxRetryTimeId)) settings.Add(TrxRetryTimeId, "60");
            if (!settings.ContainsKey(NetworkTimeoutId)) settings.Add(NetworkTimeoutId, "15000");
            if (!settings.ContainsKey(BufferMaxTransactionId)) settings.Add(BufferMaxTransactionId, "1500");
            if (!settings.ContainsKey(BufferMaxTotalId)) settings.Add(BufferMaxTotalId, "10000");

            try
            {
                settings.TryGetValue(CertificateSettingId, out _certificate);
                settings.TryGetValue(PrivateKeySettingId, out _rsaKey);
                settings.TryGetValue(PrivateKeyPwdSettingId, out _rsaKeyPwd);
                settings.TryGetValue(UrlSettingId, out _cashlessUrl);
                settings.TryGetValue(TrxQueueEnabledId, out _queueEnabled);
                settings.TryGetValue(TrxRetryTimeId, out _retryString);
                settings.TryGetValue(NetworkTimeoutId, out _networkTimeout);

                // The timeout has a floor of 15000: a setting of "9000" becomes "15000", while
                // "20000" is kept.
                if (int.Parse(_networkTimeout) < 15000)
                {
                    _networkTimeout = "15000";
                }

                string value;
                settings.TryGetValue(BufferMaxTransactionId, out value);
                // Only ArgumentNullException is turned into PEException; a non-numeric value makes
                // int.Parse throw FormatException, which passes to the caller unchanged.
                _bufferMaxPerTransaction = int.Parse(value);
                settings.TryGetValue(BufferMaxTotalId, out value);
                _bufferMaxTotal = int.Parse(value);
            }
            catch (ArgumentNullException ane)
            {
                throw new PEException(_cashlang.getZalmetixLangEntry(CashlessLanguage.internalErrorCode.ZALMETIX_INVALID_CONFIGURATION), ane);
            }
        }

        /// <summary>
        /// Builds a new client with one timeout, in milliseconds, for close, open, receive and
        /// send. Replies larger than 65536 bytes go over the binding's received-message limit and
        /// fail. Callers must close or abort the returned client.
        /// </summary>
        private static PaymentServiceClient CreateWebServiceInstance(string serviceAddress, int networkTimeout)
        {
            var endpoint = new EndpointAddress(serviceAddress);
            bool isHttps = endpoint.Uri.Scheme == "https";

            var binding = new WSHttpBinding()
            {
                CloseTimeout = TimeSpan.FromMilliseconds(networkTimeout),
                OpenTimeout = TimeSpan.FromMilliseconds(networkTimeout),
                ReceiveTimeout = TimeSpan.FromMilliseconds(networkTimeout),
                SendTimeout = TimeSpan.FromMilliseconds(networkTimeout),
                BypassProxyOnLocal = false,
                TransactionFlow = false,
                MaxBufferPoolSize = 524288,
                MaxReceivedMessageSize = 65536,
                MessageEncoding = WSMessageEncoding.Text,
                TextEncoding = Encoding.UTF8,
                UseDefaultWebProxy = true,
                AllowCookies = false
            };

            // Transport security is set only for https addresses; other schemes keep the binding's
            // default security mode.
            if (isHttps)
            {
                binding.Security.Mode = SecurityMode.Transport;
            }

            return new PaymentServiceClient(binding, endpoint);
        }

        /// <summary>
        /// Converts bytes to lowercase hex without separators, for example {0x0A, 0xFF} gives
        /// "0aff". A null array throws from BitConverter.ToString.
        /// </summary>
        private static string ByteArrayToString(byte[] ba)
        {
            string hex = BitConverter.ToString(ba);
            return hex.Replace("-", "").ToLower();
        }

        /// <summary>
        /// Converts the 7-byte token number to a 8-byte number and places the result in an 64-bit integer.
        /// </summary>
        /// <param name="token">Actual 7 byte number of the token.</param>
        /// <returns>String representation of the full 64-bit integer number of the token.</returns>
        private static string GetTokenString(byte[] token)
        {
            // Ensure the byte array is 8-byte long and is initialized as zero
            var tokenMuid = new byte[8];
            tokenMuid[7] = 0;

            // Copy the 7-byte token number to the start of the byte array.
            Buffer.BlockCopy(token, 0, tokenMuid, 0, 7);

            // Convert the byte array to a 8-byte integer.
            long longValue = BitConverter.ToInt64(tokenMuid, 0);

            if (!BitConverter.IsLittleEndian)
            {
                longValue = IPAddress.HostToNetworkOrder(longValue);
            }

            return longValue.ToString();
        }


        /// <summary>
        /// Fills a TransactionRequest from the token and amount, with minimum age fixed at 0 and
        /// the request date in UTC. It then signs eight fields in a fixed order; the server's check
        /// depends on that order, so reordering or adding a signed field breaks verification. The
        /// order lines are attached but not signed.
        /// </summary>
        private TransactionRequest DoTransactionRequest(string reference, int amount, TokenInfo token, List<TransactionItem> orderLines)
        {
            DateTime now = DateTime.UtcNow;

            var trxRequest = new TransactionRequest()
            {
                SamUID = ByteArrayToString(token.extraInfo),
                MUID = GetTokenString(token.token),
                Amount = amount,
                Currency = Currency,
                MinimumAge = 0,
                RequestDate = CashlessSignature.ConvertDateTime(now),
                Reference = reference,
                CertificateID = _certificate
            };

            // ToArray copies the lines before Clear, so Items still holds them. The list is
            // emptied as soon as the request is built, before it is sent, so a failed send does
            // not restore the lines.
            if (orderLines.Count > 0)
            {
                trxRequest.Items = orderLines.ToArray();

                // Orderlines moved to normal posting, but needs clearing at the moment.
                orderLines.Clear();
            }

            // A new signature object per request; each UpdateSignatureString call appends one
            // field, and GetSignature produces the value from everything appended so far.
            var signature = new CashlessSignature(_rsaKey, _rsaKeyPwd);
            signature.UpdateSignatureString(trxRequest.SamUID);
            signature.UpdateSignatureString(trxRequest.MUID);
            signature.UpdateSignatureString(trxRequest.Amount);
            signature.UpdateSignatureString(trxRequest.Currency);
            signature.UpdateSignatureString(trxRequest.MinimumAge);
            signature.UpdateSignatureString(trxRequest.RequestDate);
            signature.UpdateSignatureString(trxRequest.Reference);
            signature.UpdateSignatureString(trxRequest.CertificateID);

            trxRequest.Signature = signature.GetSignature();

            return trxRequest;
        }

        /// <summary>
        /// Adds one line to the shared list for the next request build. Descriptions longer than
        /// 100 characters are cut to their first 100, and a null description throws. Prices and
        /// quantities are stored as given.
        /// </summary>
        public void setOrderLine(int quantity, string description, int unitprice)
        {
            var trxItem = new TransactionItem()
            {
                Quantity = quantity,
                UnitPrice = unitprice,
                Description = description.Length > 100 ? description.Substring(0, 100) : description
            };

            _orderLines.Add(trxItem);
        }

        /// <summary>
        /// Discards pending lines without sending them, for example when a sale is cancelled before
        /// payment.
        /// </summary>
        public void clearOrderLines()
        {
            _orderLines.Clear();
        }

        /// <summary>
        /// Second step of the two-step flow: the bytes from prepareTxn carry their own reference,
        /// amount, token and order lines, so the instance list is not used. The client uses a fixed
        /// 600000 ms timeout instead of the configured one.
        /// </summary>
        public TransactionDetails performPaymentTxn(byte[] txn)
        {
            CashlessTxnData cashlessTxn = CashlessTxnData.Deserialize(txn);

            TransactionRequest payTrxRequest = DoTransactionRequest(cashlessTxn.UserRef, cashlessTxn.Amount, cashlessTxn.Token, cashlessTxn.Orderlines);

            PaymentServiceClient service = CreateWebServiceInstance(_cashlessUrl, 600000);
            try
            {
                var payTrxRequestMessage = new DoPaymentTransactionRequest(payTrxRequest);
                DoPaymentTransactionResponse payTrxResponseMessage = service.DoPaymentTransaction(payTrxRequestMessage);

                TransactionResponse payTrxResponse = payTrxResponseMessage.DoPaymentTransactionResult;

                // Code 1 means success and returns the ticket ID as the transaction reference. Any
                // other code is cast to errorCode and looked up for a name and a description,
                // which become the HostTxnException along with the server message.
                if (payTrxResponse.Code == 1)
                {
                    // added support for receiving TrxRef
                    string trxRef = payTrxResponse.TicketID;
                    return new TransactionDetailsBase(TransactionDetails.SucceededStatus, trxRef);
                }
                string[] statusDescription = GenerateStatusDescription((CashlessLanguage.errorCode)payTrxResponse.Code);
                throw new HostTxnException(statusDescription[0], statusDescription[1], payTrxResponse.Code, new Exception(payTrxResponse.Message));

            }
            catch (CommunicationException e)
            {
                if (e.InnerException != null)
                {
                    throw new WebException(e.Message, e.InnerException);
                }
                throw new WebException(e.Message);
            }
            catch (TimeoutException te)
            {
                // Timeouts become HostTxnException with code 6006 and the localized
                // communication-error text.
                throw new HostTxnException(_cashlang.getZalmetixLangEntry(CashlessLanguage.internalErrorCode.ZALMETIX_WEB_COM_ERROR), "", 6006, te);
            }
            finally
            {
                // A faulted WCF channel cannot be closed cleanly and would throw from Close, so it
                // is aborted; otherwise it is closed normally.
                if (service.State == CommunicationState.Faulted)
                    service.Abort();
                else
                    service.Close();
            }
        }

        /// <summary>
        /// Reads the wallet balance without transactions, using a fixed 30000 ms timeout. The
        /// signature covers SAM UID, account UID, currency, request time and certificate, in that
        /// order.
        /// </summary>
        public TransactionDetails performGetBalanceTxn(TokenInfo token)
        {
            string samUid = ByteArrayToString(token.extraInfo);

            DateTime now = DateTime.UtcNow;

            string accountUid = GetTokenString(token.token);

            var walletRequest = new WalletRequest()
            {
                SamUID = samUid,
                MUID = accountUid,
                Currency = Currency,
                RequestDate = CashlessSignature.ConvertDateTime(now),
                CertificateID = _certificate,
                IncludeTransactions = false
            };

            var crSignature = new CashlessSignature(_rsaKey, _rsaKeyPwd);
            crSignature.UpdateSignatureString(samUid);
            crSignature.UpdateSignatureString(accountUid);
            crSignature.UpdateSignatureString(Currency);
            crSignature.UpdateSignatureString(now);
            crSignature.UpdateSignatureString(_certificate);

            walletRequest.Signature = crSignature.GetSignature();

            PaymentServiceClient service = CreateWebServiceInstance(_cashlessUrl, 30000);
            service.Open();

            try
            {
                var balanceRequestMessage = new RetrieveWalletRequest(walletRequest);
                RetrieveWalletResponse balanceResponseMessage = service.RetrieveWallet(balanceRequestMessage);
                
                WalletResponse balance = balanceResponseMessage.RetrieveWalletResult;

                if (balance.Code == 1)
                {
                    // A success code without a balance is still an error: it throws the localized
                    // no-balance text with the server's code and message.
                    if (balance.Balance.HasValue)
                    {
                        return new TransactionDetailsBase(TransactionDetails.SucceededStatus, balance.Balance.Value);
                    }
                    throw new HostTxnException(
                        _cashlang.getZalmetixLangEntry(CashlessLanguage.internalErrorCode.ZALMETIX_NO_BALANCE), "",
                        balance.Code, new Exception(balance.Message));
                }
                string[] statusDescription = GenerateStatusDescription((CashlessLanguage.errorCode)balance.Code);
                throw new HostTxnException(statusDescription[0], statusDescription[1], balance.Code, new Exception(balance.Message));

            }
            catch (CommunicationException e)
            {
                if (e.InnerException != null)
                {
                    throw new WebException(e.Message, e.InnerException);
                }
                throw new WebException(e.Message);
            }
            catch (TimeoutException te)
            {
                throw new HostTxnException(_cashlang.getZalmetixLangEntry(CashlessLanguage.internalErrorCode.ZALMETIX_WEB_COM_ERROR), "", 6006, te);
            }
            finally
            {
                if (service.State == CommunicationState.Faulted)
                    service.Abort();
                else
                    service.Close();
            }
        }

        /// <summary>
        /// returns a list of strings containing in position 0 the Name of the result code and
        /// position 1 the description of the result code.
        /// </summary>
        /// <param name="resCode">the result code</param>
        /// <returns></returns>
        private string[] GenerateStatusDescription(CashlessLanguage.errorCode resCode)
        {
            return _cashlang.getLangEntry(resCode);
        }

        /// <summary>
        /// Single-step payment from a token using the configured network timeout. It consumes the
        /// pending order lines in the instance list, then handles the reply and exceptions as the
        /// byte[] overload does.
        /// </summary>
        public TransactionDetails performPaymentTxn(TokenInfo token, int cents, string userRef)
        {
            TransactionRequest payTrxRequest = DoTransactionRequest(userRef, cents, token, _orderLines);

            PaymentServiceClient service = CreateWebServiceInstance(_cashlessUrl, int.Parse(_networkTimeout));
            service.Open();

            try
            {
                var payTrxRequestMessage = new DoPaymentTransactionRequest(payTrxRequest);
                DoPaymentTransactionResponse payTrxResponseMessage = service.DoPaymentTransaction(payTrxRequestMessage);

                TransactionResponse payTrxResponse = payTrxResponseMessage.DoPaymentTransactionResult;

                if (payTrxResponse.Code == 1)
                {
                    // added support for receiving TrxRef
                    string trxRef = payTrxResponse.TicketID;
                    return new TransactionDetailsBase(TransactionDetails.SucceededStatus, trxRef);
                }
                string[] statusDescription = GenerateStatusDescription((CashlessLanguage.errorCode)payTrxResponse.Code);
                throw new HostTxnException(statusDescription[0], statusDescription[1], payTrxResponse.Code, new Exception(payTrxResponse.Message));
            }
            catch (CommunicationException e)
            {
                if (e.InnerException != null)
                {
                    throw new WebException(e.Message, e.InnerException);
                }
                throw new WebException(e.Message);
            }
            catch (TimeoutException te)
            {
                throw new HostTxnException(_cashlang.getZalmetixLangEntry(CashlessLanguage.internalErrorCode.ZALMETIX_WEB_COM_ERROR), "", 6006, te);
            }
            finally
            {
                if (service.State == CommunicationState.Faulted)
                    service.Abort();
                else
                    service.Close();
            }
        }

        /// <summary>
        /// First step of the two-step flow: captures the token, amount, reference and current order
        /// lines into bytes that can be stored and later passed to the byte[] overload of
        /// performPaymentTxn.
        /// </summary>
        public byte[] prepareTxn(TokenInfo token, int cents, string userRef)
        {
            CashlessTxnData iTxn = CashlessTxnData.PrepareTxn(token, cents, userRef, _orderLines);
            return iTxn.Serialize();
        }


        /// <summary>
        /// Charges the token, topping up its balance, with an empty reference and a fixed 30000 ms
        /// timeout. Pending order lines are consumed exactly as in a payment. Success returns only
        /// the succeeded status, with no ticket reference or balance.
        /// </summary>
        public TransactionDetails performRaiseBalanceTxn(TokenInfo token, int cents)
        {
            TransactionRequest raiseBalanceReq = DoTransactionRequest("", cents, token, _orderLines);

            PaymentServiceClient service = CreateWebServiceInstance(_cashlessUrl, 30000);
            service.Open();

            try
            {
                var payTrxRequestMessage = new DoChargeTransactionRequest(raiseBalanceReq);
                DoChargeTransactionResponse payTrxResponseMessage = service.DoChargeTransaction(payTrxRequestMessage);

                TransactionResponse payTrxResponse = payTrxResponseMessage.DoChargeTransactionResult;

                if (payTrxResponse.Code == 1)
                {
                    return new TransactionDetailsBase(TransactionDetails.SucceededStatus);
                }
                string[] statusDescription = GenerateStatusDescription((CashlessLanguage.errorCode)payTrxResponse.Code);
                throw new HostTxnException(statusDescription[0], statusDescription[1], payTrxResponse.Code, new Exception(payTrxResponse.Message));
            }
            catch (CommunicationException e)
            {
                if (e.InnerException != null)
                {
                    throw new WebException(e.Message, e.InnerException);
                }
                throw new WebException(e.Message);
            }
            catch (TimeoutException te)
            {
                throw new HostTxnException(_cashlang.getZalmetixLangEntry(CashlessLanguage.internalErrorCode.ZALMETIX_WEB_COM_ERROR), "", 6006, te);
            }
            finally
            {
                if (service.State == CommunicationState.Faulted)
                    service.Abort();
                else
                    service.Close();
            }
        }

        /// <summary>
        /// Builds a text report from the statistics last passed to TempUpdateStats, or from a fresh
        /// BufferStatistics if none were. "Last Attempt" shows the time of this call.
        /// </summary>
        public string generateStatsReport()
        {
            string report = "Succesful Transactions : " + _stats.PaymentsSucceeded + "\n";
            report += "Succesful Amount : " + _stats.AmountSucceeded + "\n";
            report += "Failed Transactions : " + _stats.PaymentsFailed + "\n";
            report += "Failed Amount : " + _stats.AmountFailed + "\n";
            report += "Last Attempt : " + DateTime.Now.ToLocalTime() + "\n";
            report += "Amount in buffer : " + _stats.AmountPending + "\n";
            return report;
        }

        private BufferStatistics _stats = new BufferStatistics();


        // methods for devices
        public BufferSettings TempReturnBufferSettings()
        {
            int retry = int.Parse(_retryString);

            // sanity check... never generate extra traffic for your host...
            if (retry < 630)
            {
                retry = 630;
            }

            var settings = new BufferSettings()
            {
                BufferingEnabled = bool.Parse(_queueEnabled),
                AmountMaxInBuffer = _bufferMaxTotal,
                AmountMaxTxn = _bufferMaxPerTransaction,
                Timeout = int.Parse(_networkTimeout),
                TimeBetweenRetries = retry
            };
            return settings;
        }

        /// <summary>
        /// Replaces the statistics object by reference; generateStatsReport reads whatever object
        /// was passed here last.
        /// </summary>
        public void TempUpdateStats(BufferStatistics statistics)
        {
            _stats = statistics;
        }

        /// <summary>
        /// Forces host providers to implement the host provider interface.
        /// </summary>
        /// <returns></returns>
        public IHostProvider getHostProviderInf()
        {
            // Returns this same instance, typed as its host provider interface.
            return this;
        }
    }
}
