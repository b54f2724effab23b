// Stand-in for Xamarin.Forms' Android platform, which needs the Android workload that this machine lacks:
// Forms.Init gives Xamarin.Forms this device's services, LoadApplication enables the app's pages and views as renderers do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
		{
			var services = new DeviceServices();
			Device.PlatformServices = services;
			DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
			DependencyService.RegisterSingleton<IDeserializer>(services);
		}
	}

	/// <summary>
	/// The device's platform, its system resources (none) and the app's Properties, kept in a file of its private storage
	/// </summary>
	class DeviceServices : IPlatformServices, ISystemResourcesProvider, IDeserializer
	{
		public bool IsInvokeRequired => false;
		public string RuntimePlatform => Device.Android;
		/// <summary>
		/// Runs the action at once on the calling thread, unlike Xamarin.Forms on Android, which
		/// posts it to the main thread.
		/// </summary>
		public void BeginInvokeOnMainThread(Action action) => action();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		/// <summary>
		/// Every NamedSize gives 14 here, unlike Android, where each named size has its own value.
		/// </summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
		public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

		public IResourceDictionary GetSystemResources() => new ResourceDictionary();

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			var file = Android.StandInDevice.PropertiesFile;
			return Task.FromResult<IDictionary<string, object>>(File.Exists(file)
				? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file))
				: new Dictionary<string, object>());
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			File.WriteAllText(Android.StandInDevice.PropertiesFile, JsonConvert.SerializeObject(properties));
			return Task.CompletedTask;
		}

		public Ticker CreateTicker() => throw new NotSupportedException();
		public string GetHash(string input) => throw new NotSupportedException();
		public string GetMD5Hash(string input) => throw new NotSupportedException();
		public Color GetNamedColor(string name) => throw new NotSupportedException();
		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
		public void OpenUriAction(Uri uri) => throw new NotSupportedException();
		public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
		public void QuitApplication() => throw new NotSupportedException();
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		/// <summary>
		/// Only marks the elements platform-enabled, now and as they are added, whereas
		/// Xamarin.Forms on Android also builds native renderers and shows them.
		/// </summary>
		protected void LoadApplication(Application application)
		{
			Enable(application);
			application.DescendantAdded += (sender, e) => Enable(e.Element);
		}

		static void Enable(Element element)
		{
			if (element is VisualElement visual)
				visual.IsPlatformEnabled = true;
			foreach (var child in ((IElementController)element).LogicalChildren)
				Enable(child);
		}
	}
}
