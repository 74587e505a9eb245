/*
 * Gives an AbsListView one square ImageView per image file path, each decoded at a reduced size
 * and rotated a quarter turn. GetView reuses a recycled view when given one, but decodes the
 * bitmap again on every call through decodeFile. decodeFile reads the image bounds first and then
 * decodes with a sample size.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Velrenia.Adapters
{
    // Adaptateur d'affichage des images
    public class ImageAdapter : BaseAdapter
    {
        private List<String> _filePaths = new List<string>();
        private static Activity _activity;
        /// <summary>
        /// Used both as the cell's side length and as the decode target.
        /// </summary>
        private int imageWidth;

        public ImageAdapter(Activity activity, List<String> filePaths, int imageWidth)
        {
            _activity = activity;
            _filePaths = filePaths;
            this.imageWidth = imageWidth;
        }

        public override int Count
        {
            get
            {
                return _filePaths.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // The path string is converted implicitly to a Java object for the adapter API.
            return _filePaths [position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        // create a new ImageView for each item referenced by the Adapter
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ImageView imageView;

            if (convertView == null)
            {  // if it's not recycled, initialize some attributes

                imageView = new ImageView(_activity);
                // Square cells imageWidth pixels on each side, cropped to fill.
                imageView.LayoutParameters = new AbsListView.LayoutParams(imageWidth, imageWidth);
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
            }
            else
            {

                // A recycled view keeps its layout and scale type; only the bitmap and rotation
                // are set again below.
                imageView = (ImageView)convertView;
            }

            Bitmap bmp = decodeFile(_filePaths[position], imageWidth, imageWidth);
            imageView.SetImageBitmap(bmp);
            imageView.Rotation = 90;
            return imageView;
        }

        public static Bitmap decodeFile(String filepath, int width, int height)
        {
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            // Bounds-only pass: fills OutWidth and OutHeight without allocating pixels.
            BitmapFactory.DecodeFile(filepath, options);

            int imgHeight = options.OutHeight;
            int imgWidth = options.OutWidth;
            int scale = 1;

            if (imgHeight > height || imgWidth > width)
            {
                // Example for a 600x900 image at 200: height is larger, so scale is 600 / 200 = 3,
                // from the shorter side.
                scale = imgWidth > imgHeight ?  imgHeight / height
                                             :  imgWidth / width;
            }

            options.InSampleSize = scale;
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeFile(filepath, options);
        }
    }

}
