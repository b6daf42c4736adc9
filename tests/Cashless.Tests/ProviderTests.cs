/*
 * Exercises ZalmetixCashlessProvider directly against the local Cashless service process. The
 * tests cover a payment with an order line followed by a top-up, a refusal for insufficient
 * balance, a rejected signature from a different key, and a WebException when nothing listens. The
 * service keeps wallets across tests, because Server.Start does nothing while the process runs.
 * Each test therefore uses its own card, and balances are compared with Server.StartBalance.
 */
using System.Collections.Generic;
using System.Net;
using ElvoDex;
using ElvoDex.Classes;
using ElvoDex.Exceptions;
using TaldaRen;
using TaldaRen.Classes;
using Xunit;

namespace Cashless.Tests
{
    public class ProviderTests
    {
        /// <summary>
        /// The last byte varies both UID and token, giving each test its own wallet.
        /// </summary>
        private static TokenInfo Card(byte last)
        {
            return new TokenInfo { UID = new byte[] { 4, 1, 2, last }, token = new byte[] { 1, 2, 3, 4, 5, 6, last, 0 }, tokenVersion = 1, extraInfo = new byte[] { 0xAA, 0xBB } };
        }

        /// <summary>
        /// This starts the service even for the unreachable-URL test; only the four required
        /// settings are given. English is set so messages match the English table.
        /// </summary>
        private static ZalmetixCashlessProvider Provider(string url, string keyFile)
        {
            Server.Start();
            var provider = new ZalmetixCashlessProvider(new Dictionary<string, string>
            {
                { ZalmetixCashlessProvider.CertificateSettingId, "pos-1" },
                { ZalmetixCashlessProvider.UrlSettingId, url },
                { ZalmetixCashlessProvider.PrivateKeySettingId, keyFile },
                { ZalmetixCashlessProvider.PrivateKeyPwdSettingId, Server.KeyPwd }
            });
            provider.SetLanguage(CashlessLanguage.Language.ENGLISH);
            return provider;
        }

        private static int Balance(ZalmetixCashlessProvider provider, TokenInfo card)
        {
            return int.Parse(provider.performGetBalanceTxn(card).GetTransactionAttribute(TransactionDetails.BalanceKey));
        }

        [Fact]
        public void PaymentBalanceAndTopUp()
        {
            ZalmetixCashlessProvider provider = Provider(Server.Url, Server.KeyFile);
            TokenInfo card = Card(1);
            // Quantity 2 at 125 makes 250, the amount paid next.
            provider.setOrderLine(2, "coffee", 125);

            TransactionDetails paid = provider.performPaymentTxn(card, 250, "order-1");
            Assert.Equal("SUCCEEDED", paid.GetTransactionAttribute(TransactionDetails.StatusKey));
            Assert.StartsWith("T", paid.GetTransactionAttribute(TransactionDetails.TransactionRef));
            // 2000 - 250 = 1750.
            Assert.Equal(Server.StartBalance - 250, Balance(provider, card));

            Assert.Equal("SUCCEEDED", provider.performRaiseBalanceTxn(card, 1000).GetTransactionAttribute(TransactionDetails.StatusKey));
            // 1750 + 1000 = 2750, which is StartBalance + 750.
            Assert.Equal(Server.StartBalance + 750, Balance(provider, card));
        }

        [Fact]
        public void RefusedPaymentAndBadSignature()
        {
            ZalmetixCashlessProvider provider = Provider(Server.Url, Server.KeyFile);
            TokenInfo card = Card(2);
            // 2001 is one more than the 2000 start balance, so the service refuses it, and the
            // balance stays at 2000 at 652.
            HostTxnException refused = Assert.Throws<HostTxnException>(() => provider.performPaymentTxn(card, Server.StartBalance + 1, "too much"));
            string[] entry = new CashlessLanguage(CashlessLanguage.Language.ENGLISH).getLangEntry(CashlessLanguage.errorCode.INSUFFICIENT_BALANCE);
            // The exception's Message and DisplayMessage are the two texts of the English entry.
            Assert.Equal(entry[0], refused.Message);
            Assert.Equal(entry[1], refused.DisplayMessage);
            Assert.Equal((int)CashlessLanguage.errorCode.INSUFFICIENT_BALANCE, refused.ErrCode);
            Assert.Equal(Server.StartBalance, Balance(provider, card));

            // A key from a different file produces a signature the service's own key does not
            // match, so both payment and balance query are refused.
            ZalmetixCashlessProvider stranger = Provider(Server.Url, Server.OtherKeyFile());
            Assert.Equal((int)CashlessLanguage.errorCode.INVALID_SIGNATURE, Assert.Throws<HostTxnException>(() => stranger.performPaymentTxn(card, 100, "x")).ErrCode);
            Assert.Equal("Invalid signature", Assert.Throws<HostTxnException>(() => stranger.performGetBalanceTxn(card)).Message);
        }

        [Fact]
        public void NoServerListeningIsAWebException()
        {
            // Nothing is expected on port 1, and the failure surfaces as WebException, not
            // HostTxnException; this uses the overload that takes prepared bytes.
            ZalmetixCashlessProvider provider = Provider("https://127.0.0.1:1/", Server.KeyFile);
            Assert.Throws<WebException>(() => provider.performPaymentTxn(provider.prepareTxn(Card(3), 100, "offline")));
        }
    }
}
