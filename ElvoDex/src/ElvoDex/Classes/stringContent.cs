using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ElvoDex.Classes
{
    /// <summary>This class contains the strings the engine will show to the user.
    ///Initially one language can be loaded (dutch or english) but also
    ///and custom language.</summary>
    public class stringContent
    {
        /// <summary>English means ElvoDex with english strings will be loaded.</summary>
        [Guid("1EFFFDE9-34E5-396A-BF28-FE83E966087E")]
        [ComVisible(true)]
        public enum Language { ENGLISH, DUTCH, CUSTOM }
        /// <summary>
        /// Each entry holds two strings. Index 0 goes to traces and exception messages. Index 1
        /// goes to the device displays and may contain '\n' line breaks. PaymentEngine indexes [1]
        /// directly, so every array, including custom ones, needs at least two elements.
        /// </summary>
        private Dictionary<msg, string[]> _englishPE;
        private Dictionary<msg, string[]> _dutchPE;
        /// <summary>
        /// Set only by the dictionary constructor. Otherwise it stays null, which getString and
        /// overrideString check for.
        /// </summary>
        private readonly Dictionary<msg, string[]> _customPE;

        /// <summary>
        /// getString(int) casts to this enum, so the order gives the numbers: doPaymentCust is 0
        /// and timeout is 26. Reordering or inserting values changes which number selects which
        /// message.
        /// </summary>
        public enum msg
        {
              doPaymentCust //Payment: (€2,50)
            , doPaymentRtlr //Paid: (€2,50)
            , doPaymentSuccessCust //Payment: (€2,50)
            , doPaymentSuccessRtlr //Paid: (€2,50)
            , showBalanceCardCust //Get balance: please present card
            , showBalanceCardRtlr //Balance Check: Wait for card
            , showBalanceSuccessCust  //Balance: (1000.30)
            , showBalanceSuccessRtlr //Balance: 1000.30
            , raiseBalanceCust //Raise balance by: (€2,50)
            , raiseBalanceRtlr //Raise balance by: (€2,50)
            , raiseBalanceSuccessCust //Raise balance completed
            , raiseBalanceSuccessRtlr //Raise balance completed
            , ok //OK
            , error // Error:
            , tagCust //Present card: <-please present card
            , tagRtlr //Wait for card... <-Status text card reader
            , progress //in progress...
            , thankyou   //Thank you //exit text
            , raiseError //Raise balance failed
            , balanceError //Get balance failed
            , paymentError //Payment failed
            , welcome //Welcome
            , canceled //Canceled
            , init //Initializing
            , scanning //Scanning
            , cardFound //Card found
            , timeout //Timeout occured
        }
        private stringContent.Language _language;
        /// <summary> stringContent constructor,by default the payment engine is loaded in Dutch.</summary>
        public stringContent()
        {
            // With no argument the instance starts in Dutch.
            _language = Language.DUTCH;
            loadStrings(_language);
        }
        /// <summary> stringContent constructor by Language. </summary>
        /// <param name="language">Give a language that the engine should be loaded in.</param>
        public stringContent(stringContent.Language language)
        {
            _language = language;
            // An instance created this way with Language.CUSTOM has no custom strings, so
            // getString throws ArgumentNullException.
            loadStrings(_language);
        }
        /// <summary> stringContent constructor by Dictionary. </summary>
        /// <param name="custom">Give your own custom strings for all the payment engine's messages</param>
        /// <exception cref="ArgumentNullException">No dictionary with strings have been provided</exception>
        public stringContent(IDictionary<msg, string[]> custom)
        {
            if (custom == null)
            {
                // Rejected here so that CUSTOM mode never starts without a table.
                throw new ArgumentNullException("custom");
            }
            // Copying the dictionary means later changes to the caller's dictionary do not reach
            // this instance. The string arrays themselves are shared, not copied.
            _customPE = new Dictionary<msg, string[]>(custom);
            loadStrings(Language.CUSTOM);
        }
        public void setLanguage(Language language)
        {
            // Only the selector changes. Switching to CUSTOM on an instance built without custom
            // strings makes getString throw ArgumentNullException.
            _language = language;
        }

        private void loadStrings(Language language)
        {
            // Both built-in tables are always built, even for CUSTOM, so a later switch to ENGLISH
            // or DUTCH works on any instance.
            _englishPE = LoadDictionaryPEEnglish();
            _dutchPE = LoadDictionaryPEDutch();
            _language = language;
        }

        private static Dictionary<msg, string[]> LoadDictionaryPEEnglish()
        {
            Dictionary<msg, string[]> dict = new Dictionary<msg, string[]>();
            // Dictionary.Add throws on a duplicate key, so each msg may be listed only once. Every
            // enum value appears here, so getString never falls back for a defined msg.
            dict.Add(msg.doPaymentCust, new string[] { "Payment: ", "Payment: " });
            dict.Add(msg.doPaymentRtlr, new string[] { "Payment: ", "Payment: " });
            dict.Add(msg.doPaymentSuccessCust, new string[] { "Paid: ", "Paid: " });
            dict.Add(msg.doPaymentSuccessRtlr, new string[] { "Paid: ", "Paid: " });
            dict.Add(msg.error, new string[] { "Error: ", "Error: " });
            dict.Add(msg.raiseBalanceCust, new string[] { "Raise balance by", "Raise balance by" });
            dict.Add(msg.raiseBalanceRtlr, new string[] { "Raise balance by", "Raise balance by" });
            dict.Add(msg.raiseBalanceSuccessCust, new string[] { "Raise balance completed", "Raise balance\ncompleted" });
            dict.Add(msg.raiseBalanceSuccessRtlr, new string[] { "Raise balance completed", "Raise balance\ncompleted" });
            dict.Add(msg.showBalanceCardCust, new string[] { "Balance Check\nPresent card", "Balance Check\nPresent card" });
            dict.Add(msg.showBalanceCardRtlr, new string[] { "Balance Check\nWait for card", "Balance Check\nWait for card" });
            dict.Add(msg.showBalanceSuccessCust, new string[] { "Balance: ", "Balance: " });
            dict.Add(msg.showBalanceSuccessRtlr, new string[] { "Balance is displayed to customer", "Balance is\ndisplayed to\ncustomer" });
            dict.Add(msg.ok, new string[] { "OK", "OK" });
            dict.Add(msg.tagCust, new string[] { "Present card", "Present card" });
            dict.Add(msg.tagRtlr, new string[] { "Wait for card...", "Wait for card" });
            dict.Add(msg.progress, new string[] { "In progress...", "In progress..." });
            dict.Add(msg.thankyou, new string[] { "Thank you", "Thank you" });
            dict.Add(msg.balanceError, new string[] { "Get balance failed", "Get balance\nfailed" });
            dict.Add(msg.paymentError, new string[] { "Payment failed", "Payment failed" });
            dict.Add(msg.raiseError, new string[] { "Raise balance\nfailed", "Raise failed" });
            dict.Add(msg.welcome, new string[] { "Welcome", "Welcome" });
            dict.Add(msg.init, new string[] { "Initializing", "Init" });
            dict.Add(msg.canceled, new string[] { "Canceled", "Canceled" });
            dict.Add(msg.scanning, new string[] { "Scanning...", "Scanning..." });
            dict.Add(msg.cardFound, new string[] { "Card found", "Card found" });
            dict.Add(msg.timeout, new string[] { "Timeout occured", "Timeout occured" });
            return dict;
        }

        private static Dictionary<msg, string[]> LoadDictionaryPEDutch()
        {
            // Keep the key set identical to the English table, so that switching language never
            // turns a lookup into the fallback.
            Dictionary<msg, string[]> dict = new Dictionary<msg, string[]>();
            dict.Add(msg.doPaymentCust, new string[] { "Betaling: ", "Betaling: " });
            dict.Add(msg.doPaymentRtlr, new string[] { "Betaling", "Betaling" });
            dict.Add(msg.doPaymentSuccessCust, new string[] { "Betaald: ", "Betaald: " });
            dict.Add(msg.doPaymentSuccessRtlr, new string[] { "Betaald: ", "Betaald: " });
            dict.Add(msg.error, new string[] { "Fout: ", "Fout: " });
            dict.Add(msg.raiseBalanceCust, new string[] { "Opwaarderen:", "Opwaarderen:" });
            dict.Add(msg.raiseBalanceRtlr, new string[] { "Opwaarderen:", "Opwaarderen:" });
            dict.Add(msg.raiseBalanceSuccessCust, new string[] { "Opwaarderen gelukt!", "Opwaarderen\ngelukt!" });
            dict.Add(msg.raiseBalanceSuccessRtlr, new string[] { "Opwaarderen gelukt!", "Opwaarderen\ngelukt!" });
            dict.Add(msg.showBalanceCardCust, new string[] { "Saldo opvragen\nUw kaart a.u.b.", "Saldo opvragen\nUw kaart a.u.b." });
            dict.Add(msg.showBalanceCardRtlr, new string[] { "Saldo opvragen", "Saldo opvragen" });
            dict.Add(msg.showBalanceSuccessCust, new string[] { "Saldo: ", "Saldo: " });
            dict.Add(msg.showBalanceSuccessRtlr, new string[] { "Saldo wordt getoond aan de klant", "Saldo wordt\ngetoond aan\nde klant" });
            dict.Add(msg.ok, new string[] { "OK", "OK" });
            dict.Add(msg.tagCust, new string[] { "Uw kaart a.u.b.", "Uw kaart a.u.b." });
            dict.Add(msg.tagRtlr, new string[] { "Wacht op de kaart van de klant...", "Wacht op kaart\nvan de klant..." });
            dict.Add(msg.progress, new string[] { "In behandeling...", "In behandeling..." });
            dict.Add(msg.thankyou, new string[] { "Dank u, tot ziens", "Dank u, tot ziens" });
            dict.Add(msg.balanceError, new string[] { "Saldo opvragen mislukt", "Saldo opvragen\nmislukt" });
            dict.Add(msg.paymentError, new string[] { "Betaling mislukt", "Betaling mislukt" });
            dict.Add(msg.raiseError, new string[] { "Opwaarderen mislukt", "Opwaarderen\nmislukt" });
            dict.Add(msg.welcome, new string[] { "Welkom", "Welkom" });
            dict.Add(msg.init, new string[] { "Opstarten", "Opstarten" });
            dict.Add(msg.canceled, new string[] { "Geannuleerd", "Geannuleerd" });
            dict.Add(msg.scanning, new string[] { "Scannen...", "Scannen..." });
            dict.Add(msg.cardFound, new string[] { "Kaart gevonden", "Kaart gevonden" });
            dict.Add(msg.timeout, new string[] { "Timeout opgetreden", "Timeout\nopgetreden" });
            return dict;
        }
        /// <summary>Returns a string with a description for the given msg</summary>
        /// <param name="stringNo">The requested msg.</param>
        /// <returns>the string associated with this number, or if the key could not be found an "Unknown error" string </returns>
        public string[] getString(msg stringNo)
        {
            // The fallbacks for a missing key hold a single element. Only the unknown-language
            // result has two.
            switch (_language)
            {
                case Language.ENGLISH:
                    return _englishPE.TryGetValue(stringNo, out var stringEN) ? stringEN : new[] { "Unknown error" };
                case Language.DUTCH:
                    return _dutchPE.TryGetValue(stringNo, out var stringNL) ? stringNL : new[] { "Onbekende fout" };
                case Language.CUSTOM:
                    if (_customPE == null)
                    {
                        // Reached when CUSTOM was chosen via setLanguage on an instance that was
                        // not built from a dictionary.
                        throw new ArgumentNullException();
                    }
                    return _customPE.TryGetValue(stringNo, out var stringCU) ? stringCU : new[] { "Unknown error" };
                default:
                    return new[] { "Unknown Language", "" };
            }
        }
        /// <summary>Returns a string with a description for the given message</summary>
        /// <param name="stringNo">The requested bericht.</param>
        /// <returns>the string associated with this number, or if the key could not be found an "Unknown error" string </returns>
        public string[] getString(int stringNo)
        {
            // There is no range check. For example, 27 (one past timeout) matches no key and
            // returns the fallback.
            return getString((msg) stringNo);
        }
        /// <summary>Overrides an existing message.</summary>
        /// <param name="lng">The language the message should be overridden in.</param>
        /// <param name="stringNo">A msg (element of the msg Enumerable) whose string value needs to be overridden.</param>
        /// <param name="newString">The value the specified message should be overridden by.</param>
        /// <returns>True if datum successfully replaced, false if failed.</returns>
        public bool overrideString(Language lng, msg stringNo, string[] newString)
        {
            // Only an existing entry is replaced. When Remove returns false the key was absent and
            // nothing is added, so this method can never add new keys.
            switch (lng)
            {
                case Language.CUSTOM:
                    // A custom dictionary that lacks a msg cannot gain it through this method.
                    if (_customPE != null && _customPE.Remove(stringNo))
                    { _customPE.Add(stringNo, newString); return true; }
                    else return false;
                case Language.DUTCH:
                    if (_dutchPE.Remove(stringNo))
                    { _dutchPE.Add(stringNo, newString); return true; }
                    else return false;
                case Language.ENGLISH:
                    if (_englishPE.Remove(stringNo))
                    { _englishPE.Add(stringNo, newString); return true; }
                    else return false;
                default:
                    return false;
            }
        }
    }

}
