// Stand-in for the Cashless web service (IPaymentService), which can't be had here.
// Serves DoPaymentTransaction, DoChargeTransaction and RetrieveWallet as .NET's WCF client sends them
// (SOAP 1.2, WS-Addressing 1.0, https on 127.0.0.1), with wallets kept in memory.
// Usage: CashlessService PORT START_BALANCE KEYFILE KEYPWD
//   KEYFILE: the PKCS#12 file the POS signs with (created when it does not exist yet).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using schemas.multicard.nl.cashless.services;
using TaldaRen.Classes;

namespace CashlessService
{
    public static class Program
    {
        private const string ActionPrefix = "http://tempuri.org/IPaymentService/";
        private static readonly MessageVersion Version = MessageVersion.Soap12WSAddressing10;
        private static readonly Dictionary<string, int> Wallets = new Dictionary<string, int>();
        private static int _startBalance;
        private static int _ticket;
        private static string _keyFile;
        private static string _keyPwd;

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            _startBalance = int.Parse(args[1]);
            _keyFile = args[2];
            _keyPwd = args[3];
            if (!File.Exists(_keyFile))
            {
                using (RSA rsa = RSA.Create(2048))
                using (X509Certificate2 key = new CertificateRequest("CN=Cashless POS", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5)))
                {
                    File.WriteAllBytes(_keyFile, key.Export(X509ContentType.Pkcs12, _keyPwd));
                }
            }

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            X509Certificate2 serverCertificate = CreateServerCertificate();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(serverCertificate)));
            WebApplication app = builder.Build();
            app.Run(Handle);
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Cashless service stand-in listening on https://127.0.0.1:" + port + "/"));
            app.Run();
        }

        /// <summary>
        /// A root CA, trusted in the current user's Root store, and a localhost certificate issued by it.
        /// </summary>
        private static X509Certificate2 CreateServerCertificate()
        {
            const string caName = "CN=Cashless service stand-in CA";
            using (RSA caKey = RSA.Create(2048))
            using (RSA leafKey = RSA.Create(2048))
            {
                var caRequest = new CertificateRequest(caName, caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                using (X509Certificate2 ca = caRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.RemoveRange(store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, caName, false));
                    store.Add(X509CertificateLoader.LoadCertificate(ca.RawData));

                    var leafRequest = new CertificateRequest("CN=localhost", leafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    var names = new SubjectAlternativeNameBuilder();
                    names.AddDnsName("localhost");
                    names.AddIpAddress(IPAddress.Loopback);
                    leafRequest.CertificateExtensions.Add(names.Build());
                    leafRequest.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                    byte[] serial = new byte[8];
                    RandomNumberGenerator.Fill(serial);
                    using (X509Certificate2 leaf = leafRequest.Create(ca, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddMonths(6), serial))
                    {
                        return X509CertificateLoader.LoadPkcs12(leaf.CopyWithPrivateKey(leafKey).Export(X509ContentType.Pkcs12), null);
                    }
                }
            }
        }

        private static async System.Threading.Tasks.Task Handle(HttpContext context)
        {
            var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            body.Position = 0;
            Message request = Message.CreateMessage(XmlDictionaryReader.CreateTextReader(body, XmlDictionaryReaderQuotas.Max), int.MaxValue, Version);
            string operation = (request.Headers.Action ?? "").Replace(ActionPrefix, "");

            object response;
            switch (operation)
            {
                case "DoPaymentTransaction":
                    response = new DoPaymentTransactionResponse(Transact(Read<DoPaymentTransactionRequest>(request).request, -1));
                    break;
                case "DoChargeTransaction":
                    response = new DoChargeTransactionResponse(Transact(Read<DoChargeTransactionRequest>(request).request, 1));
                    break;
                case "RetrieveWallet":
                    response = new RetrieveWalletResponse(Wallet(Read<RetrieveWalletRequest>(request).request));
                    break;
                default:
                    context.Response.StatusCode = 400;
                    return;
            }

            Message reply = TypedMessageConverter.Create(response.GetType(), ActionPrefix + operation + "Response").ToMessage(response, Version);
            reply.Headers.RelatesTo = request.Headers.MessageId;
            var output = new MemoryStream();
            using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(output, new UTF8Encoding(false), false))
            {
                reply.WriteMessage(writer);
            }
            context.Response.ContentType = "application/soap+xml; charset=utf-8";
            await context.Response.Body.WriteAsync(output.ToArray());
        }

        private static T Read<T>(Message request)
        {
            return (T)TypedMessageConverter.Create(typeof(T), request.Headers.Action).FromMessage(request);
        }

        /// <summary>
        /// The signature the POS makes over these values, in the provider's order.
        /// </summary>
        private static bool Signed(string signature, params object[] values)
        {
            var expected = new CashlessSignature(_keyFile, _keyPwd);
            foreach (object value in values)
            {
                if (value is int) expected.UpdateSignatureString((int)value);
                else expected.UpdateSignatureString((string)value);
            }
            return expected.GetSignature() == signature;
        }

        private static int Balance(string muid)
        {
            int balance;
            return Wallets.TryGetValue(muid, out balance) ? balance : _startBalance;
        }

        /// <param name="sign">-1 debits the wallet (payment), 1 credits it (charge)</param>
        private static TransactionResponse Transact(TransactionRequest request, int sign)
        {
            var response = new TransactionResponse();
            lock (Wallets)
            {
                int balance = Balance(request.MUID);
                if (!Signed(request.Signature, request.SamUID, request.MUID, request.Amount, request.Currency, request.MinimumAge, request.RequestDate, request.Reference, request.CertificateID))
                    response.Code = (int)CashlessLanguage.errorCode.INVALID_SIGNATURE;
                else if (request.Amount <= 0)
                    response.Code = (int)CashlessLanguage.errorCode.INVALID_AMOUNT;
                else if (sign < 0 && balance < request.Amount)
                    response.Code = (int)CashlessLanguage.errorCode.INSUFFICIENT_BALANCE;
                else
                {
                    Wallets[request.MUID] = balance + sign * request.Amount;
                    response.Code = (int)CashlessLanguage.errorCode.SUCCESS;
                    response.TicketID = "T" + (++_ticket).ToString("D6");
                }
                response.Message = ((CashlessLanguage.errorCode)response.Code).ToString();
                Console.WriteLine("{0} {1} cents ({2} line(s)) for {3}: {4}, balance {5}", sign < 0 ? "payment" : "charge",
                    request.Amount, request.Items == null ? 0 : request.Items.Length, request.MUID, response.Message, Balance(request.MUID));
            }
            return response;
        }

        private static WalletResponse Wallet(WalletRequest request)
        {
            var response = new WalletResponse();
            lock (Wallets)
            {
                if (!Signed(request.Signature, request.SamUID, request.MUID, request.Currency, request.RequestDate, request.CertificateID))
                    response.Code = (int)CashlessLanguage.errorCode.INVALID_SIGNATURE;
                else
                {
                    response.Code = (int)CashlessLanguage.errorCode.SUCCESS;
                    response.Balance = Balance(request.MUID);
                }
                response.Message = ((CashlessLanguage.errorCode)response.Code).ToString();
                Console.WriteLine("wallet of {0}: {1}", request.MUID, response.Message);
            }
            return response;
        }
    }
}
