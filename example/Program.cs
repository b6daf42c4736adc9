/*
 * Builds a host provider (a demo one, or a cashless one when the arguments begin with --cashless
 * and at least five are given), opens a payment engine on the first listed USB terminal, and runs
 * the remaining arguments as commands in order. Progress events print as they arrive, and a
 * failing command prints its exception and the loop moves on.
 */
using System;
using ElvoDex;
using ElvoDex.Classes;
using ElvoDex.Interfaces;
using TaldaRen.Classes;

namespace Example
{
    /// <summary>
    /// A calling program's part: host provider, terminal, engine, then the commands of the command line.
    /// Usage: Example [--cashless URL CERTID KEYFILE KEYPWD] (balance | pay CENTS REF | raise CENTS | lang en|nl)...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int next = 0;
            IHostProvider host = new DemoHostProvider();
            if (args.Length >= 5 && args[0] == "--cashless")
            {
                // Per the usage line, the URL in args[1] goes in fourth position, after the
                // certificate id, key file and key password.
                host = new ZalmetixCashlessCOMFactory().createCashlessHostProvider(args[2], args[3], args[4], args[1], true, 630,
                    CashlessLanguage.Language.DUTCH, 15000, 10000, 1500);
                // Skips the five cashless arguments so the command loop starts after them.
                next = 5;
            }

            var factory = new ZalmetixCOMFactory();
            RTPUsbDesc[] terminals = factory.listUSBDevices();
            if (terminals.Length == 0)
            {
                Console.WriteLine("No terminal found");
                return 1;
            }
            Console.WriteLine("Terminal: {0} {1} ({2})", terminals[0].manufacturer, terminals[0].productName, terminals[0].canonicalId);
            var engine = (PaymentEngine)factory.createUSBPaymentEngine(terminals[0].canonicalId, (int)RTPDevice.AID.CASHLESS_BETALEN, host);
            engine.Progress.ProgressChanged += (p, e) => Console.WriteLine("progress: {0} {1} {2}", e.PaymentStatus, e.Message, e.Id);
            engine.Progress.ProgressDone += (p, e) => Console.WriteLine("done: {0} cents, card {1}", e.Amount, e.Id);

            while (next < args.Length)
            {
                // Each command consumes its own arguments by advancing next, so "pay 250 A1
                // balance" reads 250 and A1, then next points at balance.
                string command = args[next++];
                try
                {
                    switch (command)
                    {
                        case "balance":
                            Print(engine.showBalance());
                            break;
                        case "pay":
                            // A missing argument throws IndexOutOfRangeException after next has
                            // already advanced past the end, so the loop stops after the error is
                            // printed.
                            int cents = int.Parse(args[next++]);
                            Print(engine.doPayment(cents, args[next++]));
                            break;
                        case "raise":
                            Print(engine.raiseBalance(int.Parse(args[next++])));
                            break;
                        case "lang":
                            // Any value other than "en" selects Dutch.
                            engine.setLanguage(args[next++] == "en" ? stringContent.Language.ENGLISH : stringContent.Language.DUTCH);
                            break;
                        default:
                            Console.WriteLine("Unknown command: " + command);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
                }
            }

            engine.close();
            return 0;
        }

        private static void Print(TransactionDetails details)
        {
            // A null value is skipped, and InvalidOperationException is swallowed so one
            // unavailable attribute doesn't hide the others.
            foreach (string key in new[] { TransactionDetails.StatusKey, TransactionDetails.BalanceKey, TransactionDetails.TransactionRef })
            {
                try
                {
                    string value = details.GetTransactionAttribute(key);
                    if (value != null) Console.WriteLine("{0} = {1}", key, value);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }
}
