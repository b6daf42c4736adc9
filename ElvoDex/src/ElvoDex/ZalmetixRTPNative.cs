/*
 * Declares the P/Invoke surface of a native RTP device library. An open call over serial, USB or
 * TCP/IP returns an IntPtr handle, and every later call except RTPlistUSB and RTPsetDebugLevel
 * takes that handle. Card scanning and token or payment requests each have a matching wait
 * function that takes a timeout. Calls that exchange data pass IntPtr buffers, so the caller
 * allocates, sizes and frees that unmanaged memory.
 */
using ElvoDex.Classes;
using System;
using System.Runtime.InteropServices;

namespace ElvoDex
{
    public class ZalmetixRTPNative
    {
        /// <summary>
        /// The library is loaded by name on the first call to any extern below. If it cannot be
        /// found, that call throws DllNotFoundException rather than returning a status.
        /// </summary>
        private const string dll = "ZalmetixRTP.dll";

        public const string INVALID_HANDLE = null;

        //RTP AID definitions
        [Obsolete("Use RTPDevice.AID")]
        public const int RTP_AID_TERMINAL = 0x0;
        [Obsolete("Use RTPDevice.AID")]
        public const int RTP_AID_PING2 = 0x601;
        [Obsolete("Use RTPDevice.AID")]
        public const int RTP_AID_MTIX = 0x701;

        //RTP static definitions
        [Obsolete("Use RTPDevice.Display")]
        public const int RTP_LCD_CUST = 0;
        [Obsolete("Use RTPDevice.Display")]
        public const int RTP_LCD_RTLR = 1;
        [Obsolete("Use RTPDevice.Antenna")]
        public const int ANTENNA_CUSTOMER = 1;
        [Obsolete("Use RTPDevice.Antenna")]
        public const int ANTENNA_MERCHANT = 2;

        /// <summary>
        /// These bounds are not enforced by the declarations here, so callers of RTPsetBuzzer and
        /// RTPsetLed must check the array length themselves.
        /// </summary>
        public const int MAX_BUZZER_PATTERNS = 10;
        public const int MAX_LED_PATTERNS = 10;

        /// <summary>
        /// USB device descriptor as listed by RTPlistUSB, a linked list ended by a null next
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RTPUsbDescNative
        {
            /// <summary>
            /// Each ByValArray field is laid out inline as exactly 64 bytes. Turning one into text
            /// is left to the caller, who must decode it and drop any padding.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] manufacturer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] productName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] serialNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] canonicalId;
            /// <summary>
            /// To walk the list, read each node with Marshal.PtrToStructure and follow next until
            /// it equals IntPtr.Zero.
            /// </summary>
            public IntPtr next;
        }

