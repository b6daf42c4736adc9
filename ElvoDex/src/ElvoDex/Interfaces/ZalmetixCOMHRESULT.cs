/*
 * Gives each exception kind exposed through COM its own HRESULT. Every value is negative, which
 * sets the HRESULT failure bit, and the fixed Guid keeps the enum's COM identity stable.
 */
using System;
using System.Runtime.InteropServices;

namespace ElvoDex.Interfaces
{
    /// <summary>
    /// HRESULT codes for exceptions exposed through COM.
    /// </summary>
    [ComVisible(true)]
    [Guid("7199EDE0-2DCA-3E2E-A267-332AD237901F")]
    public enum ZalmetixCOMHRESULT : int
    {
        HOST_TXN_EXCEPTION = -2147483647,
        PE_CANCELLED_EXCEPTION = -2147483646,
        PE_EXCEPTION = -2147483645,
        /// <summary>
        /// This value is numerically above the next two members, so declaration order does not
        /// match value order.
        /// </summary>
        RTP_EXCEPTION = -2147483642,
        RTP_CONNECTION_EXCEPTION = -2147483644,
        RTP_DEVICE_EXCEPTION = -2147483643,
        RTP_LIB_EXCEPTION = -2147483641,
        RTP_TIMEOUT_EXCEPTION = -2147483640,
    }
}
