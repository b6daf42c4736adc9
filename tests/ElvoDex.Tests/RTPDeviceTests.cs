/*
 * Drives an RTPDevice opened over TCP to localhost port 4000, with the Terminal helper choosing
 * what card line the device sees and capturing what it prints. Card reads follow a fixed order:
 * present a card, scan, wait for the response, then query card info or exchange APDUs. SAM
 * exchanges need a power-on first. Dispose closes the device and clears the card line, so each
 * test starts with no card present.
 */
using System;
using ElvoDex.Classes;
using ElvoDex.Exceptions;
using Xunit;

namespace ElvoDex.Tests
{
    public class RTPDeviceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test opens and closes its own
        /// connection through this field and Dispose.
        /// </summary>
        private readonly RTPDevice _device = RTPDevice.openTCPIP("localhost", 4000);

        public void Dispose()
        {
            _device.close();
            // An empty card line means no card for whichever test runs next.
            Terminal.Present("");
        }

        [Fact]
        public void OpenRulesEchoVersionAndSettings()
        {
            // An empty host and a serial port with a zero second argument are both refused at open
            // time with a connection exception.
            Assert.Throws<RTPConnectionException>(() => RTPDevice.openTCPIP("", 4000));
            Assert.Throws<RTPConnectionException>(() => RTPDevice.openSerial("/dev/ttyS0", 0));

            string echoed;
            // echo returns the echoed length, 5 for "hello", and gives back the text through the
            // out parameter.
            Assert.Equal(5, _device.echo("hello", out echoed));
            Assert.Equal("hello", echoed);
            Assert.Contains("stand-in", _device.RTPgetVersion());
            _device.setSettings("<settings><volume>3</volume></settings>");
            Assert.Equal("<settings><volume>3</volume></settings>", _device.getSettings(0));
            // An empty message is refused as a library error, not a device error.
            Assert.Throws<RTPLibException>(() => _device.setMessage(RTPDevice.Display.RTP_LCD_CUSTOMER, ""));
        }

        [Fact]
        public void CardScanInfoAndApdus()
        {
            // The first field of the card line, 04A1B2C3D4E5F6, is the UID that NFCID1 is expected
            // to hold below.
            Terminal.Present(Terminal.Card);
            byte type;
            _device.scanCard(ZalmetixRTPNative.RTPCardType.MIFARE, RTPDevice.Antenna.RTP_ANTENNA_CUSTOMER, 1000);
            // The card type found by the scan comes back through the out byte, and must match the
            // MIFARE type requested.
            _device.waitForCardResponse(1000, out type);
            Assert.Equal((byte)ZalmetixRTPNative.RTPCardType.MIFARE, type);
            Assert.Equal(new byte[] { 0x04, 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6 }, _device.RTPgetCardInfoTypeA().NFCID1);
            Assert.Equal(0x50, _device.RTPgetCardInfoTypeB().ATQB[0]);

            byte[] answer;
            _device.exchangePICCAPDU(new byte[] { 0x00, 0xA4 }, out answer);
            Assert.Equal(new byte[] { 0x00, 0xA4, 0x90, 0x00 }, answer);

            // Before RTPPowerOnSAM, an exchange on SAM slot 1 fails with a device exception.
            Assert.Throws<RTPDeviceException>(() => _device.exchangeSAMAPDU(1, new byte[] { 0x80 }, out answer));
            byte[] atr;
            _device.RTPPowerOnSAM(1, 5, out atr);
            Assert.Equal(0x3B, atr[0]);
            _device.exchangeSAMAPDU(1, new byte[] { 0x80 }, out answer);
            // The expected answer is the command followed by 90 00: the one-byte command 80 gives
            // 80 90 00, just as 00 A4 gave 00 A4 90 00.
            Assert.Equal(new byte[] { 0x80, 0x90, 0x00 }, answer);
            _device.RTPPowerOffSAM(1);

            // a wait with no scan pending, and a scan with no card
            Assert.Throws<RTPDeviceException>(() => _device.waitForCardResponse(1000, out type));
            Terminal.Present("");
            _device.scanCard(ZalmetixRTPNative.RTPCardType.MIFARE, RTPDevice.Antenna.RTP_ANTENNA_CUSTOMER, 1000);
            // With no card line, the scan starts but the wait fails; its exception carries
            // RTP_MSG_ERR_TIM, the same status the rules test classifies as a device error.
            Assert.Equal(RTPStatusC.RTPStatus.RTP_MSG_ERR_TIM, Assert.Throws<RTPDeviceException>(() => _device.waitForCardResponse(1000, out type)).getRTPStatus().getStatus());
            // After a failed scan, there is no type A card info to read, and the call fails as a
            // library error.
            Assert.Throws<RTPLibException>(() => _device.RTPgetCardInfoTypeA());
        }

        [Fact]
        public void StandalonePayment()
        {
            // Mark records the output length so that Since returns only what this payment printed.
            long mark = Terminal.Mark();
            Terminal.Present(Terminal.Card);
            _device.doPayment((int)RTPDevice.AID.CASHLESS_BETALEN, "standalone", 125, 1000);
            _device.waitForPaymentResponse(1000);
            Assert.Contains("standalone payment of 125 cents paid", Terminal.Since(mark));

            // The CANCEL line makes the next payment wait throw PECanceledException instead of
            // completing.
            Terminal.Present("CANCEL");
            _device.doPayment((int)RTPDevice.AID.CASHLESS_BETALEN, "standalone", 125, 1000);
            Assert.Throws<PECanceledException>(() => _device.waitForPaymentResponse(1000));
        }
    }
}
