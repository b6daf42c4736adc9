/*
 * COM-visible factory that lists USB devices and builds a PaymentEngine for an RTPDevice opened
 * over USB, TCP/IP or a serial port. Every create method opens a new device first and then passes
 * that device, the aid and the host provider unchanged to the engine.
 */
using System;
using System.Runtime.InteropServices;

using ElvoDex.Interfaces;

namespace ElvoDex.Classes
{
    [ClassInterface(ClassInterfaceType.None)] [ComVisible(true)] [Guid("951F6DDA-DB8A-3ADF-9354-4CA15FF2F942")]
    public class ZalmetixCOMFactory : IZalmetixCOMFactory
    {
        /// <summary>
        /// Returns an array of RTPUsbDesc objects for scanned usb devices.
        /// </summary>
        /// <returns></returns>
        public RTPUsbDesc[] listUSBDevices()
        {
            return RTPDevice.listUSB();
        }


        /// <summary>
        /// Takes the canonicalId of an RTPUsbDesc returned by listUSBDevices.
        /// </summary>
        public IPaymentEngine createUSBPaymentEngine(string canonical, int aid, IHostProvider provider)
        {
            RTPDevice device = RTPDevice.openUSB(canonical);
            PaymentEngine ret = new PaymentEngine(aid, device, provider);
            return ret;
        }

        public IPaymentEngine createTCPIPPaymentEngine(string hostname, int port, int aid, IHostProvider provider)
        {
            RTPDevice device = RTPDevice.openTCPIP(hostname, port);
            PaymentEngine ret = new PaymentEngine(aid, device, provider);
            return ret;
        }

        public IPaymentEngine createSerialPaymentEngine(string portName, int baudRate, int aid, IHostProvider provider)
        {
            RTPDevice device = RTPDevice.openSerial(portName, baudRate);
            PaymentEngine ret = new PaymentEngine(aid, device, provider);
            return ret;
        }
    }
}
