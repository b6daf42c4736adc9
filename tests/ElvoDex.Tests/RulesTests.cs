/*
 * Checks the payment library's value types without a device: stringContent text lookup per
 * language, with overrides and custom tables; RTPStatusC classification and status text; TokenInfo
 * encodings and serialization; DemoHostProvider balance rules; and PaymentEntry round trips. Token
 * builds the sample token these tests use. The assembly attribute stops tests from running in
 * parallel. This matters because the language set through RTPStatusC.Instance() changes the text
 * of status objects made elsewhere, and because the device tests share one card file.
 */
using System;
using System.Collections.Generic;
using ElvoDex.Classes;
using ElvoDex.Exceptions;
using Xunit;
using Zalmetix.Payment.Classes;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElvoDex.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Sample token with a 4-byte UID and an 8-byte token; the hex strings 04A1B2C3 and
        /// 0102030405060708 below are these bytes.
        /// </summary>
        internal static TokenInfo Token()
        {
            return new TokenInfo
            {
                UID = new byte[] { 0x04, 0xA1, 0xB2, 0xC3 },
                token = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 },
                tokenVersion = 1,
                extraInfo = new byte[] { 0xAA, 0xBB }
            };
        }

        [Fact]
        public void StringContentLanguagesCustomTableAndOverride()
        {
            // The default constructor gives Dutch text; getString returns an array of strings, and
            // index 0 is compared here.
            Assert.Equal("Betaling mislukt", new stringContent().getString(stringContent.msg.paymentError)[0]);
            var english = new stringContent(stringContent.Language.ENGLISH);
            // The int overload of getString gives the same lookup as the enum one.
            Assert.Equal("Payment failed", english.getString((int)stringContent.msg.paymentError)[0]);

            // Overriding a built-in language succeeds and returns true, and the new text is used
            // at once.
            Assert.True(english.overrideString(stringContent.Language.ENGLISH, stringContent.msg.ok, new[] { "Fine", "Fine" }));
            Assert.Equal("Fine", english.getString(stringContent.msg.ok)[0]);

            var custom = new stringContent(new Dictionary<stringContent.msg, string[]> { { stringContent.msg.ok, new[] { "Jo", "Jo" } } });
            Assert.Equal("Jo", custom.getString(stringContent.msg.ok)[1]);
            // A message missing from a custom table gives "Unknown error" rather than throwing.
            Assert.Equal("Unknown error", custom.getString(stringContent.msg.canceled)[0]);
            // Overrides are refused for the CUSTOM language, both here and on an English instance
            // below.
            Assert.False(custom.overrideString(stringContent.Language.CUSTOM, stringContent.msg.canceled, new[] { "x" }));
            // Switching a custom instance to English makes it use the built-in English table.
            custom.setLanguage(stringContent.Language.ENGLISH);
            Assert.Equal("Payment failed", custom.getString(stringContent.msg.paymentError)[0]);
            Assert.False(english.overrideString(stringContent.Language.CUSTOM, stringContent.msg.ok, new[] { "x" }));
            // The cast picks the dictionary constructor, which rejects null with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new stringContent((IDictionary<stringContent.msg, string[]>)null));
        }

        [Fact]
        public void StatusClassificationAndLanguage()
        {
            RTPStatusC noTag = RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_MSG_ERR_TIM);
            RTPStatusC ok = RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_SUCCESS);
            // each status object keeps its own status
            Assert.Equal(RTPStatusC.RTPStatus.RTP_MSG_ERR_TIM, noTag.getStatus());
            // RTP_MSG_ERR_TIM counts as a device error and RTP_SUCCESS does not; each line below
            // checks one other category.
            Assert.True(noTag.isDeviceError());
            Assert.False(ok.isDeviceError());
            Assert.True(RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_CRC_ERROR).isConnectionError());
            Assert.True(RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_LOCK_ERROR).isLibError());
            Assert.True(RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_TIMEOUT).isTimeoutError());
            Assert.True(RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_MSG_ERR_CANCELED).isCancelledError());
            // A status value outside the enum gives "Unknown error code" rather than throwing.
            Assert.Equal("Unknown error code", RTPStatusC.Instance((RTPStatusC.RTPStatus)99).getStatusString()[0]);

            // The finally block puts Dutch back, so the Dutch text expected by other tests still
            // holds if an assertion here fails.
            try
            {
                Assert.Equal("Geen kaart gevonden", noTag.getStatusString()[0]);
                // noTag was made before this call, yet its text turns English: the language is
                // shared, not held by each status object.
                RTPStatusC.Instance().ChangeLanguage(stringContent.Language.ENGLISH);
                Assert.Equal("No card found", noTag.getStatusString()[0]);
            }
            finally
            {
                RTPStatusC.Instance().ChangeLanguage(stringContent.Language.DUTCH);
            }
        }

        [Fact]
        public void TokenInfoFormsAndRoundTrip()
        {
            TokenInfo token = Token();
            // Hex output is uppercase with no separators, with bytes in stored order.
            Assert.Equal("04A1B2C3", token.getUidStringHex());
            Assert.Equal("0102030405060708", token.getTokenStringHex());
            // The decimal form reads the UID big-endian: 0x04A1B2C3 = 67108864 + 10551296 + 45568
            // + 195 = 77705923.
            Assert.Equal(0x04A1B2C3L.ToString(), token.getUidStringDec());
            // Ten bytes 01..0A don't fit in a long; the expected value equals
            // 0x0102030405060708090A read big-endian, so the conversion isn't limited to 64 bits.
            Assert.Equal("4759477275222530853130", new TokenInfo { UID = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 } }.getUidStringDec());

            // Serialize and Deserialize must keep the UID, token, extra info and version.
            TokenInfo copy = TokenInfo.Deserialize(token.Serialize());
            Assert.Equal(token.UID, copy.UID);
            Assert.Equal(token.token, copy.token);
            Assert.Equal(token.extraInfo, copy.extraInfo);
            Assert.Equal(1, copy.tokenVersion);
        }

        [Fact]
        public void DemoHostPaysWithinLimitsAndRaises()
        {
            // The demo host starts with a balance of 1000.
            var host = new DemoHostProvider(1000);
            // A payment of 300 takes the balance from 1000 to 700, which BalanceKey reports as a
            // string.
            TransactionDetails paid = host.performPaymentTxn(host.prepareTxn(Token(), 300, "ref"));
            Assert.Equal("SUCCEEDED", paid.GetTransactionAttribute(TransactionDetails.StatusKey));
            Assert.Equal("700", paid.GetTransactionAttribute(TransactionDetails.BalanceKey));
            // Deserialize called on the instance gives back the host's own details type, with its
            // status kept.
            Assert.Equal("SUCCEEDED", ((DemoHostProvider.TransactionDetailsZalmetix)paid.Deserialize(paid.Serialize())).PaymentStatusValue);

            // A zero amount is refused before any balance check.
            Assert.Equal("AmountName invalid. Try positive numbers.", Assert.Throws<HostTxnException>(() => host.performPaymentTxn(Token(), 0, "r")).Message);
            // 100001 is refused as above a limit; 701 passes that check but exceeds the 700
            // balance, and ErrCode carries that balance.
            Assert.Equal("There are limits...", Assert.Throws<HostTxnException>(() => host.performPaymentTxn(Token(), 100001, "r")).Message);
            HostTxnException poor = Assert.Throws<HostTxnException>(() => host.performPaymentTxn(Token(), 701, "r"));
            Assert.Equal("Not enough money", poor.Message);
            Assert.Equal(700, poor.ErrCode);

            // Raising by 500 gives 700 + 500 = 1200, and a later balance query reads the same
            // 1200.
            Assert.Equal("1200", host.performRaiseBalanceTxn(Token(), 500).GetTransactionAttribute("BALANCE"));
            Assert.Throws<HostTxnException>(() => host.performRaiseBalanceTxn(Token(), -1));
            Assert.Equal("1200", host.performGetBalanceTxn(Token()).GetTransactionAttribute("BALANCE"));
            // Asking for an attribute key that isn't there throws InvalidOperationException rather
            // than returning null.
            Assert.Throws<InvalidOperationException>(() => paid.GetTransactionAttribute("OTHER"));
        }

        [Fact]
        public void PaymentEntryRoundTripAsTheQueueStoresIt()
        {
            var entry = new PaymentEntry
            {
                AID = 2305, Amount = 250, GUID = Guid.NewGuid(), MaxAttempts = 3, MaxAttemptsNetwork = 25,
                PaymentTask = PaymentTask.Payment, SerializedToken = Token().Serialize(),
                Timestamp = new DateTime[28], ResultCode = new int[28], ResultMessage = new string[28], DetailedMessage = new string[28],
                Status = PaymentStatus.NotFinished, SerializedAppData = new byte[] { 9, 8, 7 },
                TxnDetailsBase = new TransactionDetailsBuffered("BUFFERED", "BUFFERED")
            };
            // One slot is filled so the round trip can show that array contents are kept.
            entry.ResultMessage[1] = "no network";

            PaymentEntry copy = PaymentEntry.Deserialize(entry.Serialize());
            Assert.Equal(entry.GUID, copy.GUID);
            Assert.Equal(250, copy.Amount);
            Assert.Equal(PaymentTask.Payment, copy.PaymentTask);
            Assert.Equal("no network", copy.ResultMessage[1]);
            Assert.Equal(new byte[] { 9, 8, 7 }, copy.SerializedAppData);
            Assert.Equal("04A1B2C3", TokenInfo.Deserialize(copy.SerializedToken).getUidStringHex());
            // TxnDetailsBase isn't carried through serialization; it comes back null.
            Assert.Null(copy.TxnDetailsBase);
            // Deserialize turns null input into null rather than throwing.
            Assert.Null(PaymentEntry.Deserialize(null));
        }
    }
}
