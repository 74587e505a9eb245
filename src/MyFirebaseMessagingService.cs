/*
 * Turns incoming Firebase messages that carry a notification payload into a system notification.
 * OnMessageReceived passes the notification body to SendNotification, which posts only when
 * verifier.isActive(ApplicationContext) returns true. The body travels as the
 * "Notificationreceved" extra to NotificationShow, which a tap on the notification opens through a
 * task stack built from that activity's parent stack.
 */
using Android.App;
using Firebase.Messaging;
using Android.Media;
using Android.Support.V4.App;
using Android.Net;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;

namespace Velrenia
{
	[Service]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	class MyFirebaseMessagingService : FirebaseMessagingService
	{
		public override void OnMessageReceived(RemoteMessage message)
		{
			base.OnMessageReceived(message);
			// GetNotification() is null for data-only messages, which carry no text to show.
			if (message.GetNotification() != null)
				SendNotification(message.GetNotification().Body);
		}

		private void SendNotification(string body)
		{
			Messager verifier = new Messager();
			if (verifier.isActive(ApplicationContext))
			{
				Bundle ext = new Bundle();
				ext.PutString("Notificationreceved", body);
				Intent intent = new Intent(this, typeof(NotificationShow));
				intent.PutExtras(ext);
				Android.Support.V4.App.TaskStackBuilder stackBuilder = Android.Support.V4.App.TaskStackBuilder.Create(this);
				stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(Velrenia.NotificationShow)));
				stackBuilder.AddNextIntent(intent);
				// Request code 0 with UpdateCurrent keeps one pending intent and replaces its
				// extras, so a tap shows the latest body.
				PendingIntent pendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.UpdateCurrent);
				var uri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
				var notificationBuilder = new Android.Support.V7.App.NotificationCompat.Builder(this)
									   .SetSmallIcon(Resource.Drawable.icone)
									   .SetContentTitle("Messager de Ma Dactylo")
									   .SetContentText(body)
									   .SetAutoCancel(true)
									   .SetSound(uri)
									   .SetContentIntent(pendingIntent);
				var notificationMananger = (NotificationManager)GetSystemService(Context.NotificationService);
				// The fixed id 0 makes each new notification replace the one already shown instead
				// of adding another.
				notificationMananger.Notify(0, notificationBuilder.Build());
			}
		}
	}
}
