/*
 * Shows the text of a tapped notification, read from the "Notificationreceved" extra, which must
 * match the key SendNotification writes.
 */
using Android.App;
using Android.OS;

namespace Velrenia
{
    [Activity(Label = "NotificationShow")]
    public class NotificationShow : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_Notification);
            string message = Intent.Extras.GetString("Notificationreceved");
            FindViewById<Android.Widget.TextView>(Resource.Id.message).Text = message;
        }
    }
}
