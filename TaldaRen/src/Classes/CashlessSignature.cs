using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace TaldaRen.Classes
{
    /// <summary>
    /// RSA (SHA-256) signature of a Cashless request: the text of each value, in the order they are added,
    /// signed with the private key of a PKCS#12 file.
    /// </summary>
    public class CashlessSignature
    {
        /// <summary>
        /// Values are joined with no separator, so "ab" then "c" signs the same bytes as "a" then
        /// "bc". The order of the calls must match what the service rebuilds.
        /// </summary>
        private readonly StringBuilder _data = new StringBuilder();
        private readonly X509Certificate2 _certificate;

        /// <param name="rsaKey">path of the PKCS#12 file holding the private key</param>
        /// <param name="rsaKeyPwd">password of that file</param>
        public CashlessSignature(string rsaKey, string rsaKeyPwd)
        {
            // The file is read here, so a wrong path or password throws at construction.
            _certificate = X509CertificateLoader.LoadPkcs12FromFile(rsaKey, rsaKeyPwd);
        }

        /// <summary>
        /// The RequestDate text of a moment, in UTC
        /// </summary>
        public static string ConvertDateTime(DateTime dateTime)
        {
            // Local and Unspecified times are treated as local and converted to UTC. Seconds are
            // the finest unit and there is no fractional part.
            return dateTime.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", CultureInfo.InvariantCulture);
        }

        public void UpdateSignatureString(string value)
        {
            _data.Append(value);
        }

        public void UpdateSignatureString(int value)
        {
            // Invariant culture: no group separators, and "-" for negatives.
            _data.Append(value.ToString(CultureInfo.InvariantCulture));
        }

        public void UpdateSignatureString(DateTime value)
        {
            _data.Append(ConvertDateTime(value));
        }

        /// <summary>
        /// Base64 of the signature of all that was added
        /// </summary>
        public string GetSignature()
        {
            // Returns null when the certificate has no RSA private key, and SignData then throws.
            using (RSA rsa = _certificate.GetRSAPrivateKey())
            {
                // The buffer is never cleared, so a second call signs everything added so far.
                byte[] signature = rsa.SignData(Encoding.UTF8.GetBytes(_data.ToString()), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return Convert.ToBase64String(signature);
            }
        }
    }
}
