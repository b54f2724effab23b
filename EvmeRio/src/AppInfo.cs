using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EvmeRio
{
    /// <summary>
    /// The portal's address and the calls the pages make to its PHP files
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// The portal's base address: EVMERIO_URL where it is set
        /// </summary>
        public static string Url { get; set; } = Environment.GetEnvironmentVariable("EVMERIO_URL") ?? "https://portal.example/";

        /// <summary>
        /// The portal's cookies, kept for every call and handed to the WebBrowser
        /// </summary>
        public static CookieContainer CookieContainer { get; } = new CookieContainer();

        public static Color ColorAzulInput = Color.FromHex("#1E88E5");

        public Task<string> LoginPOST(string username, string password)
        {
            return ConexionConArchivosPhp.LlamoArchivoPhp(username + password, Url + "EvmeRio/", "Login.php");
        }

        public string TraeDatosPOST(string user, string pass)
        {
            return ConexionConArchivosPhp.LlamoArchivoPhp("user=" + WebUtility.UrlEncode(user) + "&password=" + WebUtility.UrlEncode(pass), Url + "EvmeRio/", "TraeDatos.php").Result;
        }

        public Task<string> VerificoUsuarioClavePOST(string usuario, string clave, string adm, string url)
        {
            return ConexionConArchivosPhp.LlamoArchivoPhp(usuario + clave + adm + url, Url + "EvmeRio/", "VerificoUsuarioClave.php");
        }

        public Task<string> PasswordRecoveryPOST(string email)
        {
            return ConexionConArchivosPhp.LlamoArchivoPhp("email=" + WebUtility.UrlEncode(email), Url + "EvmeRio/", "RecuperarClave.php");
        }
    }
}
