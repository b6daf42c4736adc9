using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ElvoDex.Classes
{
    /// <summary>Stores the transaction details from the last payment received from Zalmetix.
    /// Serializable so an instance of the object can be transmitted.</summary>
    [Serializable]
    public class TransactionDetailsBuffered : TransactionDetails
    {
        /// <summary>Holds the status of the last transaction.</summary>
        public string PaymentStatusValue;

        /// <summary>Holds the transaction reference pointer.</summary>
        public string TrxRef;

        /// <summary>Holds the balance.</summary>
        public int Balance;

        /// <summary>Constructor of the transaction details list</summary>
        /// <param name="paymentStatusValue">the status value from the last transaction</param>
        /// <param name="trxRef">the transaction pointer from the last transaction</param>
        public TransactionDetailsBuffered(string paymentStatusValue, string trxRef)
        {
            // Balance keeps its default of 0 with this constructor.
            PaymentStatusValue = paymentStatusValue;
            TrxRef = trxRef;
        }

        /// <summary>Constructor of the transaction details list</summary>
        /// <param name="paymentStatusValue">The status value from the last transaction.</param>
        /// <param name="trxRef">the transaction pointer from the last transaction</param>
        /// <param name="newBalance">the new balance value from the last transaction (after deb/credit)</param>
        public TransactionDetailsBuffered(string paymentStatusValue, string trxRef, int newBalance)
        {
            PaymentStatusValue = paymentStatusValue;
            TrxRef = trxRef;
            Balance = newBalance;
        }

        /// <summary>Constructor of the transaction details list</summary>
        /// <param name="paymentStatusValue">the status value from the last transaction</param>
        /// <param name="newBalance">the new balance value from the last transaction (after deb/credit)</param>
        public TransactionDetailsBuffered(string paymentStatusValue, int newBalance)
        {
            // TrxRef stays null with this constructor.
            PaymentStatusValue = paymentStatusValue;
            Balance = newBalance;
        }

        /// <summary>Constructor of the transaction details list</summary>
        public TransactionDetailsBuffered()
        {
        }

        /// <summary>Gets the transactiondetail's specified attribute.</summary>
        /// <param name="key">the key of the attribute</param>
        /// <returns>the value of the attribute</returns>
        /// <exception cref="System.InvalidOperationException">When a node with the specified key does not exist.</exception>
        public override string GetTransactionAttribute(string key)
        {
            // A null key throws NullReferenceException here, before the "not present"
            // InvalidOperationException can be reached.
            if (key.Equals(StatusKey))
            {
                return PaymentStatusValue;
            }

            if (key.Equals(BalanceKey))
            {
                // Balance is 0 when the instance was built without a balance, so this returns "0"
                // rather than failing.
                return Balance.ToString();
            }

            if (key.Equals(TransactionRef))
            {
                // TrxRef is null when the instance was built with the status-and-balance
                // constructor.
                return TrxRef;
            }

            throw new InvalidOperationException(key + " not present");
        }

        public override byte[] Serialize()
        {
            byte[] result;
            XmlSerializer xd = new XmlSerializer(typeof(TransactionDetailsBuffered));
            using (var ms = new MemoryStream())
            {
                xd.Serialize(ms, this);
                result = ms.ToArray();
                ms.Close();
            }
            return result;
        }

        public override TransactionDetails Deserialize(byte[] input)
        {
            // A null input yields null rather than an exception; an empty or malformed array still
            // throws.
            if (input == null) return null;
            TransactionDetailsBuffered result;
            // XmlSerializer needs the public parameterless constructor to rebuild the object, and
            // it restores only public fields such as PaymentStatusValue, TrxRef and Balance.
            XmlSerializer xd = new XmlSerializer(typeof(TransactionDetailsBuffered));
            using (var ms = new MemoryStream(input))
            {
                // DTDs are rejected with an XmlException and no resolver is set, so external
                // entities in the input bytes are never fetched or expanded.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = XmlReader.Create(ms, settings))
                {
                    result = (TransactionDetailsBuffered)xd.Deserialize(reader);
                }
                ms.Close();
            }
            return result;
        }

    }

   
}
