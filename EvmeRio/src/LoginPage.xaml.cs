/*
 * Handles the login form. On button press it posts the URL-encoded credentials through AppInfo and
 * treats the exact reply "OK" as success. If the save switch is on and the user is new, it stores
 * the user in the application properties and registers this device's notification token with the
 * building data from a second lookup. It then checks the same credentials again under different
 * field names and opens a WebBrowser with the reply and AppInfo's shared cookie container. Saved
 * users sit under keys "User1", "User2" and so on, with "userCount" holding the highest index.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;


namespace EvmeRio
{
    public partial class LoginPage : ContentPage
    {
        AppInfo appInfo = new AppInfo();

        public LoginPage()
        {
            StyleId = "body";
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Each value is encoded twice because the login call and the verification call take
            // different field names; the leading "&" lets the pieces be joined directly.
            string username = "user=" + WebUtility.UrlEncode(Username.Text);
            string password = "&password=" + WebUtility.UrlEncode(Userpassword.Text);
            string usuario = "usuario=" + WebUtility.UrlEncode(Username.Text);
            string clave = "&clave=" + WebUtility.UrlEncode(Userpassword.Text);
            string adm = "&adm=7";
            string url = "&url=https://portal.example/";

            try
            {
                // .Result blocks until the POST finishes; any reply other than "OK" is shown as
                // the denial message.
                var result = appInfo.LoginPOST(username, password).Result;

                if (result == "OK")
                {
                    if (SaveUserSwitch.IsChecked == true)
                    {
                        int userCount = 0;

                        if (Application.Current.Properties.ContainsKey("userCount"))
                        {
                            userCount = Convert.ToInt32(Application.Current.Properties["userCount"]);
                        }

                        // This is the index a new user would take: if "userCount" is 2, the new
                        // entry becomes "User3".
                        userCount = userCount + 1;

                        if (UserAlreadySaved(Username.Text, Userpassword.Text, userCount) == false)
                        {
                            // The count is stored only when the user is new, so repeated logins
                            // leave no gaps in the key sequence.
                            Application.Current.Properties["userCount"] = userCount;

                            JObject json = JObject.Parse(appInfo.TraeDatosPOST(Username.Text, Userpassword.Text));
                            JToken edificio = json["edificio"];
                            JToken administración = json["adm"];
                            JToken apto = json["apto"];
                            JToken id = json["id"];


                            // Apartment and id come from the server's response, while the building
                            // comes from the page's Building field.
                            var convertToSerialize = new User(Username.Text, Userpassword.Text, Building.Text, apto.ToString(), id.ToString());

                            var serializedUser = JsonConvert.SerializeObject(convertToSerialize);

                            Application.Current.Properties.Add("User" + userCount, serializedUser);

                            // Persists the properties dictionary so saved users survive a restart.
                            Application.Current.SavePropertiesAsync();

                            SaveIdentityInformationForNotificationsCenter(edificio, administración, apto, id);
                        }
                    }

                    string vuelta = appInfo.VerificoUsuarioClavePOST(usuario, clave, adm, url).Result;

                    Navigation.PushAsync(new WebBrowser(vuelta, AppInfo.CookieContainer));

                }
                else
                {
                    DisplayAlert("Acceso denegado", result, "Ok");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.ToString(), "Ok");
            }
        }

        private static void SaveIdentityInformationForNotificationsCenter(JToken edificio, JToken administración, JToken apto, JToken id)
        {

            //Convierto JToken a Stirng
            string administracion = administración.ToString().Trim();
            string building = edificio.ToString().Trim();
            string apartamento = apto.ToString().Trim();
            string idusuario = id.ToString().Trim();
            // Requires a "FirebaseToken" entry; if it is missing the indexer throws, and the
            // caller's catch shows the exception.
            string token = Application.Current.Properties["FirebaseToken"].ToString(); 


            string parameters = "token=" + token + "&edificio=" + building + "&administracion=" + administracion + "&id=" + idusuario + "&apartamento=" + apartamento;

            ConexionConArchivosPhp.LlamoArchivoPhp(parameters, AppInfo.Url + "EvmeRio/", "InsertarTokenNotificaciones.php");

        }

        /// <summary>
        /// Scans keys "User1" to "User{userCount}", skipping missing ones, and matches only on an
        /// exact UserName and Password pair.
        /// </summary>
        private bool UserAlreadySaved(string user, string pass, int userCount)
        {
            for (int i = 1; i <= userCount; i++)
            {
                if (Application.Current.Properties.ContainsKey("User" + i))
                {
                    JObject jsonUser = JObject.Parse(Application.Current.Properties["User" + i] as string);

                    JToken userName = jsonUser["UserName"];
                    JToken password = jsonUser["Password"];

                    if (userName.ToString() == user && password.ToString() == pass)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Public so callers outside the page can reset the form.
        /// </summary>
        public void ClearFields()
        {
            Username.Text = string.Empty;
            Userpassword.Text = string.Empty;
        }

        private void PasswordRecoveryButton_Clicked(object sender, EventArgs e)
        {

            Navigation.PushAsync(new PasswordRecoveryPage());

        }
    }
}
