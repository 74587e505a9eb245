// Stands in for the Android Support libraries (v4 and v7 AppCompat) the app uses: AppCompatActivity
// with its action bar and toolbar, the AppCompat AlertDialog, NotificationCompat, NavUtils and
// TaskStackBuilder.
using System.Collections.Generic;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }

        /// <summary>
        /// Does nothing here. AppCompat's ActionBar uses this call to show or hide the up arrow.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }

        public void SetHomeButtonEnabled(bool enabled) { }

        public void SetLogo(int resId) => ImageView.Drawable(resId);
    }

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// The toolbar is ignored here. AppCompat makes that toolbar act as the action bar.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();

        internal override string ShownTitle => SupportActionBar?.Title ?? base.ShownTitle;
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }

        public class Builder : DialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(new AlertDialog(context)) { }
        }
    }

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }

            public Builder SetSmallIcon(int icon)
            {
                ImageView.Drawable(icon);
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            /// <summary>
            /// The sound is dropped here. NotificationCompat's builder sets it on the notification.
            /// </summary>
            public Builder SetSound(Android.Net.Uri sound) => this;

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Notification Build() => notification;
        }
    }
}

namespace Android.Support.V4.App
{
    public static class NavUtils
    {
        /// <summary>Back to the parent activity the manifest names, clearing what is above it.</summary>
        public static void NavigateUpFromSameTask(Activity sourceActivity)
        {
            var up = new Intent(sourceActivity, sourceActivity.GetType().GetCustomAttribute<ActivityAttribute>().ParentActivity);
            sourceActivity.StartActivity(up.AddFlags(ActivityFlags.ClearTop));
            sourceActivity.Finish();
        }
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        readonly Context context;
        readonly List<Intent> intents = new List<Intent>();

        TaskStackBuilder(Context context) { this.context = context; }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);

        /// <summary>The activity's parents, as the manifest names them, go first.</summary>
        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass)
        {
            int at = intents.Count;
            for (var parent = sourceActivityClass.Type.GetCustomAttribute<ActivityAttribute>()?.ParentActivity; parent != null;
                 parent = parent.GetCustomAttribute<ActivityAttribute>()?.ParentActivity)
                intents.Insert(at, new Intent(context, parent));
            return this;
        }

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intents.Add(nextIntent);
            return this;
        }

        /// <summary>
        /// requestCode and flags are ignored here. The platform's TaskStackBuilder passes them on
        /// to the PendingIntent.
        /// </summary>
        public PendingIntent GetPendingIntent(int requestCode, int flags) => new PendingIntent(context, intents.ToArray());
    }
}
