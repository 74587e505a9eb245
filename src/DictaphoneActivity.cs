/*
 * Voice recorder screen. A dialog that cannot be dismissed asks for a client name, which together
 * with the current time names a folder and a .3gpp file under the path from Source. Start
 * configures the MediaRecorder and starts a one-second timer shown as hh:mm:ss, and Stop ends the
 * recording and plays it back. The recorder and player exist only between OnResume and OnPause,
 * and the button handlers depend on that lifecycle.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using System.IO;
using Velrenia.Helper;
using Android.Support.V7.Widget;
using Android;

namespace Velrenia
{
    [Activity(Label = "Ma Dactylo", Icon = "@drawable/ic_launcher", Theme = "@style/MyTheme")]
    public class DictaphoneActivity : AppCompatActivity
    {
        private MediaRecorder _recorder;
        private MediaPlayer _player;
        private ImageButton _start;
        private ImageButton _stop;
        /// <summary>
        /// Static, so they are shared by every instance of this activity.
        /// </summary>
        static string path;
        static string fname;
        TextView txtTimer;
        System.Timers.Timer timer;
        int heure;
        private int minute;
        private int seconde;
        Source sour = new Source();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Dictaphone);

            // Create your application here			

            string defaultpath = sour.Device(this);

            EditText input = new EditText(this);
            Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);

            builder.SetTitle("Nom du client:");
            builder.SetView(input);

            builder.SetPositiveButton("OK", (senderAlert, args) =>
            {
                // Time parts are joined by spaces without zero padding, so 14:05:09 appends 14 5 9
                // to the name.
                fname = input.Text + " " + System.DateTime.Now.Day + " " + System.DateTime.Now.Month + " " + System.DateTime.Now.Year + " " + System.DateTime.Now.Hour + " " + System.DateTime.Now.Minute + " " + System.DateTime.Now.Second;
                path = defaultpath + "/" + fname;
            });

            builder.SetNegativeButton("Annuler", (senderAlert, args) =>
            {
                Toast.MakeText(this, "Annulé!", ToastLength.Short).Show();
                Finish();
            });

            builder.SetCancelable(false);
            builder.Create().Show();

            txtTimer = FindViewById<TextView>(Resource.Id.txttimer);
            _start = FindViewById<ImageButton>(Resource.Id.start);
            _stop = FindViewById<ImageButton>(Resource.Id.stop);

            // From here on the two buttons are flipped together, so Stop starts opposite to Start
            // and each click swaps both.
            _stop.Enabled = !_stop.Enabled;

            _start.Click += (sender, e) =>
            {
                heure = minute = seconde = 0;
                timer = new System.Timers.Timer();
                this.timer.Interval = 1000;
                this.timer.Elapsed += Timer_Elapsed;
                this.timer.Start();

                Directory.CreateDirectory(defaultpath + "/" + fname);
                path = defaultpath + "/" + fname + "/" + fname + ".3gpp";
                _stop.Enabled = !_stop.Enabled;
                _start.Enabled = !_start.Enabled;
                // Stops any playback of the last recording and returns the player to the idle
                // state that SetDataSource needs after Stop.
                _player.Reset();
                // MediaRecorder must be set up in this order: source, format, encoder, output
                // file, then Prepare before Start.
                _recorder.SetAudioSource(AudioSource.Mic);
                _recorder.SetOutputFormat(OutputFormat.ThreeGpp);
                _recorder.SetAudioEncoder(AudioEncoder.AmrNb);
                _recorder.SetOutputFile(path);
                _recorder.Prepare();
                _recorder.Start();
            };

            _stop.Click += (sender, e) =>
            {
                timer.Dispose();
                this.timer = null;
                _start.Enabled = !_start.Enabled;
                _stop.Enabled = !_stop.Enabled;
                _recorder.Stop();
                // Reset returns the recorder to its initial state so that the next Start click can
                // configure it again.
                _recorder.Reset();
                _player.SetDataSource(path);
                _player.Prepare();
                _player.Start();
            };
        }

        /// <summary>
        /// Runs on a timer thread, so the counters roll over here and only the text is posted to
        /// the UI thread. After 00:00:59 the next tick shows 00:01:00.
        /// </summary>
        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.seconde++;
            if (this.seconde == 60)
            {
                this.minute++;
                this.seconde = 0;
            }
            if (this.minute == 60)
            {
                heure++;
                this.minute = 0;
            }

            this.RunOnUiThread(() =>
            {
                this.txtTimer.Text = string.Format("{0:00}:{1:00}:{2:00}",
                    this.heure, this.minute, this.seconde);
            });
        }

        protected override void OnResume()
        {
            base.OnResume();

            _recorder = new MediaRecorder();
            _player = new MediaPlayer();
            // When playback ends, the player is reset for the next round and Start is enabled
            // again.
            _player.Completion += (sender, e) =>
            {
                _player.Reset();
                _start.Enabled = true;
            };
        }

        protected override void OnPause()
        {
            base.OnPause();

            // OnResume creates new instances of both, so each resume starts from new objects.
            _player.Release();
            _recorder.Release();
            _player.Dispose();
            _recorder.Dispose();
            _player = null;
            _recorder = null;
        }
    }
}
