using System;
using System.IO;
using System.Xml.Serialization;
using ElvoDex;

namespace Zalmetix.Payment.Classes
{
    /// <summary>
    /// XmlSerializer writes the public read/write properties and public fields, and needs the
    /// implicit parameterless constructor. [Serializable] has no effect on that.
    /// </summary>
    [Serializable]
    public class PaymentEntry
    {
        private int _aid;
        /// <summary>
        /// Amount is in cents, stored as a signed int.
        /// </summary>
        private int _amount;
        private int _attemptsPassed;
        private int _attemptsPassedNetwork;
        /// <summary>
        /// Guid.Empty until it is set; nothing in this class assigns it.
        /// </summary>
        private Guid _guid;
        private int _maxAttempts;
        private int _maxAttemptsNetwork;
        private PaymentTask _paymentTask;
        private int[] _resultCode;
        private string[] _resultMessage;

        private string[] _detailedMessage;

        /// <summary>
        /// XmlSerializer writes byte arrays as base64 text.
        /// </summary>
        private byte[] _serializedAppData;
        private byte[] _serializedToken;
        private byte[] _serializedTrxDetails;
        private PaymentStatus _status;
        private DateTime[] _timestamp;

        /// <summary>
        ///     Amount of cents to charge or raise.
        /// </summary>
        public int Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        /// <summary>
        ///     Status of Txn
        /// </summary>
        public PaymentStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        ///     Time of Status Entry
        /// </summary>
        public DateTime[] Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        /// <summary>
        ///     Result Code from Server
        /// </summary>
        public int[] ResultCode
        {
            get { return _resultCode; }
            set { _resultCode = value; }
        }

        /// <summary>
        ///     Error Message if Txn failed
        /// </summary>
        public string[] ResultMessage
        {
            get { return _resultMessage; }
            set { _resultMessage = value; }
        }

        /// <summary>
        /// Additional detailed error message
        /// </summary>
        public string[] DetailedMessage {
            get { return _detailedMessage; }
            set { _detailedMessage = value; }
        }

        /// <summary>
        ///     Type of Payment use enum PaymentTask
        /// </summary>
        public PaymentTask PaymentTask
        {
            get { return _paymentTask; }
            set { _paymentTask = value; }
        }

        /// <summary>
        ///     Maximum attempts doing the same task
        /// </summary>
        public int MaxAttempts
        {
            get { return _maxAttempts; }
            set { _maxAttempts = value; }
        }

        /// <summary>
        ///     Maximum attempts if internet is down
        /// </summary>
        public int MaxAttemptsNetwork
        {
            get { return _maxAttemptsNetwork; }
            set { _maxAttemptsNetwork = value; }
        }

        /// <summary>
        ///     Attempts executed properly
        /// </summary>
        public int AttemptsPassed
        {
            get { return _attemptsPassed; }
            set { _attemptsPassed = value; }
        }

        /// <summary>
        ///     Attempts passed because Internet connection down
        /// </summary>
        public int AttemptsPassedNetwork
        {
            get { return _attemptsPassedNetwork; }
            set { _attemptsPassedNetwork = value; }
        }

        /// <summary>
        ///     Application Identifier
        /// </summary>
        public int AID
        {
            get { return _aid; }
            set { _aid = value; }
        }

        /// <summary>
        ///     Use token.Serialize() to generate this data
        /// </summary>
        public byte[] SerializedToken
        {
            get { return _serializedToken; }
            set { _serializedToken = value; }
        }

        /// <summary>
        ///     Application specific data
        /// </summary>
        public byte[] SerializedAppData
        {
            get { return _serializedAppData; }
            set { _serializedAppData = value; }
        }

        /// <summary>
        /// Not written to XML, so it is null after Deserialize. Only SerializedTrxDetails carries
        /// the transaction details through a round trip.
        /// </summary>
        [XmlIgnore]
        public TransactionDetails TxnDetailsBase;

        /// <summary>
        ///     Use trx.Serialize() to generate this data
        /// </summary>
        public byte[] SerializedTrxDetails
        {
            get { return _serializedTrxDetails; }
            set { _serializedTrxDetails = value; }
        }

        /// <summary>
        ///     Unique identifier for PaymentEntries
        /// </summary>
        public Guid GUID
        {
            get { return _guid; }
            set { _guid = value; }
        }

        /// <summary>
        ///     Serializes the given Object into a XML Stream.
        /// </summary>
        public byte[] Serialize()
        {
            byte[] b;

            // The XmlSerializer(Type) constructor reuses its generated serializer, so building one
            // per call does not regenerate code.
            var xmlSerializer = new XmlSerializer(typeof (PaymentEntry));
            using (var ms = new MemoryStream())
            {
                xmlSerializer.Serialize(ms, this);
                // ToArray copies only the bytes written, not the stream's spare capacity.
                b = ms.ToArray();
                ms.Close();
                return b;
            }
        }

        /// <summary>
        ///     Deserializes the given Array of bytes.
        /// </summary>
        /// <param name="input">
        ///     The input.
        /// </param>
        /// <returns>
        ///     An Object.
        /// </returns>
        public static PaymentEntry Deserialize(byte[] input)
        {
            // A null input gives null. Empty or malformed XML makes Deserialize throw
            // InvalidOperationException instead.
            if (input == null)
                return null;
            PaymentEntry r;
            var xmlSerializer = new XmlSerializer(typeof (PaymentEntry));
            using (var ms = new MemoryStream(input))
            {
                r = (PaymentEntry) xmlSerializer.Deserialize(ms);
                ms.Close();
            }
            return r;
        }
    }
}
