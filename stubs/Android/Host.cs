// Stands in for the Android system that runs the app (plain: no drawing). It keeps the main
// (UI) thread with its SynchronizationContext, the activity back stack, the shown dialogs, toasts
// and notifications, inflates the layouts from the app's resource files, and takes the device's
// commands, printing the screen as text after each one.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
    /// <summary>The main thread: runs what is posted to it, one at a time.</summary>
    internal sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        internal int Pending;
        internal volatile bool Stopped;

        internal Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        internal bool OnThread => Thread.CurrentThread == thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Host.Crash(this, "main", e); }
                Interlocked.Decrement(ref Pending);
            }
        }

        internal void Enqueue(Action action)
        {
            Interlocked.Increment(ref Pending);
            queue.Add(() => { if (!Stopped) action(); });
        }

        /// <summary>Runs at once on the main thread, else posts, as Activity.runOnUiThread does.</summary>
        internal void Run(Action action)
        {
            if (OnThread) action();
            else Enqueue(action);
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        /// <summary>Runs on the main thread and waits for it, even once the app has ended.</summary>
        internal void Invoke(Action action)
        {
            var done = new ManualResetEventSlim();
            Interlocked.Increment(ref Pending);
            queue.Add(() => { try { action(); } finally { done.Set(); } });
            done.Wait();
        }
    }

    public static class Host
    {
        static Looper loop;
        static int busy;
        static readonly List<string> news = new List<string>();
        static Dictionary<string, int> ids;
        static Dictionary<int, string> names;
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly SortedDictionary<int, Notification> Tray = new SortedDictionary<int, Notification>();
        internal static Notification Newest;

        /// <summary>The device folder (DEVICE_ROOT, default ./device).</summary>
        public static string Root { get; private set; }
        public static string Package { get; private set; }
        public static bool Running { get; private set; }
        internal static Assembly App;
        internal static string AppDir;
        internal static Looper Loop => loop;

        /// <summary>Starts the app: its launcher activity, on a new main thread.</summary>
        public static void Launch(Assembly app)
        {
            if (loop != null) loop.Stopped = true;
            loop = new Looper();
            App = app;
            AppDir = System.IO.Path.GetDirectoryName(app.Location);
            Root = System.IO.Path.GetFullPath(System.Environment.GetEnvironmentVariable("DEVICE_ROOT") ?? "device");
            Package = XDocument.Load(System.IO.Path.Combine(AppDir, "Properties", "AndroidManifest.xml")).Root.Attribute("package").Value;
            var designer = app.GetCustomAttribute<ResourceDesignerAttribute>();
            ids = app.GetType(designer.FullName).GetNestedTypes()
                .SelectMany(kind => kind.GetFields().Select(f => (Key: kind.Name + "." + f.Name, Value: (int)f.GetRawConstantValue())))
                .ToDictionary(p => p.Key, p => p.Value);
            names = ids.ToDictionary(p => p.Value, p => p.Key.Substring(p.Key.IndexOf('.') + 1));
            Stack.Clear();
            Dialogs.Clear();
            Tray.Clear();
            lock (news) news.Clear();
            Running = true;
            Application.Context = new Application();
            Type launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Application.Context.StartActivity(new Intent(Application.Context, launcher));
            Settle();
        }

        internal static int Resource(string kind, string name) =>
            ids.TryGetValue(kind + "." + name, out int id) ? id : throw new Android.Content.Res.Resources.NotFoundException("Resource." + kind + "." + name);

        internal static string ResourceName(int id) => names.TryGetValue(id, out string name) ? name : id.ToString();

        internal static string ResourceFile(string folder, int id, string extension) =>
            System.IO.Path.Combine(AppDir, "Resources", folder, ResourceName(id) + extension);

        internal static string GetString(int id) =>
            XDocument.Load(System.IO.Path.Combine(AppDir, "Resources", "values", "strings.xml")).Root.Elements("string")
                .First(e => e.Attribute("name").Value == ResourceName(id)).Value.Replace("\\'", "'");

        internal static void Note(string line)
        {
            lock (news) news.Add(line);
        }

        internal static Activity Top => Stack.LastOrDefault();

        internal static Dialog TopDialog => Dialogs.LastOrDefault(d => d.Showing && d.Owner == Top);

        internal static void Busy(int change) => Interlocked.Add(ref busy, change);

        /// <summary>An uncaught exception ends the app, and the log says so as Android's does.</summary>
        internal static void Crash(Looper of, string thread, Exception e)
        {
            if (of != loop || of.Stopped) return;
            string text = "FATAL EXCEPTION: " + thread + "\nProcess: " + Package + "\n" + e;
            Console.Error.WriteLine("E/AndroidRuntime: " + text);
            Note(text);
            End();
        }

        internal static void End()
        {
            Running = false;
            loop.Stopped = true;
        }

        internal static void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            if (intent.Action == Android.Provider.MediaStore.ActionImageCapture)
                loop.Enqueue(() => Camera(intent, caller, requestCode));
            else if (intent.Component == null)
                Note("browser: " + intent.Action + " " + intent.Data);
            else
                loop.Enqueue(() => Launch(intent));
        }

        static void Launch(Intent intent)
        {
            int target = Stack.FindLastIndex(a => a.GetType() == intent.Component);
            if ((intent.Flags & ActivityFlags.ClearTop) != 0 && target >= 0)
            {
                while (Stack.Count > target) Remove(Stack.Last());
            }
            Activity below = Top;
            below?.CallPause();
            var activity = (Activity)Activator.CreateInstance(intent.Component, true);
            activity.Intent = intent;
            Stack.Add(activity);
            activity.CallCreate();
            activity.CallStart();
            activity.CallResume();
            below?.CallStop();
        }

        static void Remove(Activity activity)
        {
            if (activity == Top) activity.CallPause();
            Stack.Remove(activity);
            Dialogs.RemoveAll(d => d.Owner == activity);
            activity.CallStop();
            activity.CallDestroy();
        }

        internal static void Finish(Activity activity) => loop.Enqueue(() =>
        {
            if (!Stack.Contains(activity)) return;
            bool wasTop = activity == Top;
            Remove(activity);
            if (Stack.Count == 0) End();
            else if (wasTop)
            {
                Top.CallStart();
                Top.CallResume();
            }
        });

        /// <summary>The camera app: writes a blank JPEG where the intent's ExtraOutput says.</summary>
        static void Camera(Intent intent, Activity caller, int requestCode)
        {
            caller.CallPause();
            var output = (Android.Net.Uri)intent.Extras.Get(Android.Provider.MediaStore.ExtraOutput);
            Result result = Result.Ok;
            try { System.IO.File.Copy(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Host).Assembly.Location), "Android", "blank.jpg"), output.Path, true); }
            catch (System.IO.IOException) { result = Result.Canceled; }
            caller.CallActivityResult(requestCode, result, null);
            caller.CallResume();
        }

        /// <summary>Waits until the main thread, the background tasks and the thread pool have nothing left to do.</summary>
        static void Settle()
        {
            DateTime until = DateTime.UtcNow.AddSeconds(60);
            for (int calm = 0; calm < 3 && DateTime.UtcNow < until;)
            {
                Thread.Sleep(20);
                calm = loop.Pending == 0 && busy == 0 && ThreadPool.PendingWorkItemCount == 0 ? calm + 1 : 0;
            }
        }

        /// <summary>Runs one device command and returns the screen that follows.</summary>
        public static string Run(string command)
        {
            string[] words = command.Trim().Split(' ', 2);
            string verb = words[0], rest = words.Length > 1 ? words[1] : "";
            string[] args = rest.Split(' ', 2);
            string error = null;
            if (verb == "wait") Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
            else if (Running && verb != "screen")
                loop.Invoke(() =>
                {
                    try { error = Perform(verb, rest, args); }
                    catch (Exception e) { Crash(loop, "main", e); }
                });
            Settle();
            string screen = null;
            loop.Invoke(() => screen = Screen());
            return (error != null ? "! " + error + "\n" : "") + screen;
        }

        static string Perform(string verb, string rest, string[] args)
        {
            Activity top = Top;
            Dialog dialog = TopDialog;
            switch (verb)
            {
                case "click":
                    View view = Find<View>(rest);
                    if (dialog != null) return "a dialog is open";
                    if (view == null || !view.Enabled || !view.Shown) return rest + " is missing, disabled or hidden";
                    view.PerformClick();
                    return null;
                case "type":
                    var edit = (args[0] == "dialog" ? dialog?.ContentView : Find<View>(args[0])) as EditText;
                    if (edit == null) return "no text field";
                    edit.Text = args.Length > 1 ? args[1] : "";
                    return null;
                case "press":
                    return dialog != null && dialog.Press(rest) ? null : "no button " + rest;
                case "select":
                    int position = int.Parse(args[1]);
                    Preference preference = top.Preferences?.FindPreference(args[0]);
                    if (preference is ListPreference list) list.Choose(position);
                    else if (Find<AdapterView>(args[0]) is AdapterView adapterView) adapterView.Select(position);
                    else return "nothing to select in " + args[0];
                    return null;
                case "longclick":
                    if (Find<AdapterView>(args[0]) is AdapterView longView) longView.LongSelect(int.Parse(args[1]));
                    else return "no list " + args[0];
                    return null;
                case "check":
                    if (top.Preferences?.FindPreference(rest) is CheckBoxPreference box) box.Toggle();
                    else return "no checkbox " + rest;
                    return null;
                case "seek":
                    if (Find<SeekBar>(args[0]) is SeekBar seekBar) seekBar.Drag(int.Parse(args[1]));
                    else return "no seek bar " + args[0];
                    return null;
                case "back":
                    if (dialog == null) top.OnBackPressed();
                    else if (dialog.Cancelable) dialog.Dismiss();
                    return null;
                case "push":
                    Firebase.Messaging.FirebaseMessagingService.Deliver(rest);
                    return null;
                case "token":
                    Firebase.Iid.FirebaseInstanceIdService.Refresh();
                    return null;
                case "notification":
                    if (Newest == null) return "no notification";
                    Notification tapped = Newest;
                    if (tapped.AutoCancel) Tray.Remove(Tray.First(n => n.Value == tapped).Key);
                    Newest = Tray.Values.LastOrDefault();
                    tapped.ContentIntent?.Send();
                    return null;
                default:
                    return "unknown command " + verb;
            }
        }

        static T Find<T>(string name) where T : View =>
            ids.TryGetValue("Id." + name, out int id) ? Top.FindViewById(id) as T : null;

        /// <summary>The screen as text: the activity, its views, the open dialog and what is new.</summary>
        static string Screen()
        {
            var screen = new StringBuilder();
            Activity top = Top;
            if (Running && top != null)
            {
                screen.AppendLine("== " + top.GetType().Name + " \"" + top.ShownTitle + "\"");
                top.Content?.Describe(screen, true);
                top.Preferences?.Describe(screen);
                foreach (Dialog dialog in Dialogs.Where(d => d.Showing && d.Owner == top)) screen.AppendLine(dialog.Describe());
                if (Android.Hardware.Camera.Opened != null) screen.AppendLine("camera: open, zoom " + Android.Hardware.Camera.Opened.Zoom);
            }
            lock (news)
            {
                foreach (string line in news) screen.AppendLine(line);
                news.Clear();
            }
            if (!Running) screen.AppendLine("(the app has ended)");
            return screen.ToString();
        }
    }
}
