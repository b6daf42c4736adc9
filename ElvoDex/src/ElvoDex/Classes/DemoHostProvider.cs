/*
 * Implements IHostProvider against one in-memory balance in cents, so payments, balance queries
 * and top-ups run with no remote host. A payment either goes through prepareTxn, which packs
 * token, amount and user reference into XML bytes, and then performPaymentTxn on those bytes, or
 * straight through the overload taking token, cents and reference. Both paths apply the same
 * amount checks, deduct from the balance, advance a transaction counter and answer with a
 * TransactionDetailsZalmetix. The nested classes travel as XML through XmlSerializer. Balance and
 * counter are shared by every call and every token.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

using ElvoDex.Exceptions;
using ElvoDex.Interfaces;

namespace ElvoDex.Classes
{
    public class DemoHostProvider : IHostProvider
    {
        /// <summary>
        /// Remaining funds in cents for all tokens; starts at 1000 or the constructor argument and
        /// changes only in the payment and raise methods.
        /// </summary>
        private int _balance;

        /// <summary>
        /// Holds the most recent TxnData built by prepareTxn.
        /// </summary>
        private TxnData _data;

        /// <summary>
        /// Count of successful payments; its new value, as a string, becomes the TrxRef of each
        /// payment result, so the first payment gets "1".
        /// </summary>
        private int _trxRef;


        /**
         * Creates a new demo host provider instance.
         */

        public DemoHostProvider()
        {
            _balance = 1000;
            _trxRef = 0;
        }

        /**
         * Creates a new demo host provider instance with a start balance for testing.
         */

        public DemoHostProvider(int startBalance)
        {
            _balance = startBalance;
            _trxRef = 0;
        }


        /// <summary>
        /// Builds a TxnData stamped with the current UTC time and returns its XML bytes, the format
        /// performPaymentTxn(byte[]) decodes; the balance is not touched here.
        /// </summary>
        public byte[] prepareTxn(TokenInfo token, int cents, string userRef)
        {
            _data = TxnData.PrepareTxn(token, cents, userRef);

            return _data.Serialize();
        }

        /**
         * Performs a payment transaction with application specific data returned from the card
         * along with the token.
         <param name="appTrxData">
       *         The application-specific transaction data that was included
       *         in the card response
       * </param>
       * <returns> Transaction Details
       * </returns> 
       */

        public TransactionDetails performPaymentTxn(byte[] appTrxData)
        {
            // Only Amount from the decoded data decides the outcome, while token and user
            // reference are carried along unchecked; malformed XML makes XmlSerializer throw
            // InvalidOperationException.
            var tempData = TxnData.Deserialize(appTrxData);

            // Valid amounts run from 1 to 100000 inclusive: 0 or a negative amount fails here and
            // 100001 fails below, and both exceptions carry the rejected amount.
            if (tempData.Amount < 1)
            {
                throw new HostTxnException("AmountName invalid. Try positive numbers.", "", tempData.Amount);
            }

            if (tempData.Amount > 100000)
            {
                throw new HostTxnException("There are limits...", "", tempData.Amount);
            }

            // Example: with balance 1000 and amount 250, the balance becomes 750, _trxRef goes
            // from 0 to 1, and the result carries "1" and 750; an amount equal to the balance is
            // allowed and leaves 0.
            if (_balance >= tempData.Amount)
            {
                _balance -= tempData.Amount;
                _trxRef++;

                // The half-second pause happens only on success, after the balance and counter
                // have already changed.
                Thread.Sleep(500);
                return new TransactionDetailsZalmetix(TransactionDetails.SucceededStatus, _trxRef.ToString(), _balance);
            }
            else
                throw new HostTxnException("Not enough money", "", _balance);
        }

        /**
         * Performs a payment transaction with user reference data
         * along with the token.
         <param name="token">
       *         The token 
       * </param>
         <param name="cents">
       *          Amount in Euro Cents
       * </param>
         <param name="userRef">
       *          User Reference, will be set in transaction details
       * </param>
       * 
       * <returns> Transaction Details
       * </returns> 
       */

        public TransactionDetails performPaymentTxn(TokenInfo token, int cents, string userRef)
        {
            // Same rules and effects as the byte[] overload, but the TxnData is built in place, so
            // there is no XML round trip.
            var tempData = TxnData.PrepareTxn(token, cents, userRef);

            if (tempData.Amount < 1)
            {
                throw new HostTxnException("AmountName invalid. Try positive numbers.", "", tempData.Amount);
            }

            if (tempData.Amount > 100000)
            {
                throw new HostTxnException("There are limits...", "", tempData.Amount);
            }

            if (_balance >= tempData.Amount)
            {
                _balance -= tempData.Amount;
                _trxRef++;

                Thread.Sleep(500);
                return new TransactionDetailsZalmetix(TransactionDetails.SucceededStatus, _trxRef.ToString(), _balance);
            }
            else
                throw new HostTxnException("Not enough money", "", _balance);
        }

        /**
         * 
            *  Returns host account balance of the provided token
         * 
        */

        public TransactionDetails performGetBalanceTxn(TokenInfo token)
        {
            // Returns the shared balance whatever token is passed; this result has no TrxRef.
            Thread.Sleep(500);

            return new TransactionDetailsZalmetix(TransactionDetails.SucceededStatus, _balance);
        }

        /**
         * Performs Raise Balance request
         * 
        */

        public TransactionDetails performRaiseBalanceTxn(TokenInfo token, int cents)
        {
            // Unlike payments, the pause here comes before validation, so rejected requests also
            // wait; zero is accepted and leaves the balance unchanged, and no upper limit is
            // checked.
            Thread.Sleep(500);

            if (cents < 0)
                throw new HostTxnException("AmountName invalid. Try positive numbers.", "", 0);

            _balance += cents;

            return new TransactionDetailsZalmetix(TransactionDetails.SucceededStatus, _balance);
        }

        public string generateStatsReport()
        {
            return "Not implemented yet.";
        }

        #region HostProvider related code

        /**
         * 
            * Gets the transaction buffer configuration
         * 
        */

        public BufferSettings TempReturnBufferSettings()
        {
            // A fresh BufferSettings keeps every field at its default: zero limits, timeouts and
            // retry time, with BufferingEnabled false.
            return new BufferSettings();
        }

        /**
         *  Sets the transaction buffer statistics
         * 
        */

        public void TempUpdateStats(BufferStatistics statistics)
        {
        }

        #endregion

        #region TransferedData

        /// <summary>
        /// Result object returned by every operation: a status string, the new balance and, for
        /// payments only, the transaction reference; XmlSerializer writes these public fields.
        /// </summary>
        [Serializable]
        public class TransactionDetailsZalmetix : TransactionDetails
        {
            public int Balance;

            public string PaymentStatusValue;
            public string TrxRef;

            /**
             * Used by the Serilization demo host along.
             */

            public TransactionDetailsZalmetix(string paymentStatusValue)
            {
                PaymentStatusValue = paymentStatusValue;
            }

            public TransactionDetailsZalmetix(string paymentStatusValue, string trxRef, int newBalance)
            {
                PaymentStatusValue = paymentStatusValue;
                TrxRef = trxRef;
                Balance = newBalance;
            }

            public TransactionDetailsZalmetix(string paymentStatusValue, int newBalance)
            {
                PaymentStatusValue = paymentStatusValue;
                Balance = newBalance;
            }

            /// <summary>
            /// XmlSerializer needs this public parameterless constructor to rebuild the object in
            /// Deserialize.
            /// </summary>
            public TransactionDetailsZalmetix()
            {
            }

            /**
             * Returns the transaction attribute's value for the given key.
             */

            public override string GetTransactionAttribute(string key)
            {
                // Answers only StatusKey and BalanceKey; any other key, TransactionRef included,
                // throws InvalidOperationException, and a null key throws NullReferenceException.
                if (key.Equals(StatusKey))
                {
                    return PaymentStatusValue;
                }
                if (key.Equals(BalanceKey))
                {
                    return Balance.ToString();
                }
                throw new InvalidOperationException(key + " not present");
            }

            /**
             * Serialize and return the result. Only needed by host. 
             */

            public override byte[] Serialize()
            {
                byte[] b;

                // Writes all public fields as XML into memory and returns the bytes, the same
                // format Deserialize reads back.
                var xmlSerializer = new XmlSerializer(typeof (TransactionDetailsZalmetix));
                using (var ms = new MemoryStream())
                {
                    xmlSerializer.Serialize(ms, this);
                    b = ms.ToArray();
                    ms.Close();
                    return b;
                }
            }

            /**
             * Deserialize the bytes stream. Only needed by host.
             *  
             */

            public override TransactionDetails Deserialize(byte[] input)
            {
                // Null input yields null instead of an exception; the result is a new object, and
                // the current instance's fields are ignored.
                if (input == null)
                    return null;
                TransactionDetailsZalmetix r;
                var xmlSerializer = new XmlSerializer(typeof (TransactionDetailsZalmetix));
                using (var ms = new MemoryStream(input))
                {
                    r = (TransactionDetailsZalmetix) xmlSerializer.Deserialize(ms);
                    ms.Close();
                }

                return r;
            }
        }

        /// <summary>
        /// Payment request payload that prepareTxn serializes and performPaymentTxn(byte[])
        /// decodes.
        /// </summary>
        [Serializable]
        public class TxnData
        {
            public int Amount;

            /// <summary>
            /// Token is serialized with the other fields, so TokenInfo must be a type XmlSerializer
            /// can handle, or constructing the serializer throws.
            /// </summary>
            public TokenInfo Token;

            public string UserRef;

            /// <summary>
            /// Set when the request is prepared, so a later performPaymentTxn(byte[]) still sees
            /// the preparation time.
            /// </summary>
            public DateTime OriginalTxnTime;

            public static TxnData PrepareTxn(TokenInfo token, int amount, string userRef)
            {
                var ret = new TxnData();

                ret.Amount = amount;
                ret.UserRef = userRef;
                ret.Token = token;

                ret.OriginalTxnTime = DateTime.UtcNow;

                return ret;
            }

            public byte[] Serialize()
            {
                byte[] b;

                var xmlSerializer = new XmlSerializer(typeof (TxnData));
                using (var ms = new MemoryStream())
                {
                    xmlSerializer.Serialize(ms, this);
                    b = ms.ToArray();
                    ms.Close();
                    return b;
                }
            }

            /// <summary>
            /// Null input reaches new MemoryStream, which throws ArgumentNullException; this method
            /// has no null shortcut, unlike TransactionDetailsZalmetix.Deserialize.
            /// </summary>
            public static TxnData Deserialize(byte[] input)
            {
                TxnData r;
                var xmlSerializer = new XmlSerializer(typeof (TxnData));
                using (var ms = new MemoryStream(input))
                {
                    r = (TxnData) xmlSerializer.Deserialize(ms);
                    ms.Close();
                }
                return r;
            }
        }

        #endregion
    }
}
