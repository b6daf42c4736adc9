using System.Runtime.InteropServices;
using ElvoDex.Classes;

namespace ElvoDex.Interfaces
{
    /// <summary>
    /// A constructor interface that can be shared by C# Zalmetix-enabled products.
    /// </summary>
    [ComVisible(true)]
    public interface IZalmetixCOMFactory
    {
        /// <summary>
        /// Gets a list of the RTPUsbDesc for the Zalmetix devices plugged in.
        /// </summary>
        RTPUsbDesc[] listUSBDevices();


        /// <summary>
        /// Constructs a PaymentEngine on a USB connection.
        /// </summary>
        IPaymentEngine createUSBPaymentEngine(string canonical, int aid, IHostProvider provider);


        /// <summary>
        /// Constructs a PaymentEngine on a TCP/IP connection.
        /// </summary>
        IPaymentEngine createTCPIPPaymentEngine(string hostname, int port, int aid, IHostProvider provider);


        /// <summary>
        /// Constructs a PaymentEngine on a Serial connection.
        /// </summary>
        IPaymentEngine createSerialPaymentEngine(string portName, int baudRate, int aid, IHostProvider provider);

    }
}
