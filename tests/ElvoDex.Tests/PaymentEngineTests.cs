using System;
using System.Collections.Generic;
using ElvoDex.Classes;
using ElvoDex.Exceptions;
using ElvoDex.Interfaces;
using Xunit;

namespace ElvoDex.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a fresh engine and Dispose
    /// runs after each one.
    /// </summary>
    public class PaymentEngineTests : IDisposable
    {
        // TransactionEngine is bound to the first host provider of the process
        private static readonly DemoHostProvider Host = new DemoHostProvider(5000);
        /// <summary>
        /// This field initializer runs before the constructor body, so output printed while the
        /// engine is created falls after the mark.
        /// </summary>
        private readonly long _mark = Terminal.Mark();
        private readonly PaymentEngine _engine;

        public PaymentEngineTests()
        {
            Terminal.Present(Terminal.Card);
            var factory = new ZalmetixCOMFactory();
            RTPUsbDesc[] terminals = factory.listUSBDevices();
            // The factory lists exactly one terminal (see ListsAndOpensOnlyAKnownTerminal), so
            // index 0 is that terminal.
            _engine = (PaymentEngine)factory.createUSBPaymentEngine(terminals[0].canonicalId, (int)RTPDevice.AID.CASHLESS_BETALEN, Host);
        }

        public void Dispose()
        {
            // ResetAndClose has already closed the engine, and a second close may throw.
            // Swallowing the exception lets the card file still be cleared.
            try { _engine.close(); } catch (PEException) { }
            Terminal.Present("");
        }

        private int Balance()
        {
            // The balance is held as text in cents. For example, 250 is shown as 2.50.
            return int.Parse(_engine.showBalance().GetTransactionAttribute(TransactionDetails.BalanceKey));
        }

        [Fact]
        public void ListsAndOpensOnlyAKnownTerminal()
        {
            RTPUsbDesc[] terminals = new ZalmetixCOMFactory().listUSBDevices();
            Assert.Single(terminals);
            Assert.Equal("Zalmetix", terminals[0].manufacturer);
            Assert.Equal("usb:zalmetix-rtp-0001", terminals[0].canonicalId);
            Assert.Throws<RTPConnectionException>(() => new ZalmetixCOMFactory().createUSBPaymentEngine("usb:other", 1, Host));
        }

        [Fact]
        public void PaymentDebitsTheHostAndShowsTheAmount()
        {
            int before = Balance();
            var events = new List<string>();
            _engine.Progress.ProgressChanged += (p, e) => events.Add(e.PaymentStatus.ToString());
            _engine.Progress.ProgressDone += (p, e) => events.Add("Done " + e.Amount + " " + e.Id);

            // Amounts are in cents: 250 is displayed as {0:C} of 2.5. The expected text is built
            // with the same format, so the culture does not matter.
            TransactionDetails details = _engine.doPayment(250, "coffee");

            Assert.Equal("SUCCEEDED", details.GetTransactionAttribute(TransactionDetails.StatusKey));
            Assert.Equal(before - 250, int.Parse(details.GetTransactionAttribute(TransactionDetails.BalanceKey)));
            // Events arrive in this order. The done event carries the amount and the card UID from
            // Terminal.Card.
            Assert.Equal(new[] { "Init", "CardScanning", "CardFound", "HostTxnStarted", "Done 250 04A1B2C3D4E5F6" }, events);
            Assert.Equal(before - 250, Balance());
            string shown = Terminal.Since(_mark);
            Assert.Contains("customer display: Betaling: " + string.Format("{0:C}", 2.5m) + "|Uw kaart a.u.b.", shown);
            Assert.Contains("customer display: Betaald: " + string.Format("{0:C}", 2.5m) + "|Dank u, tot ziens", shown);
        }

        [Fact]
        public void BalanceAndRaise()
        {
            int before = Balance();
            // Balance() itself shows the balance on the customer display, so the text is already
            // there.
            Assert.Contains("customer display: Saldo: " + string.Format("{0:C}", before / 100m), Terminal.Since(_mark));

            var started = new List<string>();
            // Only the Init event is recorded, so exactly one start is counted per task.
            _engine.Progress.ProgressChanged += (p, e) => { if (e.PaymentStatus == PaymentEventArgs.Status.Init) started.Add(p.Task + " " + p.Amount); };
            TransactionDetails raised = _engine.raiseBalance(700);
            Assert.Equal(new[] { "Raise 700" }, started);
            Assert.Equal("SUCCEEDED", raised.GetTransactionAttribute(TransactionDetails.StatusKey));
            Assert.Equal(before + 700, Balance());
            Assert.Contains("customer display: Opwaarderen|gelukt!", Terminal.Since(_mark));
        }

        [Fact]
        public void RefusedPaymentNoCardAndCancel()
        {
            int before = Balance();
            // One cent more than the balance is refused, and the balance stays untouched.
            PEException refused = Assert.Throws<PEException>(() => _engine.doPayment(before + 1, "too much"));
            Assert.Equal("Not enough money", refused.Message);
            Assert.Equal(before, Balance());

            // An empty card line means no card is on the antenna.
            Terminal.Present("");
            PEException noCard = Assert.Throws<PEException>(() => _engine.doPayment(100, "nobody"));
            Assert.Equal("Geen kaart gevonden", noCard.Message);
            Assert.Contains("customer display: Geen kaart|gevonden", Terminal.Since(_mark));

            // A CANCEL line makes every task throw PECanceledException instead of PEException.
            Terminal.Present("CANCEL");
            Assert.Equal("Geannuleerd", Assert.Throws<PECanceledException>(() => _engine.raiseBalance(100)).Message);
            Assert.Throws<PECanceledException>(() => _engine.showBalance());
        }

        [Fact]
        public void EnglishChangesTheTerminalTexts()
        {
            try
            {
                _engine.setLanguage(stringContent.Language.ENGLISH);
                Terminal.Present("");
                Assert.Equal("No card found", Assert.Throws<PEException>(() => _engine.showBalance()).Message);
                Assert.Contains("customer display: Balance Check|Present card", Terminal.Since(_mark));
            }
            finally
            {
                // Dutch is put back even when an assertion fails, because the other tests expect
                // Dutch texts.
                _engine.setLanguage(stringContent.Language.DUTCH);
            }
        }

        [Fact]
        public void ResetAndClose()
        {
            _engine.reset();
            Assert.Contains("customer display cleared", Terminal.Since(_mark));
            _engine.close();
            // Once the engine is closed, reset fails with exactly this message.
            Assert.Equal("Could not reset Reader : Connection not open!", Assert.Throws<PEException>(() => _engine.reset()).Message);
            Assert.Throws<PEException>(() => _engine.doPayment(100, "closed"));
        }
    }
}
