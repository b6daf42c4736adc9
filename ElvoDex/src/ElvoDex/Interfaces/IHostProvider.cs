/*
 * COM-visible contract a host implements to run payment, balance and balance-raise transactions
 * for a token, to report statistics, and to supply and receive buffer data.
 */
using System.Runtime.InteropServices;
using ElvoDex.Classes;

namespace ElvoDex.Interfaces
{
    [ComVisible(true)]
    public interface IHostProvider
    {
        TransactionDetails performPaymentTxn(TokenInfo token, int cents, string userRef);
        byte[] prepareTxn(TokenInfo token, int cents, string userRef);
        /// <summary>
        /// Accepts a byte array, the same type prepareTxn returns, instead of token, cents and
        /// reference.
        /// </summary>
        TransactionDetails performPaymentTxn(byte[] txn);
        TransactionDetails performGetBalanceTxn(TokenInfo token);
        TransactionDetails performRaiseBalanceTxn(TokenInfo token, int cents);

        string generateStatsReport();

        BufferSettings TempReturnBufferSettings();
        void TempUpdateStats(BufferStatistics statistics);
    }
}