        /// <summary>
        /// Token as answered by RTPwaitForTokenResponse
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RTPTokenInfo
        {
            /// <summary>
            /// Each fixed array is paired with a length field, and only that many leading bytes are
            /// meaningful. The arrays can hold at most 10, 16 and 32 bytes respectively.
            /// </summary>
            public int UIDLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] UID;
            public int tokenLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] token;
            public int tokenVersion;
            public int extraLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] extraInfo;
        }

        /// <summary>
        /// Strings marshal as ANSI (LPStr). The returned IntPtr is the handle for all later calls
        /// and should be compared with IntPtr.Zero before use.
        /// </summary>
        [DllImport(dll)]
        public static extern IntPtr RTPopenSerial([In, MarshalAs(UnmanagedType.LPStr)] string portname, int baudrate);

        [DllImport(dll)]
        public static extern IntPtr RTPlistUSB();

        [DllImport(dll)]
        public static extern IntPtr RTPopenUSB([In, MarshalAs(UnmanagedType.LPStr)] string canonical);

        [DllImport(dll)]
        public static extern IntPtr RTPopenTCPIP([In, MarshalAs(UnmanagedType.LPStr)] string hostname, ushort port);

        /// <summary>
        /// After this call the handle should not be passed to any other function here.
        /// </summary>
        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPclose(IntPtr handle);

        /// <summary>
        /// outputLen is passed by ref so the native side can write a length back. The caller must
        /// supply an output buffer at least as large as the value passed in.
        /// </summary>
        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPecho(IntPtr handle, IntPtr input, int inputLen, IntPtr output, ref int outputLen);

        //=============================================================================================
        //RTP-CARD PROXY
        //=============================================================================================
        public enum RTPCardType
        {
            /// <summary>
            /// The numeric values must match the native side exactly. RTPwaitForCardResponse
            /// reports the type as a plain int, which can be cast back to this enum.
            /// </summary>
            NO_CARD = 0,
            UNKNOWN = 1,
            MIFARE = 2,
            GEN_TypeA = 3,
            GEN_TypeB = 4,
            ISO14443_4_COMP_TypeA = 5,
            ISO14443_4_COMP_TypeB = 6,
            Felica = 7,
            Jewel = 8,
            DEP = 9
        }

        /// <summary>
        /// The antenna byte takes the antenna numbers above, 1 for customer and 2 for merchant.
        /// </summary>
        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPscanCard(IntPtr handle, RTPCardType cardType, byte antenna, int timeout);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPwaitForCardResponse(IntPtr handle, ref int type, int timeout);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPcancelCardScan(IntPtr handle);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPexchangePICCAPDU(IntPtr handle, IntPtr sendBuffer, int sendLen, IntPtr recvBuffer, ref int recvLen);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPexchangeSAMAPDU(IntPtr handle, int cardHandle, IntPtr sendBuffer, int sendLen, IntPtr recvBuffer, ref int recvLen);

        //=============================================================================================
        //RTP-PAYMENT PROXY
        //=============================================================================================
        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPgetToken(IntPtr handle, int aid, int timeout);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPwaitForTokenResponse(IntPtr handle, ref RTPTokenInfo tokenInfo, int timeout);

        /// <summary>
        /// The amount is in unsigned cents, so 12.50 is passed as 1250 and negative amounts cannot
        /// be expressed. userRef points to caller-owned unmanaged memory.
        /// </summary>
        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPdoPayment(IntPtr handle, int aid, IntPtr userRef, UInt32 cents, int timeout);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPwaitForPaymentResponse(IntPtr handle, int timeout);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPresetPayment(IntPtr handle, int aid);

        /// <summary>
        /// msg must point to unmanaged text, for example from Marshal.StringToHGlobalAnsi, which
        /// the caller frees after the call returns.
        /// </summary>
        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPsetMessage(IntPtr handle, int lcd, IntPtr msg);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPclrDisplay(IntPtr handle, int lcd);

        /// <summary>
        /// Without a StructLayout attribute a C# struct is still laid out sequentially, so each
        /// element marshals as two consecutive uints, 8 bytes in total.
        /// </summary>
        public struct RTPBuzzerPattern
        {
            public uint frequency;
            public uint duration;

            public RTPBuzzerPattern(uint freq, uint dur)
            {
                this.frequency = freq;
                this.duration = dur;
            }
        }

        /// <summary>
        /// patternLen is passed separately from the array and should equal its length.
        /// </summary>
        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPsetBuzzer(IntPtr handle, RTPBuzzerPattern[] buzPattern, int patternLen);

        public struct RTPLedPattern
        {
            public uint pattern;
            public uint duration;

            public RTPLedPattern(uint patt, uint dur)
            {
                this.pattern = patt;
                this.duration = dur;
            }
        }

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPsetLed(IntPtr handle, RTPLedPattern[] ledPattern, int patternLen);

        /// <summary>
        /// maxLen is the capacity of the caller's buffer, which receives the XML.
        /// </summary>
        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPgetSettings(IntPtr handle, int aid, IntPtr xmlsettingsXML, int maxLen);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPsetSettings(IntPtr handle, IntPtr settingsXML);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPgetVersion(IntPtr handle, IntPtr versionXML, int maxLen);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPgetCardInfoTypeA(IntPtr handle, IntPtr typeAInfo, int maxLen);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPgetCardInfoTypeB(IntPtr handle, IntPtr typeBInfo, int maxLen);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPpowerOnSAM(IntPtr handle, int samSlotID, int samVoltage, IntPtr histCharBuffer, ref int histCharLen);

        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPpowerOffSAM(IntPtr handle, int samSlotID);

        /// <summary>
        /// Unlike the other buffer calls, maxLen here is passed by ref, so the native side can
        /// write back a value.
        /// </summary>
        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPgetRTOSData(IntPtr handle, IntPtr rtosData, ref int maxLen);

        /// <summary>
        /// A bool parameter marshals by default as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(dll)]
        public static extern RTPStatusC.RTPStatus RTPrestart(IntPtr handle, bool noConfirm, bool tmsAfterRestart);

        /// <summary>
        /// Takes no handle, so the debug level applies to the library as a whole rather than to one
        /// connection.
        /// </summary>
        [DllImport(dll)]
        public static extern void RTPsetDebugLevel(int level);
    }

}
