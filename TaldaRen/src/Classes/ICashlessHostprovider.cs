/*
 * Extends IHostProvider with COM-visible calls to add or clear order lines and to return an
 * IHostProvider.
 */
using ElvoDex;
using ElvoDex.Classes;

using ElvoDex.Interfaces;

using System.Runtime.InteropServices;
namespace TaldaRen.Classes
{
    /// <summary>
    /// ComVisible(true) lets COM clients see and call this interface.
    /// </summary>
    [ComVisible(true)]
    public interface ICashlessHostprovider : IHostProvider
    {
        #region Funcionalidades Cash key
        void setOrderLine( int quantity, string description, int unitprice);
        void clearOrderLines();
        IHostProvider getHostProviderInf();
        #endregion
    }
}
