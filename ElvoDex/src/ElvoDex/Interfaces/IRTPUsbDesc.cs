using System.Runtime.InteropServices;

namespace ElvoDex.Interfaces
{
    /// <summary>
    /// Descriptions of RTP USB devices.
    /// </summary>
    [ComVisible(true)]
    public interface IRTPUsbDesc
    {
        /// <summary>
        /// All properties are get-only, so COM clients can read these but never set them.
        /// </summary>
        string manufacturer { get; }


        string productName { get; }


        string serialNumber { get; }
        

        string canonicalId { get; }
    }
}
