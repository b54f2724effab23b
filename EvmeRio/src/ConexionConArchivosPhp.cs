using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace EvmeRio
{
    /// <summary>
    /// Posts to the portal's PHP files through one HttpClient that keeps the portal's cookies
    /// </summary>
    public static class ConexionConArchivosPhp
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = AppInfo.CookieContainer });

        public static async Task<string> LlamoArchivoPhp(string parameters, string url, string archivo)
        {
            var content = new StringContent(parameters, Encoding.UTF8, "application/x-www-form-urlencoded");
            var response = await client.PostAsync(url + archivo, content).ConfigureAwait(false);
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }
}
