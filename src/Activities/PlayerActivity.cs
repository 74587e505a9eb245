/*
 * Plays the media file named by the intent's "path_son" extra through a MediaPlayer drawn on a
 * VideoView's surface, with a seek bar, elapsed time and a play/pause button. OnCreate gets the
 * views ready and registers the activity as the surface callback, so SurfaceCreated can attach the
 * player to the display. OnStart passes the path to StartMedia, which resets and asynchronously
 * prepares the player and starts a one-second timer that copies position and duration into the
 * seek bar and time text. OnStop, OnDestroy and OnBackPressed stop or release the player.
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
using Velrenia.Helper;
using Android.Text.Format;
using System.Timers;
using Android.Content;
using Android.Runtime;


namespace Velrenia.Activities
{
	[Activity(Label = "Ma Dactylo", Icon = "@drawable/ic_launcher", Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class PlayerActivity : Activity, ISurfaceHolderCallback
	{

        const string VideoPositionKey = "VideoPosition";
        int startingPosition;

        private VideoView videoPlayer;
        private SeekBar VideoProgressBar;
        private string path_son;
        private string path_dossier;
        private System.Timers.Timer timer;
        private TextView txtimer;
        private TextView txtimerlength;
        private MediaPlayer player;
        private ImageButton imgPlayorPause;
        private int currentP;
        private int maxDu;
        private Utils utils;

        protected override void OnCreate(Android.OS.Bundle bundle)
		{
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.video_player);

            //permet de dire de ne pas eteindre l'ecran de l'appareil.

            Window.AddFlags(WindowManagerFlags.KeepScreenOn);

            //recupere le son et le chemin video du dossier
            this.path_son = Intent.GetStringExtra("path_son") ?? "Data not available";
            this.path_dossier = Intent.GetStringExtra("path_dossier") ?? "Data not available";

            utils = new Utils(this);

            txtimer = FindViewById<TextView>(Resource.Id.txtime);


            txtimerlength = FindViewById<TextView>(Resource.Id.txlengtime);
            // The duration shown is the preformatted text from the intent, not a value read from
            // the player.
            txtimerlength.Text = Intent.GetStringExtra("duree") ?? "Data not available";

            player = new MediaPlayer();
            player.Stop();


            VideoProgressBar = this.FindViewById<SeekBar>(Resource.Id.playerSeekbar);

            startingPosition = bundle != null ? bundle.GetInt(VideoPositionKey) : 0;
            videoPlayer = this.FindViewById<VideoView>(Resource.Id.videoPlayer);

            var holder = videoPlayer.Holder;
            // Marks the surface as fed by an outside producer, here the MediaPlayer attached in
            // SurfaceCreated.
            holder.SetType(SurfaceType.PushBuffers);
            holder.AddCallback(this);  //permet de transferer les donnes de son vers la video


            VideoProgressBar.StartTrackingTouch += (object sender, SeekBar.StartTrackingTouchEventArgs e) =>
            {
                // Pausing the timer stops ticks from moving the thumb while the user drags it.
                timer.Enabled = false;
            };
            VideoProgressBar.StopTrackingTouch += (object sender, SeekBar.StopTrackingTouchEventArgs e) =>
            {
                timer.Enabled = true;
                // Progress is in milliseconds, because each tick sets Max to player.Duration, and
                // it goes straight to SeekTo.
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
            // Each StartMedia makes a timer, which OnStop and Back dispose.
            timer = new System.Timers.Timer();

            //1000 ms=1 s,indique le periode de rafraichissement

            timer.Interval = 1000;

            timer.Enabled = true;
            // Elapsed runs off the UI thread, so the views are changed through RunOnUiThread.
            timer.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                // Read on the timer's thread; only the view updates go through the UI thread.
                currentP = player.CurrentPosition;
                maxDu = player.Duration;

                RunOnUiThread(() =>
                {
                    VideoProgressBar.Max = maxDu;
                    VideoProgressBar.Progress = currentP;

                    // FormatElapsedTime takes seconds: 125000 ms gives 125 s and "02:05".
                    txtimer.Text = DateUtils.FormatElapsedTime(currentP / 1000);

                });
            };
        }


        public void StartMedia(String url_string)
        {
            VideoProgressBar.Max = player.Duration;
            // Reset puts the player back to idle so a new data source is accepted after an earlier
            // OnStop.
            player.Reset();
            try
            {
                player.SetDataSource(url_string);
                // Preparation runs in the background, and the Prepared handler below starts
                // playback.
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
            // Until this runs, the player has no display to draw video frames on; the callback is
            // the activity itself, registered in OnCreate.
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



        protected override void OnStop()
        {
            base.OnStop();
            // OnStart starts the media and its timer again.
            timer?.Dispose();
            // Null-checked because OnBackPressed may already have released and cleared the player.
            player?.Stop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Skipped when OnBackPressed already released the player and set it to null.
            player?.Release();
        }

        public override void OnBackPressed()
        {
            // Stop and Release free the native player, so the timer that reads it goes first.
            timer.Dispose();
            if (player != null)
            {
                player.Stop();
                player.Release();
                player.Dispose();
                player = null;
            }
            // Runs only after the timer and the player have been freed.
            utils.Home();
        }

    }


}
