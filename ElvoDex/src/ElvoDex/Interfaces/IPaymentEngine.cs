using System.Runtime.InteropServices;
using ElvoDex.Classes;

namespace ElvoDex.Interfaces
{
    /// <summary>
    /// The payment processing inteface.
    /// </summary>
    [ComVisible(true)]
    public interface IPaymentEngine
    {
        /// <summary>
        /// Sets the language for card prompting.
        /// </summary>
        void setLanguage(stringContent.Language language);

        /// <summary>
        /// Amounts are whole cents in an int, so the largest is 2,147,483,647 cents
        /// (21,474,836.47), and negatives are not excluded here.
        /// </summary>
        TransactionDetails doPayment(int cents, string userRef);
        TransactionDetails showBalance();
        TransactionDetails raiseBalance(int cents);

        void reset();


        /// <summary>
        /// Closes the connection.
        /// </summary>
        void close();


    }
}
