/*
 * Plays an audio file named by the launching intent and shows a seek bar, the elapsed time and the
 * image from a folder whose timestamp matches the current playback second. OnCreate gets the
 * views, the image list, the seek-bar handlers and the play/pause button ready. OnStart passes the
 * audio path to StartMedia, which resets and asynchronously prepares the shared MediaPlayer and
 * then starts a one-second timer. Each tick reads the player's position and duration, moves the
 * seek bar, formats the elapsed time and passes that text to ImageOnTime, which asks IndexOnTime
 * for an index into imagePaths. OnStop, OnDestroy and OnBackPressed stop or release the player.
 */
using System;
using Android.App;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Android.Hardware;
using Android.Graphics;
using System.Collections.Generic;
using Velrenia.Helper;
using Android.Text.Format;
using System.Timers;
using Android.Content;
using Android.Runtime;

namespace Velrenia.Activities
{
    [Activity(Label = "Ma Dactylo", Icon = "@drawable/ic_launcher", Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class DcitaPlayerActivity : Activity, ISurfaceHolderCallback
    {
        const string VideoPositionKey = "VideoPosition";
        int startingPosition;

        private SeekBar VideoProgressBar;
        private MediaController mediacontroller;
        private string path_son;
        private string path_dossier;
        /// <summary>
        /// Searched in list order by IndexOnTime, whose early return relies on the paths being in
        /// ascending time order.
        /// </summary>
        private List<string> imagePaths = new List<string>();
        private ImageView imageView;
        private System.Timers.Timer timer;
        private TextView txtimer;
        private TextView txtimerlength;
        private MediaPlayer player;
        private ImageButton imgPlayorPause;
        /// <summary>
        /// Both values are milliseconds from the player, written on the timer's thread and read in
        /// the UI-thread callback.
        /// </summary>
        private int currentP;
        private int maxDu;
        private Utils utils;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.dcita_player);

            // Keeps the display from timing out while the activity is visible, so it stays on
            // during playback.
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);

            //recupere le son et le chemin video du dossier
            this.path_son = Intent.GetStringExtra("path_son") ?? "Data not available";
            this.path_dossier = Intent.GetStringExtra("path_dossier") ?? "Data not available";

            utils = new Utils(this);

            //recupere tous les images du dosiier

            imagePaths = Utils.All_Image_list(path_dossier);

            txtimer = FindViewById<TextView>(Resource.Id.txtime);


            txtimerlength = FindViewById<TextView>(Resource.Id.txlengtime);
            // The total duration shown is the preformatted text from the intent; the player's own
            // duration only drives the seek bar.
            txtimerlength.Text = Intent.GetStringExtra("duree") ?? "Data not available";

            player = new MediaPlayer();
            player.Stop();


            VideoProgressBar = this.FindViewById<SeekBar>(Resource.Id.playerSeekbar);

            startingPosition = bundle != null ? bundle.GetInt(VideoPositionKey) : 0;
            imageView = base.FindViewById<ImageView>(Resource.Id.imageView2);


            VideoProgressBar.StartTrackingTouch += (object sender, SeekBar.StartTrackingTouchEventArgs e) =>
            {
                // The timer is paused while the user drags, so a tick cannot move the thumb out
                // from under the finger; OnStart creates the timer before any touch can arrive.
                timer.Enabled = false;
            };
            VideoProgressBar.StopTrackingTouch += (object sender, SeekBar.StopTrackingTouchEventArgs e) =>
            {
                timer.Enabled = true;
                // Progress is in milliseconds because each tick sets Max to player.Duration, so it
                // can go straight to SeekTo.
                player.SeekTo(e.SeekBar.Progress);
            };



            imgPlayorPause = FindViewById<ImageButton>(Resource.Id.imgPlayorPause);
            imgPlayorPause.Click += delegate
            {
                PlayorPauseMedia(player);
            };



        }

