// Stands in for Mono.Android's Android.Content (contexts, intents, shared preferences kept as
// Android's XML files under the device folder), Android.Content.PM, Android.Content.Res,
// Android.Util, Android.Text, Android.Net and Android.Provider.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { TaskOnHome = 0x00004000, ClearTop = 0x04000000 }

    public class Context : Java.Lang.Object
    {
        public const string WindowService = "window";
        public const string NotificationService = "notification";

        public Context ApplicationContext => Android.App.Application.Context;
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) =>
            new SharedPreferences(Path.Combine(Host.Root, "data", Host.Package, "shared_prefs", name + ".xml"));

        /// <summary>[0] the phone's memory, [1] the SD card when the device has one (sdcard1/).</summary>
        public Java.IO.File[] GetExternalFilesDirs(string type)
        {
            var dirs = new List<Java.IO.File>();
            foreach (string volume in new[] { "sdcard", "sdcard1" })
            {
                if (volume == "sdcard1" && !Directory.Exists(Path.Combine(Host.Root, volume))) break;
                string dir = Path.Combine(Host.Root, volume, "Android", "data", Host.Package, "files");
                Directory.CreateDirectory(dir);
                dirs.Add(new Java.IO.File(dir));
            }
            return dirs.ToArray();
        }

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            WindowService => new Android.Views.WindowManager(),
            NotificationService => new Android.App.NotificationManager(),
            _ => null,
        };

        public virtual void StartActivity(Intent intent) => Host.StartActivity(intent, null, -1);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryHome = "android.intent.category.HOME";

        internal readonly Type Component;
        internal ActivityFlags Flags;
        Bundle extras;

        public Intent(Context packageContext, Type type) { Component = type; }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) : this(action) { Data = uri; }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public Bundle Extras => extras;

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        Intent Put(string name, object value)
        {
            (extras ??= new Bundle()).Put(name, value);
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            (this.extras ??= new Bundle()).PutAll(extras);
            return this;
        }

        public string GetStringExtra(string name) => extras?.GetString(name);

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>
        /// The category is dropped and the intent comes back unchanged, unlike Android, which adds
        /// the category to the intent.
        /// </summary>
        public Intent AddCategory(string category) => this;
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
        bool Commit();
    }

    /// <summary>A preferences file in Android's XML form: &lt;map&gt; of &lt;string&gt; and &lt;boolean&gt;.</summary>
    class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly string file;

        public SharedPreferences(string file) { this.file = file; }

        /// <summary>
        /// Every element but boolean is read back as a string, unlike Android, whose file also
        /// stores int, long, float and string-set entries with their own types.
        /// </summary>
        Dictionary<string, object> Load() => !File.Exists(file) ? new Dictionary<string, object>()
            : XDocument.Load(file).Root.Elements().ToDictionary(e => e.Attribute("name").Value,
                e => e.Name == "boolean" ? bool.Parse(e.Attribute("value").Value) : (object)e.Value);

        public bool GetBoolean(string key, bool defValue) => Load().TryGetValue(key, out object value) && value is bool b ? b : defValue;

        public string GetString(string key, string defValue) => Load().TryGetValue(key, out object value) && value is string s ? s : defValue;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Save(Dictionary<string, object> changes)
        {
            var map = Load();
            foreach (var change in changes) map[change.Key] = change.Value;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            new XDocument(new XElement("map", map.Select(p => p.Value is bool b
                ? new XElement("boolean", new XAttribute("name", p.Key), new XAttribute("value", b ? "true" : "false"))
                : new XElement("string", new XAttribute("name", p.Key), p.Value)))).Save(file);
        }

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences preferences;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            public Editor(SharedPreferences preferences) { this.preferences = preferences; }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                changes[key] = value;
                return this;
            }

            /// <summary>
            /// The file is written at once, on the calling thread, unlike Android, where Apply
            /// updates memory and writes to disk later in the background.
            /// </summary>
            public void Apply() => preferences.Save(changes);

            public bool Commit()
            {
                Apply();
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Landscape = 0, Portrait = 1 }

    [Flags]
    public enum PackageInfoFlags { MatchDefaultOnly = 0x00010000 }

    public class ResolveInfo : Java.Lang.Object { }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The device has one camera app, which answers ActionImageCapture.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            intent.Action == Android.Provider.MediaStore.ActionImageCapture ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Util
{
    /// <summary>The device's screen: 1080 by 1920 pixels at 3 pixels a dp.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; } = 3f;
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 1920;
    }

    public enum ComplexUnitType { Dip = 1 }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }

    public static class Log
    {
        /// <summary>
        /// This always gives 0, unlike Android, which gives the number of bytes written to the log.
        /// </summary>
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { TextFlagNoSuggestions = 0x00080000 }
}

namespace Android.Text.Format
{
    public static class DateUtils
    {
        /// <summary>"MM:SS" under an hour, else "H:MM:SS".</summary>
        public static string FormatElapsedTime(long elapsedSeconds)
        {
            long hours = elapsedSeconds / 3600, minutes = elapsedSeconds % 3600 / 60, seconds = elapsedSeconds % 60;
            return hours > 0 ? $"{hours}:{minutes:00}:{seconds:00}" : $"{minutes:00}:{seconds:00}";
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        readonly string text;

        Uri(string text, string path)
        {
            this.text = text;
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Parsing goes through System.Uri, which throws UriFormatException on a relative or
        /// malformed string, unlike Android's Uri.parse, which does not check the text.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString, new System.Uri(uriString).AbsolutePath);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath, file.AbsolutePath);

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}
