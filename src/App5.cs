/*
 * The same three static slots as App, held separately, so values set on one class do not appear on
 * the other.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Android.Graphics;

namespace Velrenia
{
    public static class App5
    {
        public static File _file;
        public static File _dir;
        public static Bitmap bitmap;
    }
}
