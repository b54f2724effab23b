// Stand-in for Firebase Messaging, which this machine lacks: the device hands the app's service a token as Firebase does.
namespace Firebase.Messaging
{
	public abstract class FirebaseMessagingService
	{
		public virtual void OnNewToken(string token)
		{
		}
	}
}
