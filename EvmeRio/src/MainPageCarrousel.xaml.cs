/*
 * Builds a two-page carousel from accounts stored in Application.Current.Properties, where
 * "userCount" holds a count and "User1" to "UserN" hold JSON strings. The first page lists those
 * accounts and the second is the login page. Pulling the list, or deleting a row, reloads the
 * properties and swaps a freshly built list into CurrentUserLayout, the one container every
 * rebuild writes into. Tapping a row logs in through two POST calls on AppInfo and opens a
 * WebBrowser page at the URL they return.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeRio
{
    /// <summary>
    /// Xamarin Forms Xaml MainPageCarrousel
    /// The start page with the little menu for every saved user
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageCarrousel : CarouselPage
    {
        /// <summary>
        /// Single instance - Main layout of the start page
        /// </summary>
        StackLayout MainLayout = new StackLayout { StyleId = "body", VerticalOptions = LayoutOptions.StartAndExpand, TranslationY = 50 };

        /// <summary>
        /// Single instance - Layout for the current user
        /// </summary>
        StackLayout CurrentUserLayout = new StackLayout { StyleId = "body" };

        /// <summary>
        /// Single instance
        /// Login Page needed only if user wants to add a new one or there is no saved user
        /// </summary>
        LoginPage LoginPg = new LoginPage();

        /// <summary>
        /// Image instance
        /// </summary>
        Image img = new Image();

        /// <summary>
        /// AddUser Button instance
        /// </summary>
        Button AddUserButton = new Button();

        /// <summary>
        /// Current User Content Page
        /// </summary>
        ContentPage CurrentUserContentPage = new ContentPage();

        /// <summary>
        /// Activity indicator instance
        /// </summary>
        ActivityIndicator activityIndicator = new ActivityIndicator();

        /// <summary>
        /// With no saved accounts the carousel holds only the login page; otherwise the account
        /// page comes first and the login page second.
        /// </summary>
        public MainPageCarrousel()
        {
            InitializeComponent();

            #region Start Page
            // The early return means MainLayout, the button, the image and the indicator are never
            // assembled when nothing is saved.
            if (ThereAreSavedUsers() == false || GetSavedUserCount() == 0)
            {
                // Redirect to Login Page
                Children.Add(LoginPg);
                CurrentPage = LoginPg;
                return;
            }
            #endregion

            // Get the saved user count
            int userCount = Convert.ToInt32(Application.Current.Properties["userCount"]);

            // Get the LIST (with all the users)
            List<User> accounts = new List<User>();
            // Indexes whose entry was deleted are skipped, so a count larger than the number of
            // remaining accounts is harmless.
            LoadUserList(userCount, accounts);

            // Get the list view
            RefreshView ListOfUsers = ReturnUpdatedRefreshView(accounts);
            CurrentUserLayout.Children.Add(ListOfUsers);

            // Finally, add the main layout
            CurrentUserContentPage.StyleId = "body";

            Label PageLabel = new Label { Text = "Usuarios Guardados" };
            PageLabel.StyleId = "h1";

            MainLayout.Children.Add(PageLabel);
            MainLayout.Children.Add(CurrentUserLayout);

            // the little image
            img = new Image
            {
                MinimumHeightRequest = 100,
                Source = "fondo.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit
            };

            // And the addNewUserButton
            AddUserButton = new Button
            {
                Text = "Agregar Usuario",
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(5, 0, 5, 0),
                MinimumHeightRequest = 50,
                MinimumWidthRequest = 200,
                BackgroundColor = Color.White,
                TextColor = AppInfo.ColorAzulInput
            };

            // The indicator is configured here but only placed on the page by the content stack
            // below.
            AddUserButton.Clicked += AddUserButton_Clicked;
            InitializeActivityIndicator();

            // And finally, return the content
            var content = new StackLayout { Children = { MainLayout, AddUserButton, activityIndicator, img } };
            // Wrapping the stack in a ScrollView lets the fixed-height list, button and image
            // scroll together on small screens.
            CurrentUserContentPage.Content = new ScrollView { Content = content };
            // END of Start Page

            // The complete page with everything
            Children.Add(CurrentUserContentPage);
            // The login page is added second, so it can be reached by swiping or through
            // AddUserButton.
            Children.Add(LoginPg);
        }

        /// <summary>
        /// The indicator stays visible but idle; the refresh command and row taps switch IsRunning
        /// on and off around their work.
        /// </summary>
        void InitializeActivityIndicator()
        {
            activityIndicator.IsVisible = true;
            activityIndicator.IsEnabled = true;
            activityIndicator.Color = Color.White;
            activityIndicator.HorizontalOptions = LayoutOptions.Center;
            activityIndicator.VerticalOptions = LayoutOptions.Center;
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// The login page's fields are reset before the carousel switches to it.
        /// </summary>
        void AddUserButton_Clicked(object sender, EventArgs e)
        {
            LoginPg.ClearFields();
            CurrentPage = LoginPg;
        }

        /// <summary>
        /// Builds a new ListView over the given accounts inside a RefreshView; callers discard the
        /// previous one rather than updating its ItemsSource.
        /// </summary>
        RefreshView ReturnUpdatedRefreshView(List<User> accounts)
        {
            // Get the ListView
            var userList = new ListView
            {
                HeightRequest = 300,
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                ItemsSource = accounts,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label BuildingName = new Label { StyleId = "h2", HorizontalOptions = LayoutOptions.Start };
                    // Bindings resolve against the row's User, which is also the BindingContext
                    // the delete handler reads from its button.
                    BuildingName.SetBinding(Label.TextProperty, "Building");

                    Label Apto = new Label { StyleId = "h2" };
                    Apto.SetBinding(Label.TextProperty, "Apto");

                    Label ID = new Label { StyleId = "h2" };
                    ID.SetBinding(Label.TextProperty, "Identity");

                    // Delete button
                    var faSolid = (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"];

                    // The button shows a single glyph drawn with the solid icon font looked up in
                    // the application resources.
                    Button DeleteButton = new Button
                    {
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        BackgroundColor = Color.Transparent,
                        FontSize = 20,
                        Text = "\uF2ED",
                        FontFamily = faSolid,
                        TextColor = Color.White,
                        HeightRequest = 60,
                        WidthRequest = 60
                    };

                    // Every row shares this handler; the user to delete is identified only through
                    // the button's BindingContext.
                    DeleteButton.Clicked += DeleteButton_Clicked;

                    return new ViewCell
                    {
                        Height = 50,

                        View = new StackLayout
                        {
                            Padding = 5,
                            Orientation = StackOrientation.Horizontal,
                            Children = { BuildingName, Apto, ID, DeleteButton }
                        },
                    };
                })
            };

            userList.ItemTapped += List_ItemTapped;

            // Refresh
            var refreshView = new RefreshView
            {
                Content = userList,
            };

            // The command replaces this RefreshView with a new one, so IsRefreshing is cleared at
            // the end to stop the spinner on the old view.
            refreshView.Command = new Command(async () =>
            {
                activityIndicator.IsRunning = true;
                await RefreshUserListAsync();
                activityIndicator.IsRunning = false;
                refreshView.IsRefreshing = false;
            });

            return refreshView;
        }

        async Task RefreshUserListAsync()
        {
            // Pauses half a second before reloading so the refresh indicator is visible briefly.
            await Task.Delay(500);

            // Get the saved user count
            int userCount = Convert.ToInt32(Application.Current.Properties["userCount"]);

            // Get the LIST (with all the users)
            List<User> accounts = new List<User>();
            LoadUserList(userCount, accounts);

            // Get the list view
            RefreshView ListOfUsers = ReturnUpdatedRefreshView(accounts);
            // Clearing first keeps exactly one list in the layout.
            CurrentUserLayout.Children.Clear();
            CurrentUserLayout.Children.Add(ListOfUsers);
        }

        /// <summary>
        /// Asks for confirmation, removes matching stored entries, saves, and rebuilds the list and
        /// page content.
        /// </summary>
        async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            // Delete the user
            var MyButton = (Button)sender;
            User item = MyButton.BindingContext as User;

            if (item == null)
                return;

            // The count is read before the prompt and is not decreased, so remaining entries keep
            // their indexes and gaps are left behind.
            int userCount = GetSavedUserCount();

            var DeleteUserAnswer = await DisplayAlert("Eliminar usuario", "¿Está seguro que desea continuar?", "Sí", "No");

            if (DeleteUserAnswer == false)
                return;

            string tappedUser = JsonConvert.SerializeObject(item);
            // An entry is removed only when its stored string equals the re-serialized User
            // exactly; every identical duplicate is removed too, while any difference in field
            // order or formatting keeps an entry.
            for (int i = 1; i <= userCount; i++)
            {
                string thisUser = "User" + i;

                if (Application.Current.Properties.ContainsKey(thisUser) && (string)Application.Current.Properties[thisUser] == tappedUser)
                    Application.Current.Properties.Remove(thisUser);
            }

            // Save and update the page
            await Application.Current.SavePropertiesAsync();

            // Recreate the list to show
            var accounts = new List<User>();
            LoadUserList(userCount, accounts);

            // Finally, refresh the page
            RefreshView ListOfUsers = ReturnUpdatedRefreshView(accounts);
            CurrentUserLayout.Children.Clear();
            CurrentUserLayout.Children.Add(ListOfUsers);

            // With nothing left the count becomes 0, so GetSavedUserCount reports 0 and the start
            // page shows only the login page.
            if (accounts.Count == 0)
                Application.Current.Properties["userCount"] = 0;

            // And the complete content
            var content = new StackLayout { Children = { MainLayout, AddUserButton, activityIndicator, img } };
            // The content stack is rebuilt from the same long-lived layout, button, indicator and
            // image instances.
            CurrentUserContentPage.Content = new ScrollView { Content = content };
        }

        async void List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The indicator runs for the whole login exchange and is switched off after both
            // success and failure.
            activityIndicator.IsRunning = true;

            // Don't show the text selected
            var myListView = sender as ListView;
            // Clearing the selection stops the tapped row from staying highlighted.
            if (myListView != null)
                myListView.SelectedItem = null;

            try
            {
                string loginRedirectUrl = await LoginRedirectUrlAsync(e.Item);

                // An empty URL, from a failed login or a non-User item, leaves the user on this
                // page with no message.
                if (!string.IsNullOrEmpty(loginRedirectUrl))
                    await Navigation.PushAsync(new WebBrowser(loginRedirectUrl, AppInfo.CookieContainer));
            }
            catch (Exception ex)
            {
                // The alert task is discarded so the indicator stops without waiting for the
                // dialog to be dismissed.
                _ = DisplayAlert("Error", ex.ToString(), "Ok");
            }

            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Logs in with a two-step exchange: LoginPOST sends user and password fields, and only a
        /// reply of exactly "OK" leads to VerificoUsuarioClavePOST, whose result is returned as the
        /// redirect URL.
        /// </summary>
        async Task<string> LoginRedirectUrlAsync(Object item)
        {
            var myItem = item as User;
            // Any tapped item that is not a User yields an empty string rather than an exception.
            if (myItem == null)
                return String.Empty;

            AppInfo myAppInfo = new AppInfo();

            // First Login (into main page)
            var user = "user=" + WebUtility.UrlEncode(myItem.UserName);
            // Values are URL-encoded before being joined into form fields, so "a b&c" becomes
            // "a+b%26c" and cannot split a field.
            var password = "&password=" + WebUtility.UrlEncode(myItem.Password);

            // On the event of successful login, return the redirect url
            var login = await myAppInfo.LoginPOST(user, password);
            if (login == "OK")
            {
                var usuario = "usuario=" + WebUtility.UrlEncode(myItem.UserName);
                var clave = "&clave=" + WebUtility.UrlEncode(myItem.Password);
                // The second request sends the same credentials under different field names plus
                // fixed adm and url values.
                var adm = "&adm=7";
                var url = "&url=https://www.portal.example/";
                return await myAppInfo.VerificoUsuarioClavePOST(usuario, clave, adm, url);
            }

            return String.Empty;
        }

        /// <summary>
        /// Appends accounts to the caller's list in index order; for example, with userCount 3 and
        /// "User2" removed, it adds the users from "User1" and "User3".
        /// </summary>
        static void LoadUserList(int userCount, List<User> accounts)
        {
            for (int i = 1; i <= userCount; i++)
            {
                if (Application.Current.Properties.ContainsKey("User" + i))
                {
                    // Values that are not strings give null through the as cast and are skipped by
                    // the empty check below.
                    var json = Application.Current.Properties["User" + i] as string;

                    if (!string.IsNullOrEmpty(json))
                    {
                        // Fields are read by name, so a missing field becomes null in the User
                        // instead of failing.
                        var savedUser = JObject.Parse(json);
                        accounts.Add(new User(
                            (string)savedUser["UserName"],
                            (string)savedUser["Password"],
                            (string)savedUser["Building"],
                            (string)savedUser["Apto"],
                            (string)savedUser["Identity"]));
                    }
                }
            }
        }

        static bool ThereAreSavedUsers()
        {
            // Only checks that the key exists; a stored count of 0 still returns true, which is
            // why the constructor also checks the count.
            return Application.Current.Properties.ContainsKey("userCount");
        }

        /// <summary>
        /// Returns 0 when no count has been stored.
        /// </summary>
        static int GetSavedUserCount()
        {
            if (Application.Current.Properties.ContainsKey("userCount"))
                return Convert.ToInt32(Application.Current.Properties["userCount"]);

            return 0;
        }
    }
}
