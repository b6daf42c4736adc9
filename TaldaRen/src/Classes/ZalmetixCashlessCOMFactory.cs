/*
 * A COM-visible factory that packs its positional arguments into the string settings dictionary
 * ZalmetixCashlessProvider reads, then applies the chosen language. Numbers are written in
 * invariant culture, so the provider can parse them the same way under any locale.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace TaldaRen.Classes
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through
    /// IZalmetixCashlessCOMFactory.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ZalmetixCashlessCOMFactory : IZalmetixCashlessCOMFactory
    {
        /// <summary>
        /// The int retryString goes under TrxRetryTimeId; FactoryCreatesAProviderFromItsArguments
        /// expects 900 passed here to come back as TimeBetweenRetries 900.
        /// </summary>
        public ICashlessHostprovider createCashlessHostProvider(string CertId, string RSAKey, string RSAPwd, string URL, bool queueEnabled, int retryString, CashlessLanguage.Language language, int networkTimeout, int bufferMaxTotal, int bufferMaxTransaction)
        {
            // bool.ToString gives "True" or "False", the text stored under TrxQueueEnabledId.
            var settings = new Dictionary<string, string>
            {
                { ZalmetixCashlessProvider.CertificateSettingId, CertId },
                { ZalmetixCashlessProvider.PrivateKeySettingId, RSAKey },
                { ZalmetixCashlessProvider.PrivateKeyPwdSettingId, RSAPwd },
                { ZalmetixCashlessProvider.UrlSettingId, URL },
                { ZalmetixCashlessProvider.TrxQueueEnabledId, queueEnabled.ToString() },
                { ZalmetixCashlessProvider.TrxRetryTimeId, retryString.ToString(CultureInfo.InvariantCulture) },
                { ZalmetixCashlessProvider.NetworkTimeoutId, networkTimeout.ToString(CultureInfo.InvariantCulture) },
                { ZalmetixCashlessProvider.BufferMaxTotalId, bufferMaxTotal.ToString(CultureInfo.InvariantCulture) },
                { ZalmetixCashlessProvider.BufferMaxTransactionId, bufferMaxTransaction.ToString(CultureInfo.InvariantCulture) }
            };

            var provider = new ZalmetixCashlessProvider(settings);
            provider.SetLanguage(language);
            return provider;
        }
    }
}
