/*
 * Shows a portal address in the page's Browser web view with the given cookies, which are set
 * before Source so the first load can send them.
 */
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeRio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebBrowser : ContentPage
    {
        public WebBrowser(string url, CookieContainer cookies)
        {
            InitializeComponent();
            Browser.Cookies = cookies;
            Browser.Source = url;
        }
    }
}
