/*
 * Page code-behind that sends the current RecoveryEmail text to AppInfo.PasswordRecoveryPOST when
 * the recovery button handler runs.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeRio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordRecoveryPage : ContentPage
    {
        AppInfo appInfo = new AppInfo();

        public PasswordRecoveryPage()
        {
            StyleId = "body";
            InitializeComponent();
        }


        private void RecoveryButton_Clicked(object sender, EventArgs e)
        {
           // The text is passed as-is, with no empty or format check here.
           appInfo.PasswordRecoveryPOST(RecoveryEmail.Text);
        }
    }
}
