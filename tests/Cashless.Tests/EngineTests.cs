/*
 * Drives a payment engine on the first listed USB device together with a Cashless provider that
 * has buffering enabled. The test pays while the service runs, then stops the service so a payment
 * is buffered, then restarts it with fresh wallets. Finally it ages the buffered row in the SQLite
 * database so the background retry sends it. The steps depend on one another's order, and the
 * final balance proves the buffered 200 arrived.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using ElvoDex;
using ElvoDex.Classes;
using ElvoDex.Interfaces;
using TaldaRen.Classes;
using Xunit;
using Zalmetix.DB.SQLite;

namespace Cashless.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Returns the status attribute of the transaction, for example "SUCCEEDED" or "BUFFERED".
        /// </summary>
        private static string Pay(IPaymentEngine engine, int cents)
        {
            return engine.doPayment(cents, "engine").GetTransactionAttribute(TransactionDetails.StatusKey);
        }

        [Fact]
        public void BuffersWhileTheServiceIsDownAndRetriesInTheBackground()
        {
            Server.Start();
            // Queue on, retry time 630, timeout 15000, buffer total 10000, per-payment maximum
            // 1500; every amount paid below stays under 1500.
            ICashlessHostprovider provider = new ZalmetixCashlessCOMFactory().createCashlessHostProvider("pos-1", Server.KeyFile, Server.KeyPwd, Server.Url,
                true, 630, CashlessLanguage.Language.DUTCH, 15000, 10000, 1500);
            var factory = new ZalmetixCOMFactory();
            IPaymentEngine engine = factory.createUSBPaymentEngine(factory.listUSBDevices()[0].canonicalId, (int)RTPDevice.AID.CASHLESS_BETALEN, provider);
            // Balance queries go straight to the provider with this card rather than through the
            // engine.
            var card = new TokenInfo { UID = new byte[7], token = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, extraInfo = new byte[] { 0xAA, 0xBB } };
            try
            {
                Assert.Equal("SUCCEEDED", Pay(engine, 300));
                // With a start balance of 2000, 300 paid leaves 1700.
                Assert.Equal((Server.StartBalance - 300).ToString(), engine.showBalance().GetTransactionAttribute(TransactionDetails.BalanceKey));

                Server.Stop();
                Assert.Equal("BUFFERED", Pay(engine, 200));
                Assert.Contains("Amount in buffer : 200\n", provider.generateStatsReport());

                // The new process starts with a fresh wallet, so after 100 is paid the balance is
                // 1900 and the buffered 200 is not yet counted.
                Server.Start(); // its wallets start anew
                Assert.Equal("SUCCEEDED", Pay(engine, 100));
                Assert.Equal(Server.StartBalance - 100, Balance(provider, card));

                // the buffered payment is retried once its row is older than the retry time
                string db = Path.Combine(Server.Folder, "config", "Payter", "Jaldanex", "payter.db");
                // Moves txn_time of rows with status 0 an hour back, well past the 630 retry time,
                // so the background retry picks them up.
                new ZalmetixDbSqLite(db, "<DB_PASSWORD>").UpdateSingle("transactions", new List<string> { "txn_time" }, new List<DbType> { DbType.String },
                    new List<object> { DateTime.UtcNow.AddHours(-1).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff'Z'") }, "status=0");
                // Polls up to 60 times, one second apart, until 100 plus the retried 200 leave
                // 1700.
                for (int i = 0; i < 60 && Balance(provider, card) != Server.StartBalance - 300; i++)
                    Thread.Sleep(1000);
                Assert.Equal(Server.StartBalance - 300, Balance(provider, card));
            }
            finally
            {
                // Closes the engine even when an assertion fails.
                engine.close();
            }
        }

        private static int Balance(ICashlessHostprovider provider, TokenInfo card)
        {
            return int.Parse(provider.performGetBalanceTxn(card).GetTransactionAttribute(TransactionDetails.BalanceKey));
        }
    }
}
