using System.Collections.Generic;

namespace ElvoDex.Classes
{
    /// <summary>
    /// Holds one RTP status, sorts it into error groups, and maps it to a pair of texts in the
    /// active language. Element 0 is the full text. Element 1 is a shorter form, sometimes split
    /// over two lines with '\n', and is empty where no short form is defined.
    /// </summary>
    public class RTPStatusC
    {
        /// <summary>
        /// singleton for this object
        /// </summary>
        private static RTPStatusC _instance;

        /// <summary>
        /// The current status of the RTP
        /// </summary>
        private RTPStatus _status;

        /// <summary>
        /// Generate singleton
        /// </summary>
        ///<returns>instance of <Code>RTPStatusC</Code></returns>
        public static RTPStatusC Instance()
        {
            // The first call creates the shared object and later calls return the same one. Its
            // status starts as the enum default, 0, which is RTP_SUCCESS.
            return _instance ?? ( _instance = new RTPStatusC());
        }
        public static RTPStatusC Instance(RTPStatus status)
        {
            // Unlike Instance(), this makes a new, separate object on every call and never touches
            // the singleton. Setting its status leaves the singleton's status unchanged.
            RTPStatusC sc = new RTPStatusC();
            sc.setStatus(status);
            return sc;
        }

        /// <summary>
        /// Dictionary that holds all the status descriptions
        /// </summary>
        private static Dictionary<RTPStatus, string[]> _activeDictionary = LoadDictionaryStatusDutch();

        private RTPStatusC()
        {
            
        }


