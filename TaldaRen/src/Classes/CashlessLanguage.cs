/*
 * Maps the provider's own error codes and the Cashless service's result codes to texts, from a
 * built-in English or Dutch table or from a table the caller supplies. Both public lookups go
 * through getEntry, which keys the table by the enum member's name. A missing key falls back to
 * the UNKNOWN entry, with the numeric code added in parentheses to its first text. If the table
 * has no UNKNOWN entry either, the literal "UNKNOWN" is used with an empty second text. Built-in
 * entries for internal errors hold one text; entries for result codes hold two.
 */
using System.Collections.Generic;

namespace TaldaRen.Classes
{
    /// <summary>
    /// Texts of the Cashless host provider: its own errors and the result codes of the Cashless service.
    /// A custom table is keyed by the names of internalErrorCode and errorCode (and UNKNOWN for a code it lacks):
    /// { text } for an internal error, { name, description } for a result code.
    /// </summary>
    public class CashlessLanguage
    {
        /// <summary>
        /// Only ENGLISH selects the English table; any other value, DUTCH included, gives the Dutch
        /// one.
        /// </summary>
        public enum Language { ENGLISH, DUTCH }

        /// <summary>
        /// Members are numbered from 0 by default, so ZALMETIX_NO_BALANCE is 3, and that number is
        /// what shows in a fallback text.
        /// </summary>
        public enum internalErrorCode
        {
            ZALMETIX_MISSING_CONFIGURATION,
            ZALMETIX_INVALID_CONFIGURATION,
            ZALMETIX_WEB_COM_ERROR,
            ZALMETIX_NO_BALANCE
        }

        /// <summary>
        /// Result codes of the Cashless service
        /// </summary>
        public enum errorCode
        {
            /// <summary>
            /// A number with no member here still casts to this type, and its ToString is its
            /// digits. getEntry then finds no such key and falls back, so 77 gives "Unknown error
            /// (77)" in English.
            /// </summary>
            SUCCESS = 1,
            INVALID_REQUEST = 2,
            INVALID_SIGNATURE = 3,
            INSUFFICIENT_BALANCE = 4,
            INVALID_AMOUNT = 5
        }

        /// <summary>
        /// Key of the fallback entry in any table, built-in or custom.
        /// </summary>
        private const string Unknown = "UNKNOWN";

        /// <summary>
        /// Keys are enum member names. The value arrays are handed out as they are on a hit.
        /// </summary>
        private readonly IDictionary<string, string[]> _entries;

        /// <summary>
        /// The default language is Dutch.
        /// </summary>
        public CashlessLanguage() : this(Language.DUTCH)
        {
        }

        public CashlessLanguage(Language language)
        {
            _entries = language == Language.ENGLISH ? LoadEnglish() : LoadDutch();
        }

        /// <summary>
        /// Copies the entries into a new Dictionary with the default ordinal string comparer,
        /// whatever comparer the source had. Later additions to the caller's dictionary don't reach
        /// this instance, but the arrays themselves are shared.
        /// </summary>
        public CashlessLanguage(IDictionary<string, string[]> dictionary)
        {
            _entries = new Dictionary<string, string[]>(dictionary);
        }

        /// <summary>
        /// The text of one of the provider's own errors
        /// </summary>
        public string getZalmetixLangEntry(internalErrorCode code)
        {
            // Takes only the first text. On a fallback this is the UNKNOWN text plus the code, for
            // example "Unknown error (3)" for ZALMETIX_NO_BALANCE when a custom table lacks it.
            return getEntry(code.ToString(), (int)code)[0];
        }

        /// <summary>
        /// The { name, description } of a result code of the Cashless service
        /// </summary>
        public string[] getLangEntry(errorCode code)
        {
            // On a hit this returns the table's own array, not a copy.
            return getEntry(code.ToString(), (int)code);
        }

