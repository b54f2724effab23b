// Stand-in for the Android device, which this machine lacks: it starts the app's launcher activity as Android does,
// hands the app's messaging service a token as Firebase does, then takes typed commands in place of touches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Firebase.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android
{
	public class StandInDevice
	{
		/// <summary>
		/// Where the app's Properties are kept: its private storage, the working directory
		/// </summary>
		public const string PropertiesFile = "EvmeRio.properties.json";

		static volatile AlertArguments alert;
		readonly List<Action<string>> actions = new List<Action<string>>();
		RefreshView refreshView;
		bool busy;

		static StandInDevice()
		{
			MessagingCenter.Subscribe<Page, AlertArguments>(typeof(StandInDevice), Page.AlertSignalName, (page, arguments) => alert = arguments);
		}

		public string Token { get; } = Guid.NewGuid().ToString("N");

		public static void Main()
		{
			var device = Start();
			Console.WriteLine(device.Settle());
			for (string line; (line = Console.ReadLine()) != null;)
				Console.WriteLine(device.Do(line));
			Xamarin.Forms.Application.Current.SendSleep();
		}

		/// <summary>
		/// Starts the app as Android and Firebase do: the launcher activity's OnCreate, then a new token
		/// </summary>
		public static StandInDevice Start()
		{
			alert = null;
			var types = typeof(StandInDevice).Assembly.GetTypes();
			var launcher = types.First(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			((Activity)Activator.CreateInstance(launcher)).Create();
			var device = new StandInDevice();
			var messaging = types.First(type => type.IsSubclassOf(typeof(FirebaseMessagingService)));
			((FirebaseMessagingService)Activator.CreateInstance(messaging)).OnNewToken(device.Token);
			return device;
		}

		/// <summary>
		/// Answers the alert on screen, or carries out a command on the last screen; returns the screen once it stops changing
		/// </summary>
		public string Do(string command)
		{
			var shown = alert;
			alert = null;
			var words = command.Split(new[] { ' ' }, 2);
			var navigation = (NavigationPage)Xamarin.Forms.Application.Current.MainPage;
			if (shown != null)
				shown.SetResult(command == shown.Accept);
			else if (words[0] == "page" && navigation.RootPage is CarouselPage carousel)
				carousel.CurrentPage = carousel.Children[int.Parse(words[1]) - 1];
			else if (words[0] == "refresh")
				refreshView.IsRefreshing = true;
			else if (words[0] == "back")
				navigation.PopAsync();
			else
				actions[int.Parse(words[0]) - 1](words.Length > 1 ? words[1] : "");
			return Settle();
		}

		public string Settle()
		{
			string last = null;
			for (int tries = 0; tries < 100; tries++)
			{
				Thread.Sleep(100);
				string screen;
				try
				{
					screen = Screen();
				}
				catch (InvalidOperationException)
				{
					continue; // the app changed the page while it was read
				}
				if (screen == last && !busy)
					break;
				last = screen;
			}
			return last;
		}

		string Screen()
		{
			actions.Clear();
			busy = false;
			var screen = new StringBuilder();
			var page = ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage;
			if (page is CarouselPage carousel)
			{
				screen.AppendLine($"{page.GetType().Name}: page {carousel.Children.IndexOf(carousel.CurrentPage) + 1} of {carousel.Children.Count}");
				page = carousel.CurrentPage;
			}
			screen.AppendLine(page.GetType().Name);
			Show(page, screen);
			var shown = alert;
			if (shown != null)
				screen.AppendLine($"ALERT {shown.Title}: {shown.Message} ({(shown.Accept + " " + shown.Cancel).Trim()})");
			return screen.ToString();
		}

		void Show(Element element, StringBuilder screen)
		{
			switch (element)
			{
				case Label label:
					screen.AppendLine(label.Text);
					break;
				case Entry entry:
					screen.AppendLine(Use(text => entry.Text = text) + entry.Placeholder + ": " + entry.Text);
					break;
				case CheckBox box:
					screen.AppendLine(Use(_ => box.IsChecked = !box.IsChecked) + (box.IsChecked ? "[x]" : "[ ]"));
					break;
				case Button button:
					screen.AppendLine(Use(_ => ((IButtonController)button).SendClicked()) + "(" + button.Text + ")");
					break;
				case WebView web:
					screen.AppendLine("WebView: " + (web.Source as UrlWebViewSource)?.Url);
					break;
				case ActivityIndicator indicator:
					busy |= indicator.IsRunning;
					break;
				case ListView list:
					var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
					for (int index = 0; index < rows.Count; index++)
					{
						int tapped = index;
						var cell = rows[index];
						var row = new StringBuilder(Use(_ => list.NotifyRowTapped(tapped, cell)));
						Show(cell, row);
						screen.AppendLine(row.Replace(Environment.NewLine, " ").ToString().Trim());
					}
					break;
				default:
					if (element is RefreshView refresh)
					{
						refreshView = refresh;
						busy |= refresh.IsRefreshing;
					}
					foreach (var child in ((IElementController)element).LogicalChildren)
						Show(child, screen);
					break;
			}
		}

		string Use(Action<string> action)
		{
			actions.Add(action);
			return "[" + actions.Count + "] ";
		}
	}
}
