/*
 * COM-visible, read-only description of one USB device: manufacturer, product name, serial number
 * and canonical id. The setters are private, so the constructor fixes all four values.
 */
using System;
using System.Runtime.InteropServices;

using ElvoDex.Interfaces;

namespace ElvoDex.Classes
{
    [ClassInterface(ClassInterfaceType.None)] [Guid("6C2E5913-BD10-3839-8BAA-1E949BEC02FA")] [ComVisible(true)]
    public class RTPUsbDesc : IRTPUsbDesc
    {
        public RTPUsbDesc(string manufacturer, string productName, string serialNumber, string canonicalId)
        {
            this.manufacturer = manufacturer;
            this.productName = productName;
            this.serialNumber = serialNumber;
            this.canonicalId = canonicalId;
        }


        public string manufacturer { get; private set; }

        public string productName { get; private set; }

        public string serialNumber { get; private set; }


        /**
         * canonicalId is unique and has to be used for open(canonicalId).
         * serialNumber string might be ambiguous.
         */

        public string canonicalId { get; private set; }
    }
}