        private static Dictionary<RTPStatus, string[]> LoadDictionaryStatusDutch()
        {
            Dictionary<RTPStatus, string[]> de = new Dictionary<RTPStatus, string[]>();
            
            // Dictionary.Add throws ArgumentException on a repeated key, so each status may appear
            // only once. This table and the English one each have one entry for all 32 enum
            // values. A value added to the enum without an entry here falls back to the
            // unknown-code text.
            de.Add(RTPStatus.RTP_CONNECTION_RESET, new string[] { "De verbinding is hersteld", "" });
            de.Add(RTPStatus.RTP_CRC_ERROR, new string[] { "CRC fout", "" });
            de.Add(RTPStatus.RTP_CRYPT_ERROR, new string[] { "Cryptografische fout", "" });
            de.Add(RTPStatus.RTP_ERROR, new string[] { "Algemene fout", "" });
            de.Add(RTPStatus.RTP_LOCK_ERROR, new string[] { "Lock fout", "" });
            de.Add(RTPStatus.RTP_MSG_CARDFOUND, new string[] { "Kaart gevonden", "Kaart gevonden" });
            de.Add(RTPStatus.RTP_MSG_ERROR, new string[] { "Terminal fout", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_API, new string[] { "API fout", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_CANCELED, new string[] { "Geannuleerd", "Geannuleerd" });
            de.Add(RTPStatus.RTP_MSG_ERR_CRC, new string[] { "CRC fout op de terminal", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_ENC, new string[] { "Encryptie fout", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_FAIL, new string[] { "Niet gelukt", "Niet gelukt" });
            de.Add(RTPStatus.RTP_MSG_ERR_HDR, new string[] { "Onverwachte fout in de header", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_INC, new string[] { "Response is incompleet", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_INVALIDAMOUNT, new string[] { "Ongeldig bedrag", "Ongeldig bedrag" });
            de.Add(RTPStatus.RTP_MSG_ERR_INV_CARD, new string[] { "Onleesbare kaart", "Onleesbare kaart" });
            de.Add(RTPStatus.RTP_MSG_ERR_INV_STATE, new string[] { "Terminal niet gereed", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_LEN, new string[] { "Berichtlengte onjuist", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_MSG, new string[] { "Fout in het bericht", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_NOK, new string[] { "Niet gelukt", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_NOSAM, new string[] { "Geen SAM aanwezig", "Geen SAM\naanwezig"});
            de.Add(RTPStatus.RTP_MSG_ERR_NOTAG, new string[] { "Geen kaart gevonden", "Geen kaart\ngevonden" });
            de.Add(RTPStatus.RTP_MSG_ERR_PAR, new string[] { "Parameter Error", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_SUB, new string[] { "Subcommando niet beschikbaar", ""});
            de.Add(RTPStatus.RTP_MSG_ERR_TIM, new string[] { "Geen kaart gevonden", "Geen kaart\ngevonden" });
            de.Add(RTPStatus.RTP_MSG_PAYBUF, new string[] { "Betaling is gebufferd", "Betaling is\ngebufferd"});
            de.Add(RTPStatus.RTP_MSG_PAYFAIL, new string[] { "Betaling is mislukt", "Betaling mislukt" });
            de.Add(RTPStatus.RTP_MSG_PAYOK, new string[] { "Betaald ", "Betaald" });
            de.Add(RTPStatus.RTP_MSG_SCANCARD, new string[] { "Kaart scannen gestart ", "Kaart scan gestart" });
            de.Add(RTPStatus.RTP_MSG_TRANSACTION, new string[] { "Transactie is gestart", "In behandeling" });
            de.Add(RTPStatus.RTP_SUCCESS, new string[] { "OK ", "OK" });
            de.Add(RTPStatus.RTP_TIMEOUT, new string[] { "Timeout ", "" });


            return de;
        }

        /// <summary>
        /// Same keys as the Dutch table. Some short forms differ in whether they are empty, for
        /// example RTP_SUCCESS.
        /// </summary>
        private static Dictionary<RTPStatus, string[]> LoadDictionaryStatusEnglish()
        {
            Dictionary<RTPStatus, string[]> de = new Dictionary<RTPStatus, string[]>();

            de.Add(RTPStatus.RTP_CONNECTION_RESET, new string[] { "Connection is reset", "" });
            de.Add(RTPStatus.RTP_CRC_ERROR, new string[] { "CRC error", "" });
            de.Add(RTPStatus.RTP_CRYPT_ERROR, new string[] { "Cryptografical error", "" });
            de.Add(RTPStatus.RTP_ERROR, new string[] { "protocol error", "" });
            de.Add(RTPStatus.RTP_LOCK_ERROR, new string[] { "lock error", "" });
            de.Add(RTPStatus.RTP_MSG_CARDFOUND, new string[] { "Card found", "Card found" });
            de.Add(RTPStatus.RTP_MSG_ERROR, new string[] { "Error on terminal", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_API, new string[] { "Error in API", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_CANCELED, new string[] { "Canceled", "Canceled" });
            de.Add(RTPStatus.RTP_MSG_ERR_CRC, new string[] { "CRC error on terminal", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_ENC, new string[] { "Encryption error", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_FAIL, new string[] { "Failed", "Failed" });
            de.Add(RTPStatus.RTP_MSG_ERR_HDR, new string[] { "Message header error", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_INC, new string[] { "Incomplete response", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_INVALIDAMOUNT, new string[] { "Invalid amount", "Invalid amount" });
            de.Add(RTPStatus.RTP_MSG_ERR_INV_CARD, new string[] { "Unreadable card", "Unreadable card" });
            de.Add(RTPStatus.RTP_MSG_ERR_INV_STATE, new string[] { "Invalid state", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_LEN, new string[] { "Message length error", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_MSG, new string[] { "Message error", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_NOK, new string[] { "Operation failed", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_NOSAM, new string[] { "No SAM present", "No SAM\npresent" });
            de.Add(RTPStatus.RTP_MSG_ERR_NOTAG, new string[] { "No card present", "No card present" });
            de.Add(RTPStatus.RTP_MSG_ERR_PAR, new string[] { "Parameter error", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_SUB, new string[] { "Subcommand not available", "" });
            de.Add(RTPStatus.RTP_MSG_ERR_TIM, new string[] { "No card found", "No card found" });
            de.Add(RTPStatus.RTP_MSG_PAYBUF, new string[] { "Payment buffered", "Payment buffered" });
            de.Add(RTPStatus.RTP_MSG_PAYFAIL, new string[] { "Payment failed", "Payment failed" });
            de.Add(RTPStatus.RTP_MSG_PAYOK, new string[] { "Payment OK ", "Payment OK" });
            de.Add(RTPStatus.RTP_MSG_SCANCARD, new string[] { "Card scanning has started", "Scanning" });
            de.Add(RTPStatus.RTP_MSG_TRANSACTION, new string[] { "Transaction in progress", "In progress" });
            de.Add(RTPStatus.RTP_SUCCESS, new string[] { "OK", "" });
            de.Add(RTPStatus.RTP_TIMEOUT, new string[] { "Time out", "" });


            return de;
        }

        /// <summary>
        /// Switch to another language
        /// </summary>
        /// <param name="language">language to use, Dutch unless English is chosen</param>
        public void ChangeLanguage(stringContent.Language language)
        {
            switch (language)
            {
                case stringContent.Language.ENGLISH:
                    // The text table is static, so calling this on any instance switches the
                    // language for every instance, including ones made by Instance(status). Each
                    // call builds a fresh dictionary. Arrays handed out earlier keep the previous
                    // language's text.
                    _activeDictionary = LoadDictionaryStatusEnglish();
                    break;
                default:
                    // Any language other than ENGLISH, including values added to the enum later,
                    // selects Dutch.
                    _activeDictionary = LoadDictionaryStatusDutch();
                    break;
            }
        }
        /// <summary>
        /// The current status
        /// </summary>
        /// <returns>the current status of the RTP</returns>
        public RTPStatus getStatus()
        {
            return _status;
        }

        public void setStatus(RTPStatus nativeId)
        {
            // Any value is stored as given, including integers cast to the enum that match no
            // named member. For those, every is...Error check returns false.
            _status = nativeId;
        }

        /// <summary>
        /// If the status is cancelled
        /// </summary>
        /// <returns>true when the RTP operation was cancelled</returns>
        public bool isCancelledError()
        {
            switch (_status)
            {
                // RTP_MSG_ERR_CANCELED is matched only here. None of the other checks return true
                // for it.
                case RTPStatus.RTP_MSG_ERR_CANCELED:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// If the device had a connection error
        /// </summary>
        /// <returns>true whith a connection error</returns>
        public bool isConnectionError()
        {
            // Only transport-level failures count here. RTP_TIMEOUT is reported separately by
            // isTimeoutError, and RTP_MSG_ERR_CRC is grouped with the device errors.
            switch (_status)
            {
                case RTPStatus.RTP_CONNECTION_RESET:
                case RTPStatus.RTP_CRYPT_ERROR:
                case RTPStatus.RTP_CRC_ERROR:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// If the status is a error in the lib
        /// </summary>
        /// <returns>true whith a error in the lib</returns>
        public bool isLibError()
        {
            switch (_status)
            {
                case RTPStatus.RTP_ERROR:
                case RTPStatus.RTP_LOCK_ERROR:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// If the status is a timeout
        /// </summary>
        /// <returns>true when the RTP has a timeout</returns>
        public bool isTimeoutError()
        {
            switch (_status)
            {
                case RTPStatus.RTP_TIMEOUT:
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// If the status is a device error
        /// </summary>
        /// <returns>true when the RTP has a device error</returns>
        public bool isDeviceError()
        {
            switch (_status)
            {
                case RTPStatus.RTP_MSG_ERROR:
                case RTPStatus.RTP_MSG_ERR_NOK:
                case RTPStatus.RTP_MSG_ERR_ENC:
                case RTPStatus.RTP_MSG_ERR_HDR:
                case RTPStatus.RTP_MSG_ERR_PAR:
                case RTPStatus.RTP_MSG_ERR_CRC:
                case RTPStatus.RTP_MSG_ERR_MSG:
                case RTPStatus.RTP_MSG_ERR_LEN:
                case RTPStatus.RTP_MSG_ERR_API:
                case RTPStatus.RTP_MSG_ERR_SUB:
                case RTPStatus.RTP_MSG_ERR_INC:
                // RTP_MSG_ERR_TIM is a device error, not a timeout. isTimeoutError only matches
                // RTP_TIMEOUT.
                case RTPStatus.RTP_MSG_ERR_TIM:
                case RTPStatus.RTP_MSG_ERR_INV_STATE:
                case RTPStatus.RTP_MSG_ERR_FAIL:
                case RTPStatus.RTP_MSG_ERR_INV_CARD:
                case RTPStatus.RTP_MSG_ERR_INVALIDAMOUNT:
                // Every RTP_MSG_ value except RTP_MSG_ERR_CANCELED returns true here. That
                // includes progress and success values such as RTP_MSG_SCANCARD,
                // RTP_MSG_CARDFOUND, RTP_MSG_TRANSACTION and RTP_MSG_PAYOK, so a true result does
                // not by itself mean the operation failed.
                case RTPStatus.RTP_MSG_SCANCARD:
                case RTPStatus.RTP_MSG_ERR_NOSAM:
                case RTPStatus.RTP_MSG_CARDFOUND:
                case RTPStatus.RTP_MSG_ERR_NOTAG:
                case RTPStatus.RTP_MSG_TRANSACTION:
                case RTPStatus.RTP_MSG_PAYOK:
                case RTPStatus.RTP_MSG_PAYBUF:
                case RTPStatus.RTP_MSG_PAYFAIL:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Get the description of the current status
        /// </summary>
        public string[] getStatusString()
        {
            string[] ret;
            
            if (_activeDictionary.TryGetValue(_status, out ret))
            {
                // The array returned is the one stored in the table, not a copy. Changing its
                // elements changes the text every later caller gets until the language is
                // reloaded.
                return ret;
            }
            else
            {
                // A status with no entry, such as an integer cast outside 0..31, gets this English
                // text whatever the active language is. A new array is made on each call.
                return new string[] { "Unknown error code", "" };
            }
        }
        
        public string[] getStatusString(RTPStatus status)
        {
            // This overwrites this instance's status as a side effect. On the shared singleton,
            // later getStatus and is...Error calls then report the status passed here.
            setStatus(status);
            return getStatusString();
        }

        /// <summary>
        /// The numbers are explicit, and the text tables and checks key on these members.
        /// RTP_SUCCESS makes every is...Error check return false.
        /// </summary>
        public enum RTPStatus
        {
            /// <summary>
            /// RTP, operation successful
            /// </summary>
            RTP_SUCCESS = 0,

            /// <summary>
            /// RTP, general error
            /// </summary>
            RTP_ERROR = 1,

            /// <summary>
            /// RTP, timeout
            /// </summary>
            RTP_TIMEOUT = 2,
            /// <summary>
            /// RTP, connection was reset
            /// </summary>
            RTP_CONNECTION_RESET = 3,

            /// <summary>
            /// RTP, cryptography error
            /// </summary>
            RTP_CRYPT_ERROR = 4,

            /// <summary>
            /// RTP, CRC error
            /// </summary>
            RTP_CRC_ERROR = 5,

            /// <summary>
            /// RTP, failed to lock
            /// </summary>
            RTP_LOCK_ERROR = 6,

            /// <summary>
            /// RTP, general error on message
            /// </summary>
            RTP_MSG_ERROR = 7,

            /// <summary>
            /// RTP, NOK
            /// </summary>
            RTP_MSG_ERR_NOK = 8,

            /// <summary>
            /// RTP, Encryption error
            /// </summary>
            RTP_MSG_ERR_ENC = 9,

            /// <summary>
            /// RTP, Header error
            /// </summary>
            RTP_MSG_ERR_HDR = 10,

            /// <summary>
            /// RTP, Parameter error
            /// </summary>
            RTP_MSG_ERR_PAR = 11,

            /// <summary>
            /// RTP, CRC error
            /// </summary>
            RTP_MSG_ERR_CRC = 12,

            /// <summary>
            /// RTP, Message error
            /// </summary>
            RTP_MSG_ERR_MSG = 13,

            /// <summary>
            /// RTP, message length error
            /// </summary>
            RTP_MSG_ERR_LEN = 14,

            /// <summary>
            /// RTP, API error
            /// </summary>
            RTP_MSG_ERR_API = 15,

            /// <summary>
            /// RTP, Subcommand error
            /// </summary>
            RTP_MSG_ERR_SUB = 16,

            /// <summary>
            /// RTP, Incomplete
            /// </summary>
            RTP_MSG_ERR_INC = 17,

            /// <summary>
            /// RTP, Timeout
            /// </summary>
            RTP_MSG_ERR_TIM = 18,

            /// <summary>
            /// RTP, Invalid state
            /// </summary>
            RTP_MSG_ERR_INV_STATE = 19,

            /// <summary>
            /// RTP, Fail
            /// </summary>
            RTP_MSG_ERR_FAIL = 20,

            /// <summary>
            /// RTP, Invalid card
            /// </summary>
            RTP_MSG_ERR_INV_CARD = 21,

            /// <summary>
            /// RTP, cancelled
            /// </summary>
            RTP_MSG_ERR_CANCELED = 22,

            /// <summary>
            /// RTP, Invalid amount
            /// </summary>
            RTP_MSG_ERR_INVALIDAMOUNT = 23,

            /// <summary>
            /// Kaart scannen gestart.
            /// </summary>
            RTP_MSG_SCANCARD = 24,

            /// <summary>
            /// Geen SAM aanwezig.
            /// </summary>
            RTP_MSG_ERR_NOSAM = 25,

            /// <summary>
            /// Kaart gevonden.
            /// </summary>
            RTP_MSG_CARDFOUND = 26,

            /// <summary>
            /// Geen kaart gevonden.
            /// </summary>
            RTP_MSG_ERR_NOTAG = 27,

            /// <summary>
            /// Transactie is gestart.
            /// </summary>
            RTP_MSG_TRANSACTION = 28,

            /// <summary>
            /// Betaald
            /// </summary>
            RTP_MSG_PAYOK = 29,

            /// <summary>
            /// Betaling is gebufferd
            /// </summary>
            RTP_MSG_PAYBUF = 30,

            /// <summary>
            /// Betaling is mislukt.
            /// </summary>
            RTP_MSG_PAYFAIL = 31
        }


    }
}
