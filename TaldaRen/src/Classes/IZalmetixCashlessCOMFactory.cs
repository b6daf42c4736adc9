using System.Runtime.InteropServices;

using ElvoDex;
using ElvoDex.Classes;


using ElvoDex.Interfaces;
namespace TaldaRen.Classes
{
    /// <summary>
    /// COM clients bind to these members, so reordering, renaming or changing their signatures
    /// breaks existing callers.
    /// </summary>
    [ComVisible(true)]
    public interface IZalmetixCashlessCOMFactory
    {
      
        /// <summary>
        /// Inicializa el host provider
        /// </summary>
        /// <param name="CertId">Id del certificado de cliente</param>
        /// <param name="RSAKey">Clave RSA</param>
        /// <param name="RSAPwd">Password de la clave RSA</param>
        /// <param name="URL">Dirección URL del servicio web</param>
        /// <param name="language">Idioma a mostrar por los mensajes en pantalla</param>
        /// <param name="networkTimeout">Tiempo entre network retry</param>
        /// <returns>Objeto que implementa la interfaz IHostProvider</returns>
        ICashlessHostprovider createCashlessHostProvider(string CertId, string RSAKey, string RSAPwd, string URL, bool queueEnabled, int retryString, CashlessLanguage.Language language, int networkTimeout, int bufferMaxTotal, int bufferMaxTransaction);

    }
}
