/*
 * Records a video dictation in numbered segments, lets the user replay what was recorded, and on
 * stop merges everything into one file for upload. Each record press either pauses, releasing
 * recorder and camera, or starts a new MediaRecorder writing the next index_temp.mp4, reopening
 * the camera after a pause. The first play press after recording merges the segments into one new
 * numbered file and plays it; recording again mid-playback trims that file and can keep the rest
 * as z.mp4, which sorts after numbered segments. Stop merges all .mp4 files in Utils.Trier order,
 * deletes the pieces and offers upload. Handlers share the camera, recorder, player, timer and
 * flag fields, so the last button pressed decides what the next press does.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Media;
using Android.Widget;
using MediaPlayer = Android.Media.MediaPlayer;
using Camera = Android.Hardware.Camera;
using Android.Util;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.OS;
using Java.Util;
using Plugin.Connectivity;
using Android.Support.V7.App;
using Android.Support.V4.App;
using System.Threading;
using Velrenia.Activities;
using Velrenia.Helper;
using System.Timers;
using Android.Text.Format;

namespace Velrenia
{
	[Activity(Label = "Ma Dactylo", Icon = "@drawable/ic_launcher",Theme ="@style/MyTheme",
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public partial class VideoActivity1: Activity, ISurfaceHolderCallback
    {

        /// <summary>
        /// Device(this) supplies the base directory under which each session folder is created.
        /// </summary>
        Source sour = new Source();

        /// <summary>
        /// Button tints: red for the enabled record button, dark gray for disabled buttons, white
        /// for buttons enabled after a pause, yellow-green for the pressed stop button and the
        /// level meter background.
        /// </summary>
        Android.Graphics.Color rouge = Android.Graphics.Color.Red;
        Android.Graphics.Color gris = Android.Graphics.Color.DarkGray;
        Android.Graphics.Color vert = Android.Graphics.Color.YellowGreen;
        Android.Graphics.Color blanc = Android.Graphics.Color.White;

        /// <summary>
        /// Level bar set every second from the recorder's peak amplitude divided by 100.
        /// </summary>
        ProgressBar monitor;


        const string VideoPositionKey = "VideoPosition";
        int startingPosition;
        SeekBar VideoProgressBar;
        MediaPlayer player;

        /// <summary>
        /// Playback position and duration in milliseconds, refreshed each second by the player
        /// timer; currentP seeds the recording counter when recording resumes from playback.
        /// </summary>
        int currentP, maxDu;

        LinearLayout layout_seekbar;
        
        TextView txtimerlength;
        TextView txtimer_playing;
        TextView txtimer_recording;
        /// <summary>
        /// Number of the newest segment file: 0 at first, incremented before each recording and
        /// each merge, so segments are 1.mp4, 2.mp4 and so on, and videourl names the newest.
        /// </summary>
        int index_temp;
        /// <summary>
        /// Recording counter in seconds, incremented by the recorder timer and reset from the
        /// playback position.
        /// </summary>
        int seconde;
        /// <summary>
        /// paused makes the next start reopen the released camera; stopped is false from creation
        /// and after each record start, true only after play or stop, and the back button checks
        /// it.
        /// </summary>
        bool paused;
        bool stopped;
        bool isRecording = false;
        /// <summary>
        /// fromRecording makes the next play press stop, merge and load the file; fromPlaying makes
        /// the next record press release the player and possibly cut the played file.
        /// </summary>
        bool fromRecording;
        bool fromPlaying;
        /// <summary>
        /// Static, so shared by every instance of this activity; path is defaultpath + "/" + fname.
        /// </summary>
        static string fname;
        static string clientname;
        static string path;
        static string videourl;
        static string defaultpath;

        Helper.Utils utils;

        /// <summary>
        /// Null once a recording is paused; RecordorPause creates a new one for each segment.
        /// </summary>
        MediaRecorder _recorder;

        /// <summary>
        /// Opened in OnCreate; null between a pause and the next record press.
        /// </summary>
        Camera camera;

        public SeekBar zoomSeekbar;
        ImageButton _recording_play_pause_button;
        RelativeLayout _layoutcompteur;
        RelativeLayout loadingLayout;
        ImageButton _stop;
        ImageButton _player_play_pause_button;

        /// <summary>
        /// Its holder surface serves both as camera preview and as playback display.
        /// </summary>
        VideoView video;

        /// <summary>
        /// Ticks every second while recording; disposed and set to null on stop.
        /// </summary>
        private System.Timers.Timer timer_recorder;

        /// <summary>
        /// Created anew by UpdateProcessBar for each playback; the seek bar handlers treat null as
        /// stopped.
        /// </summary>
        private System.Timers.Timer timer_player;

        /// <summary>
        /// Dismisses the Ecraser/Décaler dialog when one has been shown.
        /// </summary>
        void CloseDialog()
        {
            if (_dialog != null)
            {
                this._dialog.Dismiss();
            }
        }

        Android.App.AlertDialog _dialog = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.record);

            // "Sans nom" when no client name was passed.
            string client = this.Intent.GetStringExtra("nom_client") ?? "Sans nom";

            utils = new Helper.Utils(this);

            defaultpath = sour.Device(this);

            paused = false;
            stopped = false;
            isRecording = false;

            ISharedPreferences prefs = GetSharedPreferences("userPrefs", FileCreationMode.Private);

            // Captured by the stop handler, which uses this value to choose between upload and
            // login.
            bool logged = prefs.GetBoolean("loged", false);

            clientname = client;

            // Client name then day, month, year, hour, minute and second, space-separated without
            // zero padding; it names the session folder and the final merged file.
            fname = (client + " " + DateTime.Now.Day + " " + DateTime.Now.Month + " " + DateTime.Now.Year + " " + DateTime.Now.Hour + " " + DateTime.Now.Minute + " " + DateTime.Now.Second);

            path = defaultpath + "/" + fname;

            // Segments, trims and the merged file are all written into this folder.
            System.IO.Directory.CreateDirectory(path);

            videourl = path + "/" + index_temp + ".mp4";

            // System.Timers.Timer raises Elapsed off the UI thread, hence RunOnUiThread in
            // Timer_Elapsed.
            timer_recorder = new System.Timers.Timer();

            timer_recorder.Interval = 1000;
            timer_recorder.Elapsed += Timer_Elapsed;

            loadingLayout = FindViewById<RelativeLayout>(Resource.Id.loadingLayout);
            loadingLayout.Visibility = ViewStates.Invisible;

            txtimer_recording = FindViewById<TextView>(Resource.Id.timer_recorder);

            zoomSeekbar = FindViewById<SeekBar>(Resource.Id.zoom_seek_bar);
            // Replaced by the camera's MaxZoom on each record press with an open camera.
            zoomSeekbar.Max = 100;

            layout_seekbar = FindViewById<LinearLayout>(Resource.Id.midcontainer);
            layout_seekbar.Visibility = ViewStates.Invisible;

            _layoutcompteur = FindViewById<RelativeLayout>(Resource.Id.layoutcompteur);

            video = FindViewById<VideoView>(Resource.Id.video);
            _recording_play_pause_button = FindViewById<ImageButton>(Resource.Id.recording_button_play_pause_Image);
            _stop = FindViewById<ImageButton>(Resource.Id.stopButton);

            _player_play_pause_button = FindViewById<ImageButton>(Resource.Id.player_button_play_pause_Image);

            // The camera is opened once here. The record and stop handlers use this field, and
            // RecordorPause swaps it through ref, closing and reopening it across pauses.
            camera = Camera.Open();
            camera.SetDisplayOrientation(90);

            monitor = FindViewById<ProgressBar>(Resource.Id.micMonitor);

            monitor.Progress = 1;
            monitor.SetBackgroundColor(vert);

            // At first only recording is possible: stop and play start disabled.
            Utils.disable(_stop, gris);
            Utils.disable(_player_play_pause_button, gris);
            Utils.enable(_recording_play_pause_button, rouge);

            _recording_play_pause_button.Click += delegate
            {
                fromRecording = true;

                // Coming from playback: the player is torn down and the counter resumes from the
                // playback position.
                if (fromPlaying)
                {
                _player_play_pause_button.SetImageResource(Resource.Drawable.ic_play_dark);

                    layout_seekbar.Visibility = ViewStates.Invisible;
                    _layoutcompteur.Visibility = ViewStates.Visible;
                    // Read before Release, after which the player can no longer be queried.
                    var currentposition = player.CurrentPosition;

                    var duration = player.Duration;

                    player.Release();
                    timer_player.Dispose();

                    videourl = path + "/" + index_temp + ".mp4";

                    // The counter restarts from the last polled position, e.g. currentP 12500
                    // gives 12 seconds.
                    seconde = currentP / 1000;

                // With 3.mp4 playing, _newindex is 4: either choice trims the first
                // currentposition milliseconds into 4.mp4 and deletes 3.mp4, index_temp becomes 4,
                // and RecordorPause records 5.mp4. Stop later merges 4, 5 and, after Décaler,
                // z.mp4 last.
                int _newindex = index_temp + 1;


                loadingLayout.Visibility = ViewStates.Visible;

                    // Only a playback stopped before the end leaves a remainder to decide about;
                    // at the end the played file stays as the previous segment.
                    if (currentposition != duration)
                    {
                        _player_play_pause_button.SetImageResource(Resource.Drawable.ic_play_dark);

                        Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);
                        dialog.SetTitle("Options");
                        dialog.SetMessage(Resource.String.choix_existant);

                        dialog.SetPositiveButton("Ecraser", (senderAlert, args) =>
                        {
                            CloseDialog();

                        AVideoMerge.startTrim(videourl, path + "/" + _newindex + ".mp4", 0, currentposition);

                            utils.supprimer(videourl);

                            index_temp++;

                            RecordorPause(ref camera);

                            loadingLayout.Visibility = ViewStates.Invisible;

                        });

                        // Keeps the part after the playback position as z.mp4, which Trier places
                        // after every numbered segment, so new recordings go before it.
                        dialog.SetNegativeButton("Décaler", (senderAlert, args) =>
                        {
                            CloseDialog();

                            AVideoMerge.startTrim(videourl, path + "/" + _newindex + ".mp4", 0, currentposition);

                            AVideoMerge.startTrim(videourl, path + "/z.mp4", currentposition, duration);

                            utils.supprimer(videourl);

                            index_temp++;

                            RecordorPause(ref camera);

                            loadingLayout.Visibility = ViewStates.Invisible;

                        });

                        // Not cancelable, so one of the two buttons runs and hides the loading
                        // overlay.
                        dialog.SetCancelable(false);
                        _dialog = dialog.Show();

                    }
                    else
                    {
                        RecordorPause(ref camera);
                        loadingLayout.Visibility = ViewStates.Invisible;
                    }

                }
                else
                {
                    RecordorPause(ref camera);
                }

                // Zoom is wired on every record press, so each press adds another ProgressChanged
                // handler. Each sets the zoom of the camera open at the time, and none while it is released.
                if (camera != null)
                {
                    // The handler added below keeps this Parameters snapshot and changes only its
                    // Zoom before each SetParameters.
                    Android.Hardware.Camera.Parameters parameters = camera.GetParameters();
                    // ZOOM            
                    int maxZoom = parameters.MaxZoom;
                    // The bar range becomes 0..MaxZoom so its progress is used directly as the
                    // zoom step.
                    zoomSeekbar.Max = maxZoom;
                    zoomSeekbar.ProgressChanged += (s, e) =>
                     {
                         if (parameters.IsZoomSupported && camera != null)
                         {
                             parameters.Zoom = zoomSeekbar.Progress;
                             camera.SetParameters(parameters);
                         }
                     };
                }

                fromPlaying = false;

            };

            // Stop ends the session: timers and recorder are released, then segments are merged
            // and the user goes to upload or home.
            _stop.Click += delegate
            {
                loadingLayout.BringToFront();
                loadingLayout.Visibility = ViewStates.Visible;

                stopped = true;

                Utils.disable(_stop, vert);
                Utils.disable(_player_play_pause_button, gris);
                Utils.disable(_recording_play_pause_button, gris);

                // Nulling timer_player makes the seek bar handlers ignore touches from here on.
                if (timer_recorder != null)
                {
                    timer_recorder.Dispose();
                    timer_recorder = null;
                }

                if (timer_player != null)
                {
                    timer_player.Dispose();
                    timer_player = null;
                }

                if (_recorder != null)
                {
                    _recorder.Stop();
                    camera.Release();
                    _recorder.Release();
                }

                // The empty task only provides a continuation on the UI thread's synchronization
                // context, where the merge, deletes and dialogs run.
                Task.Factory.StartNew(() =>
                {
                    return;

                }).
                ContinueWith(task =>
                {

                    // Listed before Merge writes t_file, so the merged output is not among the
                    // files deleted next; any z.mp4 is joined last.
                    String[] all_video = Helper.Utils.All_Video(defaultpath + "/" + fname);

                    var t_file = path + "/" + fname + ".mp4";

                    utils.scanner(t_file);

                    AVideoMerge.Merge(all_video, t_file);

                    foreach (var tempfile in all_video)
                    {
                        utils.supprimer(tempfile);

                    }

                    // Without a connection no upload is offered and the app returns home.
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // The negative button "Maintenant" uploads now; the positive "Plus tard"
                        // goes home.
                        new Android.App.AlertDialog.Builder(this).SetMessage("Uploader votre dictée?").SetNegativeButton("Maintenant", (_senderAlert, args) =>
                        {


                            // UploadActivity gets the client, session folder, merged file path and
                            // folder name; without a login the user goes to ConnexionActivity
                            // instead.
                            if (logged)
                            {

                            var uploadActivityIntent = new Intent(this, typeof(UploadActivity));
                                uploadActivityIntent.PutExtra("client", clientname);
                                uploadActivityIntent.PutExtra("path_dossier", defaultpath + "/" + fname);
                                uploadActivityIntent.PutExtra("path_son", defaultpath + "/" + fname + "/" + fname + ".mp4");
                                uploadActivityIntent.PutExtra("dossier_upload", fname);

                                StartActivity(uploadActivityIntent);

                            }
                            else
                            {
                                Toast.MakeText(this, "Vous devez vous identifier d'abord.", ToastLength.Long).Show();

                                StartActivity(new Intent(this, typeof(ConnexionActivity)));
                            }

                        }).SetPositiveButton("Plus tard", (sen, ars) =>
                        {
                        utils.Home();

                        }).SetCancelable(false).Show();

                    }else
                        utils.Home();

                }, TaskScheduler.FromCurrentSynchronizationContext());
            };

            // Play either prepares a fresh player on the recorded material when recording was the
            // last action, or toggles the existing player.
            _player_play_pause_button.Click += delegate
            {
                fromPlaying = true;

                if (fromRecording)
                {
                    stopped = true;

                    if (_recorder != null)
                    {
                        _recorder.Stop();
                        camera.Release();
                        _recorder.Release();
                    }


                    String[] all_video = Helper.Utils.All_Video(defaultpath + "/" + fname);

                    // With one segment videourl already names it; otherwise all segments, z.mp4
                    // included, are merged into the next index and deleted, e.g. 1.mp4 and 2.mp4
                    // become 3.mp4.
                    if (all_video.Count() != 1)
                    {
                        index_temp++;

                        videourl = path + "/" + index_temp + ".mp4";

                        AVideoMerge.Merge(all_video, videourl);
                        foreach (var tempfile in all_video)
                        {
                            utils.supprimer(tempfile);

                        }
                    }


                    txtimer_playing = FindViewById<TextView>(Resource.Id.timer_playing);
                    txtimerlength = FindViewById<TextView>(Resource.Id.timer_length);
                    txtimerlength.Text =utils.Duration(videourl);

                    player = new MediaPlayer();
                    player.Stop();
                    
                // AddCallback lets SurfaceCreated reattach the player whenever the surface is
                // recreated; SetDisplay below covers the current surface.
                ISurfaceHolder holder = video.Holder;
                holder.SetType(SurfaceType.PushBuffers);
                holder.AddCallback(this);
               
                    _layoutcompteur.Visibility = ViewStates.Invisible;
                    layout_seekbar.Visibility = ViewStates.Visible;

                    player.SetDisplay(holder);

                    VideoProgressBar = FindViewById<SeekBar>(Resource.Id.videoProgressBar);

                    startingPosition = (savedInstanceState != null) ? savedInstanceState.GetInt(VideoPositionKey) : 0;

                    VideoProgressBar.StartTrackingTouch += (object sender, SeekBar.StartTrackingTouchEventArgs e) =>
                    {
                        // After stop, the timer is gone and the bar no longer moves the player.
                        if (timer_player == null) return;
                        timer_player.Enabled = false;
                    };

                    // Releasing the bar resumes polling and seeks to its progress, in milliseconds
                    // since Max is the player's duration.
                    VideoProgressBar.StopTrackingTouch += (object sender, SeekBar.StopTrackingTouchEventArgs e) =>
                    {
                        if (timer_player == null) return;
                        timer_player.Enabled = true;

                    player.SeekTo(e.SeekBar.Progress);

                    };

                    StartMedia(videourl);



                }
                // The first press after recording plays once the player is prepared.
                else
                {
                    PlayorPauseMedia(ref player);
                }

                fromRecording = false;
            };

        }

        /// <summary>
        /// Releases whatever recorder, camera and player remain.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_recorder != null)
            {
                _recorder.Release();
                _recorder.Dispose();
                _recorder = null;
            }
            camera?.Release();
            player?.Release();

        }

        // EXIT

        public override void OnBackPressed()
        {

            // Alert dialog


            TextView textview = new TextView(this);
            // The user must stop first; the only button just closes the dialog.
            if (!stopped)
            {
                textview.Text = "Veuillez stopper l'enregistrement avant de quitter";

                Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                builder.SetView(textview);
                builder.SetPositiveButton("OK", (senderAlert, args) =>
                {
                    return;
                });

                //Create the alert dialog
                Android.Support.V7.App.AlertDialog alertDialog = builder.Create();
                //Set the dialog as not cancelable - appear after user click
                alertDialog.SetCanceledOnTouchOutside(false);
                //Show the dialog
                alertDialog.Window.SetLayout(300, 300);
                alertDialog.Show();

            }
            else
            {
                textview.Text = "Voulez-vous vraiment quitter l'enregistrement?";

                Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                builder.SetView(textview);
                builder.SetPositiveButton("OK", (senderAlert, args) =>
                {

                utils.Home();

                    return;
                });

                builder.SetNegativeButton("Annuler", (senderAlert, args) =>
                {
                return;
                });

                //Create the alert dialog
                Android.Support.V7.App.AlertDialog alertDialog = builder.Create();
                //Set the dialog as not cancelable - appear after user click
                alertDialog.SetCanceledOnTouchOutside(false);
                //Show the dialog
                alertDialog.Window.SetLayout(300, 300);
                alertDialog.Show();
            }
        }

        //Toggle record between pause

        public void RecordorPause(ref Camera camera)

        {

            // Pausing stops and releases recorder and camera and nulls both; camera is passed by
            // ref, so the caller's field is nulled too. Stop and play are then enabled.
            if (isRecording)
            {
                _recording_play_pause_button.SetImageResource(Resource.Drawable.ic_microphone);

                

                Utils.enable(_stop, blanc);
                Utils.enable(_player_play_pause_button, blanc);

                if (_recorder != null)
                {
                    _recorder.Stop();
                    timer_recorder.Stop();
                    camera.Release();
                    _recorder.Release();
                    camera = null;
                    _recorder = null;
                }

                paused = true; isRecording = false;


            }
            else
            {
                _recording_play_pause_button.SetImageResource(Resource.Drawable.ic_pause);

                // The camera was released on pause, so it is reopened with the same 90-degree
                // orientation.
                if (paused)
                {
                    paused = false;

                    camera = Android.Hardware.Camera.Open();
                    camera.SetDisplayOrientation(90);

                }

                paused = false;
                stopped = false;
                Utils.disable(_player_play_pause_button, gris);
                Utils.enable(_stop, blanc);

                // Each start writes a new file: index 2 becomes 3 and videourl path/3.mp4.
                index_temp++;

                videourl = path + "/" + index_temp + ".mp4";


                // Unlock hands the camera to MediaRecorder; the calls then follow MediaRecorder's
                // required order: camera and sources, profile or format and encoders, output file,
                // Prepare, Start.
                camera.Unlock();

                _recorder = new MediaRecorder();
                _recorder.SetCamera(camera);
                _recorder.SetVideoSource(VideoSource.Camera);
                _recorder.SetAudioSource(AudioSource.Mic);

                // Output format and encoders.


                if (Android.Media.CamcorderProfile.HasProfile(Android.Media.CamcorderQuality.High))
                {

                    // The High profile sets format and encoders together; without it the defaults
                    // are set one by one.
                    _recorder.SetProfile(CamcorderProfile.Get(CamcorderQuality.High));

                }
                else
                {
                    _recorder.SetOutputFormat(Android.Media.OutputFormat.Default);
                    _recorder.SetVideoEncoder(Android.Media.VideoEncoder.Default);
                    _recorder.SetAudioEncoder(Android.Media.AudioEncoder.Default);

                }

                //call scanner pour regarder la galery du téléphone

                utils.scanner(videourl);

                _recorder.SetOutputFile(videourl);

                // Stores a 90-degree rotation in the file, matching the camera's display
                // orientation.
                _recorder.SetOrientationHint(90);

                _recorder.SetPreviewDisplay(video.Holder.Surface);
                _recorder.Prepare();
                _recorder.Start();

                timer_recorder.Start();

                isRecording = true;

            }

        }


        public void PlayorPauseMedia(ref MediaPlayer mMedia)
        {
            //check if the music is playing and stop it
            if (mMedia.IsPlaying)
            {
                mMedia.Pause();

                _player_play_pause_button.SetImageResource(Resource.Drawable.ic_play_dark);

                return;
            }
            else
            {
                mMedia.Start();
                _player_play_pause_button.SetImageResource(Resource.Drawable.ic_pause);
                return;

            }

        }

        /// <summary>
        /// Resets the player, loads url_string and prepares asynchronously; the Prepared handler
        /// starts playback, and a failure only shows a toast.
        /// </summary>
        public void StartMedia(string url_string)
        {
            // The player timer overwrites Max with the real duration each second.
            VideoProgressBar.Max = player.Duration;

            player.Reset();
            try
            {
                //set the music or audi file url to the mediaplayer
                player.SetDataSource(url_string);
                //prepare the player
                player.PrepareAsync();

            }

            catch (Exception vx)
            {
                Toast.MakeText(Application.Context, (vx.InnerException ?? vx).Message, ToastLength.Long).Show();

            }

            player.Prepared += (sender, e) =>
            {
                player.Start();
            };

            _player_play_pause_button.SetImageResource(Resource.Drawable.ic_pause);

            UpdateProcessBar();

        }

        /// <summary>
        /// Every second, off the UI thread, copies position and duration into the seek bar and
        /// shows the position as text, e.g. 65400 ms as "01:05".
        /// </summary>
        public void UpdateProcessBar()
        {
            timer_player = new System.Timers.Timer();
            timer_player.Interval = 1000;
            timer_player.Enabled = true;
            timer_player.Elapsed += (object sender, ElapsedEventArgs e) =>
            {

                currentP = player.CurrentPosition;

                maxDu = player.Duration;

                VideoProgressBar.Progress = currentP;

                VideoProgressBar.Max = maxDu;

                RunOnUiThread(() => {


                    txtimer_playing.Text = Android.Text.Format.DateUtils.FormatElapsedTime(currentP / 1000);

                });

            };

        }


        /// <summary>
        /// Reattaches the player when the VideoView surface is created again.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            System.Console.WriteLine("SurfaceCreated");
            player.SetDisplay(holder);

        }
        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            System.Console.WriteLine("SurfaceDestroyed");


        }
        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format,
                int w, int h)
        {
            System.Console.WriteLine("SurfaceChanged");
        }


        /// <summary>
        /// MaxAmplitude reports the peak since its previous call, so each tick shows the last
        /// second's peak divided by 100, e.g. 8000 gives 80, and 0 without a recorder.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            seconde++;

            RunOnUiThread(() => {

                txtimer_recording.Text = Android.Text.Format.DateUtils.FormatElapsedTime(seconde);

                if (_recorder != null)
                    monitor.Progress = (_recorder.MaxAmplitude / 100);
                else
                    monitor.Progress = 0;

            });
        }

    }
}
