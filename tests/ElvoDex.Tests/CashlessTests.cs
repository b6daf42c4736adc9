/*
 * Unit tests that need no running service. They cover language lookups and fallbacks, a signature
 * checked with the public key of the same file, the provider's settings rules and buffer values,
 * order lines carried in a prepared payment, the statistics report text, and the COM factory's
 * mapping of arguments. Providers are built from an in-memory settings dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ElvoDex;
using ElvoDex.Exceptions;
using TaldaRen;
using TaldaRen.Classes;
using Xunit;

namespace ElvoDex.Tests
{
    public class CashlessTests
    {
        /// <summary>
        /// Makes a self-signed 2048-bit RSA certificate valid from yesterday to tomorrow and writes
        /// it as a password-protected PKCS#12 file under a unique temporary name.
        /// </summary>
        internal static string MakeKeyFile(string password)
        {
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=pos", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
                {
                    string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".p12");
                    File.WriteAllBytes(path, cert.Export(X509ContentType.Pkcs12, password));
                    return path;
                }
            }
        }

        /// <summary>
        /// Returns a new dictionary each call, so a test may remove or change entries freely.
        /// </summary>
        private static Dictionary<string, string> Settings()
        {
            return new Dictionary<string, string>
            {
                { ZalmetixCashlessProvider.CertificateSettingId, "cert-1" },
                { ZalmetixCashlessProvider.UrlSettingId, "https://127.0.0.1:1/" },
                { ZalmetixCashlessProvider.PrivateKeySettingId, "key.p12" },
                { ZalmetixCashlessProvider.PrivateKeyPwdSettingId, "pwd" }
            };
        }

        [Fact]
        public void LanguageEntriesKnownUnknownAndCustom()
        {
            var english = new CashlessLanguage(CashlessLanguage.Language.ENGLISH);
            Assert.Equal(new[] { "Insufficient balance", "Insufficient\nbalance" }, english.getLangEntry(CashlessLanguage.errorCode.INSUFFICIENT_BALANCE));
            // 77 names no member, so the English UNKNOWN text gets " (77)" appended.
            Assert.Equal("Unknown error (77)", english.getLangEntry((CashlessLanguage.errorCode)77)[0]);
            // The parameterless constructor uses the Dutch table.
            Assert.Equal("Ontbrekende instelling: ", new CashlessLanguage().getZalmetixLangEntry(CashlessLanguage.internalErrorCode.ZALMETIX_MISSING_CONFIGURATION));

            // This table has no UNKNOWN entry, so misses fall back to the literal "UNKNOWN".
            var custom = new CashlessLanguage(new Dictionary<string, string[]> { { "INVALID_AMOUNT", new[] { "Bad", "Bad amount" } } });
            Assert.Equal("Bad amount", custom.getLangEntry(CashlessLanguage.errorCode.INVALID_AMOUNT)[1]);
            // INSUFFICIENT_BALANCE is 4 and is absent here, giving "UNKNOWN (4)".
            Assert.Equal("UNKNOWN (4)", custom.getLangEntry(CashlessLanguage.errorCode.INSUFFICIENT_BALANCE)[0]);
        }

        [Fact]
        public void SignatureVerifiesWithThePublicKeyOfTheSameFile()
        {
            string keyFile = MakeKeyFile("pwd");
            // The UTC kind makes ToUniversalTime leave the value unchanged, so the text is
            // predictable on any machine.
            DateTime when = new DateTime(2026, 12, 10, 12, 30, 0, DateTimeKind.Utc);
            var signature = new CashlessSignature(keyFile, "pwd");
            signature.UpdateSignatureString("muid");
            signature.UpdateSignatureString(250);
            signature.UpdateSignatureString(when);
            byte[] signed = Convert.FromBase64String(signature.GetSignature());

            Assert.Equal("2026-12-10T12:30:00Z", CashlessSignature.ConvertDateTime(when));
            using (X509Certificate2 cert = X509CertificateLoader.LoadPkcs12FromFile(keyFile, "pwd"))
            using (RSA rsa = cert.GetRSAPublicKey())
            {
                // The signed text is the three values joined with no separator: "muid", "250" and
                // the date text.
                Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes("muid2502026-12-10T12:30:00Z"), signed, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                // Changing one digit, 250 to 251, must fail verification.
                Assert.False(rsa.VerifyData(Encoding.UTF8.GetBytes("muid2512026-12-10T12:30:00Z"), signed, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
        }

        [Fact]
        public void ProviderSettingsRules()
        {
            var missing = Settings();
            missing.Remove(ZalmetixCashlessProvider.PrivateKeyPwdSettingId);
            // Without the password setting the constructor throws, with the Dutch
            // MISSING_CONFIGURATION text followed by "key pwd".
            Assert.Equal("Ontbrekende instelling: key pwd", Assert.Throws<PEException>(() => new ZalmetixCashlessProvider(missing)).Message);

            var settings = Settings();
            settings[ZalmetixCashlessProvider.NetworkTimeoutId] = "2000";
            settings[ZalmetixCashlessProvider.TrxRetryTimeId] = "10";
            // Timeout 2000 and retry time 10 are given, yet the buffer reports 15000 and 630.
            BufferSettings buffer = new ZalmetixCashlessProvider(settings).TempReturnBufferSettings();
            Assert.Equal(15000, buffer.Timeout);
            Assert.Equal(630, buffer.TimeBetweenRetries);
            Assert.False(buffer.BufferingEnabled);
            Assert.Equal(1500, buffer.AmountMaxTxn);
            Assert.Equal(10000, buffer.AmountMaxInBuffer);
            // The provider writes "False" for the queue setting back into the caller's dictionary.
            Assert.Equal("False", settings[ZalmetixCashlessProvider.TrxQueueEnabledId]);
        }

        [Fact]
        public void OrderLinesGoWithThePreparedPaymentTruncated()
        {
            var provider = new ZalmetixCashlessProvider(Settings());
            // A 130-character description is cut to 100 characters in the prepared payment.
            provider.setOrderLine(2, new string('x', 130), 125);
            provider.setOrderLine(1, "tea", 200);

            // prepareTxn returns the bytes of CashlessTxnData.Serialize, and the order lines keep
            // the order they were set in.
            CashlessTxnData data = CashlessTxnData.Deserialize(provider.prepareTxn(RulesTests.Token(), 450, "order-9"));
            Assert.Equal(450, data.Amount);
            Assert.Equal("order-9", data.UserRef);
            Assert.Equal("04A1B2C3", data.Token.getUidStringHex());
            Assert.Equal(2, data.Orderlines.Count);
            Assert.Equal(100, data.Orderlines[0].Description.Length);
            Assert.Equal(2, data.Orderlines[0].Quantity);
            Assert.Equal(200, data.Orderlines[1].UnitPrice);

            // After clearOrderLines, the next prepared payment carries no order lines.
            provider.clearOrderLines();
            Assert.Empty(CashlessTxnData.Deserialize(provider.prepareTxn(RulesTests.Token(), 1, "r")).Orderlines);
        }

        [Fact]
        public void StatsReportShowsTheLastStatistics()
        {
            var provider = new ZalmetixCashlessProvider(Settings());
            // TempUpdateStats supplies the numbers directly; AmountPending is reported as "Amount
            // in buffer".
            provider.TempUpdateStats(new BufferStatistics { PaymentsSucceeded = 3, AmountSucceeded = 750, PaymentsFailed = 1, AmountFailed = 20, AmountPending = 125 });
            string report = provider.generateStatsReport();
            // Each report line has the form "label : value" ending in "\n", and the label must
            // match exactly as written.
            Assert.Contains("Succesful Transactions : 3\n", report);
            Assert.Contains("Succesful Amount : 750\n", report);
            Assert.Contains("Failed Transactions : 1\n", report);
            Assert.Contains("Amount in buffer : 125\n", report);
        }

        [Fact]
        public void FactoryCreatesAProviderFromItsArguments()
        {
            // These arguments map to retry 900, timeout 20000, buffer total 5000 and per-payment
            // maximum 700.
            ICashlessHostprovider provider = new ZalmetixCashlessCOMFactory().createCashlessHostProvider("cert-1", "key.p12", "pwd",
                "https://127.0.0.1:1/", true, 900, CashlessLanguage.Language.ENGLISH, 20000, 5000, 700);
            BufferSettings buffer = provider.TempReturnBufferSettings();
            Assert.True(buffer.BufferingEnabled);
            Assert.Equal(900, buffer.TimeBetweenRetries);
            Assert.Equal(20000, buffer.Timeout);
            Assert.Equal(5000, buffer.AmountMaxInBuffer);
            Assert.Equal(700, buffer.AmountMaxTxn);
            // getHostProviderInf returns the provider object itself.
            Assert.Same(provider, provider.getHostProviderInf());
        }
    }
}
