using System.Linq;
using System.Runtime.InteropServices;

namespace ElvoDex.Classes
{
    /// <summary>
    /// Interface for an RTP device
    /// </summary>
    public interface IRTPDevice
    {
        /// <summary>
        /// Calls the echo function of the RTP
        /// </summary>
        /// <param name="input">string to echo</param>
        /// <param name="output">enchoed string</param>
        /// <returns>status of the RTP</returns>
        int echo(string input, out string output);

        /// <summary>
        /// Starts Scanning for a card
        /// </summary>
        /// <param name="cardType">Card type</param>
        /// <param name="antenna">The antenna to use</param>
        /// <param name="timeout">The timeout for the scanning</param>
        void scanCard(ZalmetixRTPNative.RTPCardType cardType, RTPDevice.Antenna antenna, int timeout);

        /// <summary>
        /// Waits for a respone of a cardscan.
        /// </summary>
        void waitForCardResponse(int timeout, out byte ucType);

        /// <summary>
        /// Cancels a scanning for a card
        /// </summary>
        void cancelCardScan();

        /// <summary>
        /// Used for (direct) sending a command to the PICC
        /// </summary>
        /// <param name="sendBuffer">The device command</param>
        /// <param name="recvBuffer">The device response</param>
        void exchangePICCAPDU(byte[] sendBuffer, out byte[] recvBuffer);

        /// <summary>
        /// Used for (direct) sending a command to the SAM
        /// </summary>
        /// <param name="sendBuffer">The device command</param>
        /// <param name="recvBuffer">The device response</param>
        void exchangeSAMAPDU(int samSlotID, byte[] sendBuffer, out byte[] recvBuffer);

        /// <summary>
        /// Get token information from the device
        /// </summary>
        /// <param name="aid">acceptant ID</param>
        void getToken(int aid, int timeout);

        /// <summary>
        /// Waits for a respone of a token retrival.
        /// </summary>
        /// <returns>Returns the tokeninfo retreived</returns>
        TokenInfo waitForTokenResponse(int timeout);

        /// <summary>
        /// Executes a payment
        /// </summary>
        /// <param name="aid">acceptant ID</param>
        /// <param name="userRef">Reference shown on the paytercard</param>
        /// <param name="cents">Amount of cents</param>
        /// <param name="timeout">timeout in ms</param>
        void doPayment(int aid, string userRef, uint cents, int timeout);

        /// <summary>
        /// Waits for a response of a payment
        /// </summary>
        /// <param name="timeout">timeout in ms</param>
        void waitForPaymentResponse(int timeout);

        /// <summary>
        /// Resets the payment
        /// </summary>
        /// <param name="aid">acceptant ID</param>
        void resetPayment(int aid);

        /// <summary>
        /// Shows message on the chosen display.
        /// </summary>
        void setMessage(RTPDevice.Display lcd, string message);

        void clrDisplay(RTPDevice.Display lcd);

        void setBuzzer(ZalmetixRTPNative.RTPBuzzerPattern[] pattern);

        void setLed(ZalmetixRTPNative.RTPLedPattern[] pattern);

        string getSettings(int aid);

        void setSettings(string settingsXml);

        string RTPgetVersion();

        InfoTypeA RTPgetCardInfoTypeA();

        InfoTypeB RTPgetCardInfoTypeB();

        void RTPPowerOnSAM(int samSlotID, int samVoltage, out byte[] historicalChars);

        void RTPPowerOffSAM(int samSlotID);

        /// <summary>
        /// RTPDevice clears its handle after a successful restart, so a new connection has to be
        /// opened before further calls.
        /// </summary>
        void restart(bool noConfirm, bool tmsAfterRestart);

        /// <summary>
        /// With fast set, some trace entries can be missing.
        /// </summary>
        void setTracing(System.Diagnostics.TraceLevel traceLevel, bool fast = false);

        /// <summary>
        /// RTPDevice throws RTPConnectionException if the connection is already closed.
        /// </summary>
        void close();

        /// <summary>
        /// RTPDevice passes this on to RTPStatusC.Instance(), which supplies status and exception
        /// texts.
        /// </summary>
        void setLanguage(stringContent.Language language);

    }

    /// <summary>
    /// Filled from native memory by Marshal.PtrToStructure. Field order and fixed array sizes must
    /// match the native structure, or later fields are read from the wrong offsets.
    /// </summary>
    public struct RTPInfoTypeA
    {
        public byte ucSENS_RES_MSB;
        public byte ucSENS_RES_LSB;
        public byte ucSEL_RES;
        /// <summary>
        /// Number of valid bytes at the start of acNFCID1. InfoTypeA's copy throws if it exceeds
        /// 12.
        /// </summary>
        public byte ucNFCIDLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12/*PICC_TYPEA_NFCUID_MAX*/, ArraySubType = UnmanagedType.I1)]
        public byte[] acNFCID1;
        /// <summary>
        /// Number of valid bytes in acATS. As a byte it is at most 255, the array size.
        /// </summary>
        public byte ucATSLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255, ArraySubType = UnmanagedType.I1)]
        public byte[] acATS;
    };

    /// <summary>
    /// Same layout rule as RTPInfoTypeA. There is no length field for acATQB, so all 12 bytes are
    /// taken.
    /// </summary>
    public struct RTPInfoTypeB
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12/*PICC_TYPEB_NFCUID_MAX*/, ArraySubType = UnmanagedType.I1)]
        public byte[] acATQB;

        /// <summary>
        /// Number of valid bytes in acATTRIB. As a byte it is at most 255, under the 256-byte
        /// array.
        /// </summary>
        public byte ucATTRIBLength;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.I1)]
        public byte[] acATTRIB;
    };
}