        /// <summary>
        /// The key decides the lookup; the code is used only to build the fallback text.
        /// </summary>
        private string[] getEntry(string key, int code)
        {
            string[] entry;
            if (_entries.TryGetValue(key, out entry))
            {
                return entry;
            }
            // A custom UNKNOWN entry needs at least two texts, because the fallback reads
            // entry[1].
            if (!_entries.TryGetValue(Unknown, out entry))
            {
                // Taken when a custom table lacks UNKNOWN; for INSUFFICIENT_BALANCE (4) this
                // yields { "UNKNOWN (4)", "" }.
                entry = new[] { Unknown, "" };
            }
            // Built fresh on each fallback, so the stored UNKNOWN array keeps its text without the
            // code.
            return new[] { entry[0] + " (" + code + ")", entry[1] };
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each name may appear only once in this
        /// table.
        /// </summary>
        private static Dictionary<string, string[]> LoadEnglish()
        {
            Dictionary<string, string[]> dict = new Dictionary<string, string[]>();
            // The text ends in a colon and a space, and ProviderSettingsRules expects the missing
            // setting's name to follow it.
            dict.Add(internalErrorCode.ZALMETIX_MISSING_CONFIGURATION.ToString(), new[] { "Missing configuration setting: " });
            dict.Add(internalErrorCode.ZALMETIX_INVALID_CONFIGURATION.ToString(), new[] { "Invalid configuration" });
            dict.Add(internalErrorCode.ZALMETIX_WEB_COM_ERROR.ToString(), new[] { "Communication error with the Cashless service" });
            dict.Add(internalErrorCode.ZALMETIX_NO_BALANCE.ToString(), new[] { "No balance received" });
            dict.Add(errorCode.SUCCESS.ToString(), new[] { "Success", "OK" });
            dict.Add(errorCode.INVALID_REQUEST.ToString(), new[] { "Invalid request", "Invalid request" });
            dict.Add(errorCode.INVALID_SIGNATURE.ToString(), new[] { "Invalid signature", "Not authorized" });
            // The second text holds a line break, which splits it over two lines.
            dict.Add(errorCode.INSUFFICIENT_BALANCE.ToString(), new[] { "Insufficient balance", "Insufficient\nbalance" });
            dict.Add(errorCode.INVALID_AMOUNT.ToString(), new[] { "Invalid amount", "Invalid amount" });
            dict.Add(Unknown, new[] { "Unknown error", "Error" });
            return dict;
        }

        /// <summary>
        /// Uses the same keys as LoadEnglish, so both tables hold the same set of entries.
        /// </summary>
        private static Dictionary<string, string[]> LoadDutch()
        {
            Dictionary<string, string[]> dict = new Dictionary<string, string[]>();
            dict.Add(internalErrorCode.ZALMETIX_MISSING_CONFIGURATION.ToString(), new[] { "Ontbrekende instelling: " });
            dict.Add(internalErrorCode.ZALMETIX_INVALID_CONFIGURATION.ToString(), new[] { "Ongeldige configuratie" });
            dict.Add(internalErrorCode.ZALMETIX_WEB_COM_ERROR.ToString(), new[] { "Communicatiefout met de Cashless service" });
            dict.Add(internalErrorCode.ZALMETIX_NO_BALANCE.ToString(), new[] { "Geen saldo ontvangen" });
            dict.Add(errorCode.SUCCESS.ToString(), new[] { "Gelukt", "OK" });
            dict.Add(errorCode.INVALID_REQUEST.ToString(), new[] { "Ongeldig verzoek", "Ongeldig verzoek" });
            dict.Add(errorCode.INVALID_SIGNATURE.ToString(), new[] { "Ongeldige handtekening", "Niet toegestaan" });
            dict.Add(errorCode.INSUFFICIENT_BALANCE.ToString(), new[] { "Onvoldoende saldo", "Onvoldoende\nsaldo" });
            dict.Add(errorCode.INVALID_AMOUNT.ToString(), new[] { "Ongeldig bedrag", "Ongeldig bedrag" });
            dict.Add(Unknown, new[] { "Onbekende fout", "Fout" });
            return dict;
        }
    }
}
