/*
 * Roots the app in a NavigationPage so that later pages can be pushed and popped.
 */
using Xamarin.Forms;

namespace EvmeRio
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new NavigationPage(new MainPageCarrousel());
        }
    }
}
