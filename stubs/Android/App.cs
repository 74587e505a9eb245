// Stands in for Mono.Android's Android.App and Android.Runtime: activities with their lifecycle,
// the application, services, the manifest attributes, dialogs, fragments and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
    public interface IJavaObject { }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => (TResult)instance;
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>What the two AlertDialog builders (framework and AppCompat) share.</summary>
    public abstract class DialogBuilder<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : DialogBuilder<TBuilder, TDialog> where TDialog : Android.App.Dialog
    {
        readonly TDialog dialog;

        protected DialogBuilder(TDialog dialog) { this.dialog = dialog; }

        TBuilder With(Action<TDialog> change)
        {
            change(dialog);
            return (TBuilder)this;
        }

        public TBuilder SetTitle(string title) => With(d => d.TitleText = title);
        public TBuilder SetMessage(string message) => With(d => d.MessageText = message);
        public TBuilder SetMessage(int messageId) => SetMessage(Host.GetString(messageId));
        public TBuilder SetView(View view) => With(d => d.ContentView = view);
        public TBuilder SetCancelable(bool cancelable) => With(d => d.Cancelable = cancelable);
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => With(d => d.Buttons.Add((text, -1, handler)));
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => With(d => d.Buttons.Add((text, -2, handler)));

        public TDialog Create() => dialog;

        public TDialog Show()
        {
            dialog.Show();
            return dialog;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Type ParentActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Value { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class Service : Context
    {
        /// <summary>Finds the app's service for an intent action, as the system does.</summary>
        internal static T For<T>(string action) where T : Service =>
            (T)Activator.CreateInstance(Host.App.GetTypes().First(t => t.GetCustomAttribute<ServiceAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action))), true);
    }

    public class Activity : Context
    {
        readonly Looper loop = Host.Loop;
        internal View Content;
        internal PreferenceFragment Preferences;
        FragmentManager fragmentManager;

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public string Title { get; set; }
        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);

        internal virtual string ShownTitle => Title ?? GetType().GetCustomAttribute<ActivityAttribute>()?.Label;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

        internal void CallCreate() => OnCreate(null);
        internal void CallStart() => OnStart();
        internal void CallResume() => OnResume();
        internal void CallPause() => OnPause();
        internal void CallStop() => OnStop();
        internal void CallDestroy() => OnDestroy();
        internal void CallActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void SetContentView(int layoutResID) => Content = LayoutInflater.Inflate(this, layoutResID);

        public View FindViewById(int id) => Content?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => loop.Run(action);

        public void Finish() => Host.Finish(this);

        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(intent, this, requestCode);

        public override void StartActivity(Intent intent) => Host.StartActivity(intent, this, -1);
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;

        internal FragmentManager(Activity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(activity);
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly Activity activity;
        Fragment fragment;

        internal FragmentTransaction(Activity activity) { this.activity = activity; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            if (activity.FindViewById(containerViewId) is not ViewGroup)
                throw new Java.Lang.IllegalArgumentException("No view found for id " + Host.ResourceName(containerViewId));
            this.fragment = fragment;
            return this;
        }

        public int Commit()
        {
            // The fragment is attached and created at once, inside Commit, unlike Android, where a
            // commit is only scheduled and runs later on the main thread.
            fragment.Activity = activity;
            activity.Preferences = fragment as PreferenceFragment;
            fragment.OnCreate(null);
            // This always gives 0, unlike Android, which gives the back stack entry's id, or a
            // negative number when the transaction was not added to the back stack.
            return 0;
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal readonly Context Owner;
        internal string TitleText, MessageText;
        internal View ContentView;
        internal bool Cancelable = true;
        internal bool Showing;
        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new();

        public Dialog(Context context) { Owner = context; }

        public Window Window { get; } = new Window();

        public void Show()
        {
            Showing = true;
            Host.Dialogs.Remove(this);
            Host.Dialogs.Add(this);
        }

        public void Hide() => Showing = false;

        public void Dismiss()
        {
            Showing = false;
            Host.Dialogs.Remove(this);
        }

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>
        /// The flag is ignored in this stub, so a touch outside never cancels the dialog, unlike
        /// Android, where passing true lets such a touch cancel it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        /// <summary>A button runs its handler, then the dialog goes, as AlertDialog's buttons do.</summary>
        internal bool Press(string text)
        {
            var button = Buttons.FirstOrDefault(b => b.Text == text);
            if (button.Text == null) return false;
            button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
            Dismiss();
            return true;
        }

        internal virtual string Describe()
        {
            var text = new StringBuilder("-- dialog");
            if (TitleText != null) text.Append(" \"" + TitleText + "\"");
            if (MessageText != null) text.Append(" message \"" + MessageText + "\"");
            if (ContentView is EditText edit) text.Append(" edit \"" + edit.Text + "\"");
            else if (ContentView is TextView view) text.Append(" text \"" + view.Text + "\"");
            foreach (var button in Buttons) text.Append(" [" + button.Text + "]");
            return text.ToString();
        }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }

        public class Builder : DialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(new AlertDialog(context)) { }

            /// <summary>
            /// The theme resource is ignored in this stub, unlike Android, which builds the dialog
            /// with that theme.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }
        }
    }

    public enum ProgressDialogStyle { Horizontal = 1 }

    public class ProgressDialog : AlertDialog
    {
        ProgressDialogStyle style;

        public ProgressDialog(Context context) : base(context) { }

        public bool Indeterminate { get; set; }
        public int Max { get; set; } = 100;
        public int Progress { get; set; }

        public void SetMessage(string message) => MessageText = message;

        public void SetProgressStyle(ProgressDialogStyle style) => this.style = style;

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog(context) { TitleText = title, MessageText = message, Indeterminate = indeterminate };
            dialog.Show();
            return dialog;
        }

        internal override string Describe() =>
            base.Describe() + (style == ProgressDialogStyle.Horizontal ? " progress " + Progress + "/" + Max : "");
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification)
        {
            Host.Tray[id] = notification;
            Host.Newest = notification;
            Host.Note("notification: " + notification.Title + ": " + notification.Text);
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000 }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Context context;
        readonly Intent[] intents;

        internal PendingIntent(Context context, Intent[] intents)
        {
            this.context = context;
            this.intents = intents;
        }

        /// <summary>Starts its activities on top of the app's stack.</summary>
        internal void Send()
        {
            foreach (Intent intent in intents) context.StartActivity(intent);
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;
        internal void Put(string key, object value) => values[key] = value;
        internal object Get(string key) => values.TryGetValue(key, out object value) ? value : null;
        internal void PutAll(Bundle other)
        {
            foreach (var pair in other.values) values[pair.Key] = pair.Value;
        }

        public string GetString(string key) => Get(key) as string;
        public int GetInt(string key) => Get(key) is int value ? value : 0;
    }

    public interface IParcelable { }

    /// <summary>OnPreExecute, then DoInBackground on a worker, then OnPostExecute on the main thread.</summary>
    public abstract class AsyncTask : Java.Lang.Object
    {
        readonly Looper loop = Host.Loop;

        protected virtual void OnPreExecute() { }
        protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params);
        protected virtual void OnPostExecute(Java.Lang.Object result) { }
        protected virtual void OnProgressUpdate(params Java.Lang.Object[] values) { }

        protected void PublishProgress(params Java.Lang.Object[] values) => loop.Enqueue(() => OnProgressUpdate(values));

        public AsyncTask Execute(params Java.Lang.Object[] @params)
        {
            // Nothing stops a second Execute on the same task here, unlike Android, which throws
            // IllegalStateException when a task already running or finished is executed again.
            OnPreExecute();
            Host.Busy(1);
            Task.Run(() =>
            {
                try
                {
                    Java.Lang.Object result = DoInBackground(@params);
                    loop.Enqueue(() => OnPostExecute(result));
                }
                catch (Exception e) { Host.Crash(loop, "AsyncTask #1", e); }
                finally { Host.Busy(-1); }
            });
            return this;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(Host.Root, "sdcard"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>
        /// The pid is ignored and the whole host ends, whatever process was named, unlike Android,
        /// which kills only the process with that id.
        /// </summary>
        public static void KillProcess(int pid) => Host.End();
    }
}
