using System.Runtime.InteropServices;

namespace ElvoDex.Interfaces
{
    /// <summary>
    /// A simple interface for reading transaction details
    /// </summary>
    [ComVisible(true)]
    public interface ITransactionDetails
    {
        /// <summary>
        /// Returns the value for a certain <paramref name="key"/> in the transaction details.
        /// </summary>
        /// <param name="key">The key for the transaction attribute.</param>
        string GetTransactionAttribute(string key);
    }
}