        public void UpdateProcessBar()
        {
            // A new timer is made on each call, and OnStop and Back dispose it.
            timer = new System.Timers.Timer();
            //indique le periode de rafraichissement s
            timer.Interval = 1000;
            timer.Enabled = true;
            timer.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                // Position and duration are read on the timer's thread before switching to the UI
                // thread.
                currentP = player.CurrentPosition;
                maxDu = player.Duration;

                // The timer fires on a thread pool thread, so the views are changed through
                // RunOnUiThread.
                RunOnUiThread(() =>
                {
                    VideoProgressBar.Max = maxDu;
                    VideoProgressBar.Progress = currentP;

                    // FormatElapsedTime takes seconds, so 65432 ms becomes 65 s and "01:05"; from
                    // one hour on it gives H:MM:SS, which IndexOnTime accepts unchanged.
                    string tim = DateUtils.FormatElapsedTime(currentP / 1000);

                    txtimer.Text = tim;
                    // The image is chosen from the same text the user sees, so both change at the
                    // same second.
                    ImageOnTime(tim);

                });
            };
        }

        public void ImageOnTime(string text)
        {
            int i = IndexOnTime(text);
            // A negative index means no image time is at or before the current second, and that
            // includes an empty list.
            if (i >= 0)
            {
                // Decoded at a reduced size near 240 pixels to save memory, then rotated a quarter
                // turn for display.
                Bitmap bmp = decodeFile(imagePaths[i], 240, 240);
                imageView.SetImageBitmap(bmp);
                imageView.Rotation = 90;
            }
            else
            {
                imageView.SetImageResource(Resource.Drawable.sablier_animation_5_rond);
            }
        }

        //recupere dans la liste des image l'image correspondant a una heure donnée

        public int IndexOnTime(string text)
        {
            
            if (text.Split(':').Length == 2)
            {
                // Without the prefix, TimeSpan.Parse reads "01:05" as 1 hour 5 minutes; "00:01:05"
                // is read as 65 seconds, the same scale as the file times.
                text = "00:" + text;
            }

            int count = imagePaths.Count;
            for (int i = 0; i < count; i++)
            {
                // For a path ending in "-00 01 03.jpg", the last dash segment is "00 01 03.jpg",
                // spaces become colons giving "00:01:03.jpg", and the text before the first dot,
                // "00:01:03", is the time.
                string[] t = imagePaths[i].Split('-');
                string madate = t[t.Length - 1].Replace(' ', ':');
                madate = madate.Split('.')[0];
                if (TimeSpan.Parse(madate).TotalSeconds == TimeSpan.Parse(text).TotalSeconds)
                    return i;

                // The first image later than now means the previous one is the latest already
                // reached; if that is the first image, -1 is returned.
                if (TimeSpan.Parse(madate).TotalSeconds > TimeSpan.Parse(text).TotalSeconds)
                    return i - 1;
            }

            // When every image time has passed, the last image stays shown; an empty list yields
            // -1.
            return count - 1;

        }



        public void StartMedia(String url_string)
        {
            VideoProgressBar.Max = player.Duration;
            // Reset returns the player to its idle state, which SetDataSource needs when OnStart
            // runs again after OnStop.
            player.Reset();
            try
            {
                player.SetDataSource(url_string);
                // PrepareAsync returns at once; playback begins in the Prepared handler below.
                player.PrepareAsync();
            }
            catch (Exception ex)
            {
                Toast.MakeText(Android.App.Application.Context, (ex.InnerException ?? ex).Message, ToastLength.Long).Show();
            }
            player.Prepared += (s, e) =>
            {
                player.Start();
            };
            // The button shows pause because playback is expected to start once preparation ends.
            imgPlayorPause.SetImageResource(Resource.Drawable.pause_mp3);
            UpdateProcessBar();

        }


        public void PlayorPauseMedia(MediaPlayer mMedia)
        {
            // The icon always shows the action the next tap will perform.
            if (mMedia.IsPlaying)
            {

                mMedia.Pause();

                imgPlayorPause.SetImageResource(Resource.Drawable.play_mp3);
            }
            else
            {

                mMedia.Start();
                imgPlayorPause.SetImageResource(Resource.Drawable.pause_mp3);
            }

        }



        protected override void OnStart()
        {
            base.OnStart();


            path_son = Intent.GetStringExtra("path_son") ?? "Data not available";
            StartMedia(path_son);
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {

            Console.WriteLine("SurfaceCreated");
            player.SetDisplay(holder);
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            Console.WriteLine("SurfaceDestroyed");
        }

        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int w, int h)
        {
            Console.WriteLine("SurfaceChanged");
        }

        public static Bitmap decodeFile(String filepath, int width, int height)
        {
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            // This first pass fills only OutWidth and OutHeight, without allocating the pixels.
            BitmapFactory.DecodeFile(filepath, options);

            int imgHeight = options.OutHeight;
            int imgWidth = options.OutWidth;
            int scale = 1;

            if (imgHeight > height || imgWidth > width)
            {
                // only if the image exceeds of the defined area
                scale = imgWidth > imgHeight ? imgHeight / height
                                             : imgWidth / width;
            }

            options.InSampleSize = scale;
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeFile(filepath, options);
        }

        protected override void OnStop()
        {
            base.OnStop();
            // OnStart starts the media and its timer again.
            timer?.Dispose();
            // Null-checked because OnBackPressed sets player to null before the activity stops.
            player?.Stop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // OnBackPressed may already have released and cleared the player, and the null check
            // skips it then.
            player?.Release();
        }

        public override void OnBackPressed()
        {
            // Stop, then Release to free the native player, before going home. The player must not
            // be used after this, so the timer that reads it goes first.
            timer.Dispose();
            if (player != null)
            {
                player.Stop();
                player.Release();
                player.Dispose();
                player = null;
            }
            // Runs only after the timer and player are gone.
            utils.Home();


        }






    }



}
