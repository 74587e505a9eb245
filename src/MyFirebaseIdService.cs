/*
 * Logs the refreshed Firebase instance ID token at debug level each time Firebase refreshes it.
 */
using Android.App;
using Firebase.Iid;
using Android.Util;

namespace Velrenia
{
	[Service]
	[IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
	class MyFirebaseIdService : FirebaseInstanceIdService
	{
		public override void OnTokenRefresh()
		{
			base.OnTokenRefresh();
			Log.Debug("Token rafraichi:", FirebaseInstanceId.Instance.Token);
		}
	}
}
