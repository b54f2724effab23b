using Android.App;
using Firebase.Messaging;

namespace EvmeRio.Droid
{
	[Service]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class MyFirebaseMessagingService : FirebaseMessagingService
	{
		/// <summary>
		/// Keeps the token where LoginPage reads it when it registers the user for notifications
		/// </summary>
		public override void OnNewToken(string token)
		{
			Xamarin.Forms.Application.Current.Properties["FirebaseToken"] = token;
			Xamarin.Forms.Application.Current.SavePropertiesAsync();
		}
	}
}
