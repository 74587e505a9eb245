// Stands in for Mono.Android's Android.Views, Android.Widget and Android.Preferences: the views
// that layouts inflate (no drawing: each view keeps the state the screen prints), adapters, toasts
// and the preference screen read from the app's res/xml file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x00000080 }

    public enum SurfaceType { PushBuffers = 3 }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public class View : Java.Lang.Object
    {
        internal ViewGroup Parent;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1;
        public float Rotation { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public event EventHandler Click;

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        internal bool Shown => Visibility == ViewStates.Visible && (Parent == null || Parent.Shown);

        /// <summary>
        /// Android paints the view's background with this color, but this stub ignores the color.
        /// </summary>
        public void SetBackgroundColor(Color color) { }

        /// <summary>
        /// Android moves the view to the top of its parent's drawing order, but this stub changes
        /// neither order nor state.
        /// </summary>
        public void BringToFront() { }

        /// <summary>
        /// Android stores the four paddings and re-lays out the view, but this stub ignores them.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }

        internal virtual View FindViewById(int id) => Id == id ? this : null;

        internal virtual string Details => "";

        /// <summary>One line a view that has an id: id, type, state.</summary>
        internal virtual void Describe(StringBuilder screen, bool parentShown)
        {
            if (Id == 0) return;
            screen.AppendLine("  " + Host.ResourceName(Id) + ": " + GetType().Name + Details
                + (parentShown && Visibility == ViewStates.Visible ? "" : " (hidden)") + (Enabled ? "" : " (disabled)"));
            foreach (string line in Lines) screen.AppendLine("    " + line);
        }

        internal virtual IEnumerable<string> Lines => Enumerable.Empty<string>();
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        internal void AddChild(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        internal override View FindViewById(int id) =>
            base.FindViewById(id) ?? Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        internal override void Describe(StringBuilder screen, bool parentShown)
        {
            base.Describe(screen, parentShown);
            foreach (View child in Children) child.Describe(screen, parentShown && Visibility == ViewStates.Visible);
        }

        public class LayoutParams : Java.Lang.Object
        {
            /// <summary>
            /// Android keeps the width and height in the parameters, but this stub discards both.
            /// </summary>
            public LayoutParams(int width, int height) { }
        }
    }

    /// <summary>Builds the views of res/layout/NAME.axml: one view an element, ids bound to Resource.Id.</summary>
    static class LayoutInflater
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        internal static View Inflate(Context context, int layoutId)
        {
            string file = Host.ResourceFile("layout", layoutId, ".axml");
            if (!File.Exists(file)) throw new Android.Content.Res.Resources.NotFoundException("layout " + file);
            return Build(context, XDocument.Load(file).Root);
        }

        static View Build(Context context, XElement element)
        {
            string name = element.Name.LocalName;
            Type type = name.Contains('.')
                ? typeof(View).Assembly.GetType(string.Join(".", name.Split('.').Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1))))
                : typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            if (type == null) throw new InvalidOperationException("Binary XML file: Error inflating class " + name);
            var view = (View)Activator.CreateInstance(type, context);
            string id = (string)element.Attribute(android + "id");
            if (id != null) view.Id = Host.Resource("Id", id.Substring(id.IndexOf('/') + 1));
            string text = (string)element.Attribute(android + "text");
            if (view is TextView textView && text != null)
                textView.Text = text.StartsWith("@string/") ? Host.GetString(Host.Resource("String", text.Substring(8))) : text;
            view.Visibility = (string)element.Attribute(android + "visibility") switch
            {
                "invisible" => ViewStates.Invisible,
                "gone" => ViewStates.Gone,
                _ => ViewStates.Visible,
            };
            foreach (XElement child in element.Elements()) ((ViewGroup)view).AddChild(Build(context, child));
            return view;
        }
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Android applies the flags to the window, so KeepScreenOn holds the screen awake, but
        /// this stub ignores them.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }

        /// <summary>
        /// Android resizes the window to the given width and height, but this stub ignores both.
        /// </summary>
        public void SetLayout(int width, int height) { }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        static readonly Android.Util.DisplayMetrics metrics = new Android.Util.DisplayMetrics();

        public int Width => metrics.WidthPixels;
        public int Height => metrics.HeightPixels;

        public void GetSize(Point outSize)
        {
            outSize.X = Width;
            outSize.Y = Height;
        }
    }

    public class Surface : Java.Lang.Object { }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
    }

    public interface ISurfaceHolder
    {
        Surface Surface { get; }
        void SetType(SurfaceType type);
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { Holder = new SurfaceHolder(); }

        public ISurfaceHolder Holder { get; }

        /// <summary>The surface is there at once: a callback hears SurfaceCreated on the next turn of the main thread.</summary>
        class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            public Surface Surface { get; } = new Surface();

            public void SetType(SurfaceType type) { }

            /// <summary>
            /// Android calls SurfaceCreated, then SurfaceChanged with the surface's size, and later
            /// SurfaceDestroyed. This stub only queues SurfaceCreated, once for each callback
            /// added.
            /// </summary>
            public void AddCallback(ISurfaceHolderCallback callback) => Host.Loop.Enqueue(() => callback.SurfaceCreated(this));
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public enum StretchMode { NoStretch = 0 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        /// <summary>
        /// Android shows the toast for a short or long time, but this stub ignores the duration and
        /// the context.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// Android draws the toast over the screen, but this stub only passes its text to
        /// Host.Note.
        /// </summary>
        public void Show() => Host.Note("toast: " + text);
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";

        /// <summary>
        /// Android limits the text to that many lines, but this stub ignores the limit.
        /// </summary>
        public void SetMaxLines(int maxLines) { }

        public void SetRawInputType(Android.Text.InputTypes type) { }

        internal override string Details => " \"" + Text + "\"";
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        string image;

        public ImageView(Context context) : base(context) { }

        public void SetImageBitmap(Bitmap bm) => image = bm == null ? null : System.IO.Path.GetFileName(bm.File);

        /// <summary>Fails, as Android does, for a drawable the app doesn't ship.</summary>
        public void SetImageResource(int resId) => image = Drawable(resId);

        internal static string Drawable(int resId) => File.Exists(Host.ResourceFile("drawable", resId, ".png"))
            ? Host.ResourceName(resId) : throw new Android.Content.Res.Resources.NotFoundException("drawable " + Host.ResourceName(resId));

        /// <summary>
        /// Android scales the image to fit the view with this type, but this stub ignores it.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }

        /// <summary>
        /// Android tints the drawn image with this color, but this stub ignores it.
        /// </summary>
        public void SetColorFilter(Color color) { }

        internal override string Details => image == null ? "" : " image " + image;

        public sealed class ScaleType : Java.Lang.Object
        {
            public static ScaleType CenterCrop { get; } = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        int max = 100, progress;

        public ProgressBar(Context context) : base(context) { }

        public int Max
        {
            get => max;
            set
            {
                max = Math.Max(0, value);
                progress = Math.Min(progress, max);
            }
        }

        public int Progress
        {
            get => progress;
            set => progress = Math.Clamp(value, 0, max);
        }

        internal override string Details => " " + Progress + "/" + Max;
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }

        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>The user drags the thumb to a value.</summary>
        internal void Drag(int progress)
        {
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            Progress = progress;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(Progress));
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }

        /// <summary>
        /// In Android, these arguments also carry the SeekBar and a FromUser flag, but this stub
        /// gives only the progress.
        /// </summary>
        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progress) { Progress = progress; }
            public int Progress { get; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class MediaController : FrameLayout
    {
        public MediaController(Context context) : base(context) { }
    }

    public class VideoView : SurfaceView
    {
        public VideoView(Context context) : base(context) { }
    }

    public interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly IList objects;

        /// <summary>
        /// Android inflates each row from the layout named by textViewResourceId, but this stub
        /// ignores that id. It still rejects a null list at once.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            this.context = context;
            this.objects = objects ?? throw new ArgumentNullException(nameof(objects));
        }

        public override int Count => objects.Count;
        /// <summary>
        /// Android returns the stored object itself, but this stub returns its ToString text, or
        /// null for a null item.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => objects[position]?.ToString();
        public override long GetItemId(int position) => position;
        /// <summary>
        /// Android reuses convertView and inflates the given row layout, but this stub builds a
        /// fresh TextView on every call.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(context) { Text = GetItem(position)?.ToString() };
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public IListAdapter Adapter { get; set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        internal virtual void Select(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));

        internal void LongSelect(int position) => ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(position));

        internal virtual string Item(int position)
        {
            string item = Adapter.GetItem(position)?.ToString();
            return item != null && item.Contains('/') ? System.IO.Path.GetFileName(item) : item;
        }

        internal override string Details => " items " + (Adapter?.Count ?? 0);

        internal override IEnumerable<string> Lines => Enumerable.Range(0, Adapter?.Count ?? 0).Select(i => i + ": " + Item(i));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }

        public StretchMode StretchMode { get; set; }

        public void SetAdapter(IListAdapter adapter) => Adapter = adapter;

        /// <summary>
        /// Android lays the grid out in that many columns, but this stub ignores the count, like
        /// the width and spacing setters below.
        /// </summary>
        public void SetNumColumns(int numColumns) { }

        public void SetColumnWidth(int columnWidth) { }

        public void SetHorizontalSpacing(int horizontalSpacing) { }

        public void SetVerticalSpacing(int verticalSpacing) { }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }

        public int SelectedItemPosition { get; private set; }

        public Java.Lang.Object SelectedItem => Adapter != null && SelectedItemPosition < Adapter.Count ? Adapter.GetItem(SelectedItemPosition) : null;

        /// <summary>
        /// Android raises ItemSelected when a spinner's selection changes, but this stub only
        /// records the position and raises no event.
        /// </summary>
        internal override void Select(int position) => SelectedItemPosition = position;

        internal override string Item(int position) => base.Item(position) + (position == SelectedItemPosition ? " (selected)" : "");
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(Host.Package + "_preferences", FileCreationMode.Private);
    }

    public class PreferenceFragment : Android.App.Fragment
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly List<Preference> preferences = new List<Preference>();

        /// <summary>One preference an element of res/xml/NAME.xml, with its key, title and default value.</summary>
        public void AddPreferencesFromResource(int preferencesResId)
        {
            // Android builds the whole preference tree, with the children of categories and
            // screens. This stub reads only the root's direct child elements, one preference for
            // each element.
            foreach (XElement element in XDocument.Load(Host.ResourceFile("xml", preferencesResId, ".xml")).Root.Elements())
            {
                var preference = (Preference)Activator.CreateInstance(typeof(Preference).Assembly.GetType("Android.Preferences." + element.Name.LocalName), true);
                preference.Key = (string)element.Attribute(android + "key");
                preference.Title = (string)element.Attribute(android + "title");
                preference.DefaultValue = (string)element.Attribute(android + "defaultValue");
                preference.Fragment = this;
                preferences.Add(preference);
            }
        }

        public Preference FindPreference(string key) => preferences.FirstOrDefault(p => p.Key == key);

        internal void Describe(StringBuilder screen)
        {
            foreach (Preference preference in preferences)
                screen.AppendLine("  " + preference.Key + ": " + preference.GetType().Name + " \"" + preference.Title + "\"" + preference.Details);
        }
    }

    public class Preference : Java.Lang.Object
    {
        internal string Key, Title, DefaultValue;
        internal PreferenceFragment Fragment;

        internal ISharedPreferences Shared => PreferenceManager.GetDefaultSharedPreferences(Fragment.Activity);

        internal virtual string Details => "";
    }

    public class ListPreference : Preference
    {
        string[] entries = new string[0], entryValues = new string[0];

        public void SetEntries(string[] entries) => this.entries = entries;

        public void SetEntryValues(string[] entryValues) => this.entryValues = entryValues;

        internal void Choose(int index) => Shared.Edit().PutString(Key, entryValues[index]).Apply();

        internal override string Details => " value " + Shared.GetString(Key, DefaultValue)
            + string.Concat(entries.Select((entry, i) => "\n    " + i + ": " + entry + " = " + entryValues[i]));
    }

    public class CheckBoxPreference : Preference
    {
        bool Checked => Shared.GetBoolean(Key, DefaultValue == "true");

        internal void Toggle() => Shared.Edit().PutBoolean(Key, !Checked).Apply();

        internal override string Details => Checked ? " [x]" : " [ ]";
    }
}
