/*
 * Drives the app end to end: each test starts a fresh app on StandInDevice against one Portal
 * shared by every test, types the numbered actions a screen offers, and checks the rendered text,
 * the app's Properties and what the portal recorded. The portal's TokenRows and Mails outlive a
 * test, so checks pick rows by this device's token or compare counts. Portal calls may finish
 * after the screen settles, so WaitFor polls for them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android;
using Xamarin.Forms;
using Xunit;

namespace EvmeRio.Tests
{
	/// <summary>
	/// Each test starts the app on the stand-in device, against the portal stand-in, and acts as a person would
	/// </summary>
	public class AppTests
	{
		/// <summary>
		/// Port 0 takes a free port, and the trailing slash makes Url + "EvmeRio/" a proper path.
		/// </summary>
		static readonly string portalUrl = Portal.Start("http://127.0.0.1:0").Urls.First() + "/";

		static System.Collections.Generic.IDictionary<string, object> Properties => Xamarin.Forms.Application.Current.Properties;

		static StandInDevice Start(bool keepProperties = false)
		{
			// Without the file there are no saved users; keepProperties instead acts as a second
			// launch of the same install.
			if (!keepProperties)
				File.Delete(StandInDevice.PropertiesFile);
			AppInfo.Url = portalUrl;
			var device = StandInDevice.Start();
			device.Settle();
			return device;
		}

		/// <summary>
		/// Logs in from LoginPage on screen with "Recordar usuario" checked
		/// </summary>
		static string LogInRemembered(StandInDevice device, string user, string password)
		{
			// The numbers follow the order in which StandInDevice numbers LoginPage's controls; 4
			// checks the remember box and 5 logs in.
			device.Do("1 " + user);
			device.Do("2 " + password);
			device.Do("3 Torre Sol");
			device.Do("4");
			return device.Do("5");
		}

		/// <summary>
		/// Fails the test if the condition does not hold within ten seconds.
		/// </summary>
		static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)));

		[Fact]
		public void StartWithNoSavedUserShowsLoginPage()
		{
			var screen = Start().Settle();

			Assert.StartsWith("MainPageCarrousel: page 1 of 1" + Environment.NewLine + "LoginPage", screen);
		}

		[Fact]
		public void LoginOpensWebBrowserOnThePortalsAddressWithTheSessionCookie()
		{
			var device = Start();
			device.Do("1 beto");
			// This password reaches the portal intact only if it is URL-encoded, since +, = and &
			// would change the form fields.
			device.Do("2 beto+1=2&3");

			var screen = device.Do("5");

			Assert.Contains("WebView: https://portal.example/inicio.php?id=12", screen);
			var browser = (WebView)((ContentPage)((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage).Content;
			// The browser shares the container that the HttpClient filled, so the page gets the
			// PHPSESSID cookie that Login.php set.
			Assert.Same(AppInfo.CookieContainer, browser.Cookies);
			Assert.NotNull(AppInfo.CookieContainer.GetCookies(new Uri(portalUrl))["PHPSESSID"]);
		}

		[Fact]
		public void RememberUserKeepsItAndRegistersItsTokenWithThePortal()
		{
			var device = Start();

			Assert.Contains("WebBrowser", LogInRemembered(device, "ana", "ana123"));

			// Convert.ToInt32 accepts the count whatever numeric type Properties holds.
			Assert.Equal(1, Convert.ToInt32(Properties["userCount"]));
			Assert.Contains("\"UserName\":\"ana\"", (string)Properties["User1"]);
			Assert.Contains("User1", File.ReadAllText(StandInDevice.PropertiesFile));
			// Other tests' rows stay in the queue, so this row is found by the device's token.
			WaitFor(() => Portal.TokenRows.Any(row => row["token"] == device.Token));
			var tokenRow = Portal.TokenRows.Single(row => row["token"] == device.Token);
			Assert.Equal(("Torre Sol", "7", "11", "101"), (tokenRow["edificio"], tokenRow["administracion"], tokenRow["id"], tokenRow["apartamento"]));
		}

		[Fact]
		public void FirebaseTokenReachesProperties()
		{
			var device = Start();

			Assert.Equal(device.Token, Properties["FirebaseToken"]);
		}

		[Fact]
		public void SecondStartListsTheKeptUserAndItsRowOpensWebBrowser()
		{
			LogInRemembered(Start(), "beto", "beto+1=2&3");
			var device = Start(keepProperties: true);

			Assert.Contains("[1] Torre Sol 202 12", device.Settle());
			Assert.Contains("WebView: https://www.portal.example/inicio.php?id=12", device.Do("1"));

			device.Do("back");
			// Nothing answers on port 1, so the row's call fails with an Error alert, and Ok
			// returns to the list.
			AppInfo.Url = "http://127.0.0.1:1/";
			Assert.Contains("ALERT Error", device.Do("1"));
			Assert.Contains("[1] Torre Sol 202 12", device.Do("Ok"));
		}

		[Fact]
		public void DeleteAsksAndNoKeepsTheUserWhileSiRemovesIt()
		{
			LogInRemembered(Start(), "ana", "ana123");
			var device = Start(keepProperties: true);

			// Action 2 is the row's delete control; only the accept answer, Sí, removes the user.
			Assert.Contains("ALERT Eliminar usuario", device.Do("2"));
			Assert.Contains("Torre Sol 101 11", device.Do("No"));
			Assert.True(Properties.ContainsKey("User1"));

			device.Do("2");
			Assert.DoesNotContain("Torre Sol", device.Do("Sí"));
			Assert.False(Properties.ContainsKey("User1"));
		}

		[Fact]
		public void PullingTheListDownReloadsItFromProperties()
		{
			LogInRemembered(Start(), "ana", "ana123");
			var device = Start(keepProperties: true);
			device.Do("page 2");
			LogInRemembered(device, "beto", "beto+1=2&3");
			device.Do("back");
			// The list was read at start, so beto's row appears only after refresh; it is [3]
			// because ana's row holds actions 1 and 2.
			Assert.DoesNotContain("202 12", device.Do("page 1"));

			Assert.Contains("[3] Torre Sol 202 12", device.Do("refresh"));
		}

		[Fact]
		public void AgregarUsuarioShowsLoginPageWithItsFieldsCleared()
		{
			LogInRemembered(Start(), "ana", "ana123");
			var device = Start(keepProperties: true);
			device.Do("page 2");
			device.Do("1 beto");
			device.Do("2 beto+1=2&3");
			device.Do("page 1");

			var screen = device.Do("3");

			Assert.Contains("page 2 of 2", screen);
			Assert.Contains("[1] Usuario: " + Environment.NewLine + "[2] Contraseña: " + Environment.NewLine, screen);
		}

		[Fact]
		public void PasswordRecoveryMailsAKnownEmail()
		{
			var device = Start();
			Assert.Contains("PasswordRecoveryPage", device.Do("6"));
			device.Do("1 carla+mar@example.com");

			device.Do("2");

			WaitFor(() => Portal.Mails.Any(mail => mail.Contains("carla+mar@example.com")));
		}

		// Error paths

		[Fact]
		public void WrongPasswordShowsAccesoDenegadoWithThePortalsReason()
		{
			var device = Start();
			device.Do("1 ana");
			device.Do("2 wrong");

			Assert.Contains("ALERT Acceso denegado: Usuario o contraseña incorrectos", device.Do("5"));
		}

		[Fact]
		public void UserKeptBeforeIsNotKeptAgain()
		{
			var device = Start();
			LogInRemembered(device, "ana", "ana123");
			device.Do("back");

			// The fields and check box are still set, so logging in again must not store the user
			// twice.
			Assert.Contains("WebBrowser", device.Do("5"));

			Assert.Equal(1, Convert.ToInt32(Properties["userCount"]));
			Assert.False(Properties.ContainsKey("User2"));
		}

		[Fact]
		public void EmptyEmailGetsNoMail()
		{
			var device = Start();
			device.Do("6");
			var mails = Portal.Mails.Count;

			// The empty attempt must send no mail: once the later mail lands, the count is exactly
			// one higher.
			device.Do("2");
			device.Do("1 ana@example.com");
			device.Do("2");

			WaitFor(() => Portal.Mails.Count > mails);
			Assert.Equal(mails + 1, Portal.Mails.Count);
		}
	}
}
