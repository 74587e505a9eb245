/*
 * Runs a video recording session for one client: a name dialog creates a timestamped folder, and
 * each record, pause and resume writes a new numbered segment file in it. Switching to playback
 * stops the recorder and merges the segments into one file that a MediaPlayer plays while a timer
 * moves the seek bar. Recording again from playback trims that file at the play position before a
 * new segment starts. Stop merges everything into a file named after the folder and offers an
 * upload. All handlers share the fields below (current file, segment index, camera, recorder,
 * player and mode flags), and they exist only once the name dialog's OK has run.
 */
using System;
using System.Linq;
using System.IO;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Hardware;
using Android.Media;
using Java.IO;
using System.Timers;
using Velrenia;
using Velrenia.Helper;
using Android.Graphics;
using Plugin.Connectivity;
using Android.Text.Format;
using Android.Content.PM;
using Velrenia.Activities;
using Android.Net;

namespace Velrenia
{
    /// <summary>
    /// Portrait is fixed, which matches the 90 degree display orientation and orientation hint set
    /// on the camera and recorder.
    /// </summary>
    [Activity(Label = "Ma Dactylo", Icon = "@drawable/ic_launcher", Theme = "@style/MyTheme", ScreenOrientation = ScreenOrientation.Portrait)]

    public class VideoActivity_test : Activity, ISurfaceHolderCallback
    {
        /// <summary>
        /// Level meter that Timer_Elapsed fills from the recorder's peak amplitude divided by 100.
        /// </summary>
        private Android.Widget.ProgressBar monitor;

        int startingPosition;
        SeekBar VideoProgressBar;
        MediaPlayer player;
        int currentP; //position actuelle en cours de lecture
        int maxDu; //durée maximale

        LinearLayout layout_seekbar;
        TextView txtimerlength;
        TextView txtimer_playing;
        TextView txtimer_recording;
        MediaRecorder _recorder;
        ImageButton _recording_play_pause_button;
        RelativeLayout _layoutcompteur;
        ImageButton _stop;
        ImageButton _player_play_pause_button;

        VideoView video;

        SeekBar zoomProgress;

        /// <summary>
        /// Ticks once a second while recording to advance the elapsed-time label; RecordorPause
        /// starts and stops it.
        /// </summary>
        System.Timers.Timer timer_recorder;
        /// <summary>
        /// Created anew by each UpdateProcessBar call to move the seek bar during playback.
        /// </summary>
        System.Timers.Timer timer_player;

        /// <summary>
        /// Segment number used in file names as path/index.mp4; RecordorPause increments it before
        /// each recording, so the first segment is 1.mp4.
        /// </summary>
        int index_temp = 0;
        /// <summary>
        /// Seconds shown on the recording counter; set back to the playback position when recording
        /// resumes from the player.
        /// </summary>
        int seconde = 0;

        bool paused;
        bool stopped;
        bool isRecording;
        bool fromRecording;
        bool fromPlaying;

        /// <summary>
        /// Session values set by the name dialog and reused by every handler to build file paths.
        /// </summary>
        static string fname;
        static string clientname;
        static String path;
        static string videourl;
        static string defaultpath;

        /// <summary>
        /// Its Device(this) result is the root folder under which each session folder is created.
        /// </summary>
        Source sour = new Source();

        Color rouge = Color.Red;
        Color gris = Color.DarkGray;
        Color vert = Color.YellowGreen;
        Color blanc = Color.White;

        Utils utils;

        Android.Hardware.Camera camera;

        /// <summary>
        /// Only the name dialog is built here; all views and button handlers are wired inside its
        /// OK handler, so nothing is usable before a name is given.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.enregistrement);

            utils = new Utils(this);
            defaultpath = sour.Device(this);

            paused = false;
            stopped = false;
            isRecording = false;
            var et = new EditText(this);
            et.SetMaxLines(1);
            et.SetRawInputType(Android.Text.InputTypes.TextFlagNoSuggestions);
            var dialog_nom_client = new AlertDialog.Builder(this);
            dialog_nom_client.SetTitle("Nom du client:");
            dialog_nom_client.SetView(et);
            dialog_nom_client.SetPositiveButton("OK", (senderAlert, args) =>
            {
                // The login flag is read once, when OK is pressed, and the upload handler uses
                // that captured value.
                ISharedPreferences prefs = GetSharedPreferences("userPrefs", FileCreationMode.Private);
                bool logged = prefs.GetBoolean("loged", false);
                clientname = et.Text;
                // Folder name is the typed name plus day, month, year, hour, minute and second
                // separated by spaces, without zero padding, so a minute of 7 appears as "7".
                fname = et.Text + " " + DateTime.Now.Day + " " + DateTime.Now.Month + " " + DateTime.Now.Year + " " + DateTime.Now.Hour + " " + DateTime.Now.Minute + " " + DateTime.Now.Second;
                path = defaultpath + "/" + fname;
                System.IO.Directory.CreateDirectory(path);
                // Points at 0.mp4, but RecordorPause increments the index first, so recording
                // never writes this name.
                videourl = path + "/" + index_temp + ".mp4";

                timer_recorder = new System.Timers.Timer();
                timer_recorder.Interval = 1000;
                // Elapsed runs off the UI thread, which is why Timer_Elapsed posts its view
                // updates with RunOnUiThread.
                timer_recorder.Elapsed += Timer_Elapsed;

                txtimer_recording = FindViewById<TextView>(Resource.Id.txtimer_recording);
                layout_seekbar = FindViewById<LinearLayout>(Resource.Id.linearLayout2);
                // The seek bar stays hidden until the user switches to playback.
                layout_seekbar.Visibility = ViewStates.Invisible;
                _layoutcompteur = FindViewById<RelativeLayout>(Resource.Id.rlcompteur);

                video = FindViewById<VideoView>(Resource.Id.videoView);

                _recording_play_pause_button = FindViewById<ImageButton>(Resource.Id.recordingplaypaousbutton);
                _stop = FindViewById<ImageButton>(Resource.Id.stoprecording);
                _player_play_pause_button = FindViewById<ImageButton>(Resource.Id.playpausebutton);

                // This camera is used by the click handlers and passed by ref to RecordorPause,
                // which reopens it after a pause.
                camera = Android.Hardware.Camera.Open();
                // Rotates the preview to suit the fixed portrait layout.
                camera.SetDisplayOrientation(90);

                monitor = FindViewById<Android.Widget.ProgressBar>(Resource.Id.progressBar1);
                monitor.Progress = 1;
                monitor.SetBackgroundColor(vert);

                // Initial state: only the record button is enabled; stop and play become enabled
                // after a first pause.
                Utils.disable(_stop, gris);
                Utils.disable(_player_play_pause_button, gris);
                Utils.enable(_recording_play_pause_button, rouge);

                //record or pause from recording
                _recording_play_pause_button.Click += (c, e) =>
                {

                    // Tells the next play click that a recording is active and must be stopped and
                    // merged first.
                    fromRecording = true;

                    if (fromPlaying)
                    {
                        _player_play_pause_button.SetImageResource(Resource.Drawable.playbutton4);
                        layout_seekbar.Visibility = ViewStates.Invisible;
                        _layoutcompteur.Visibility = ViewStates.Visible;

                        // Position and duration are read before Release, since the released player
                        // cannot be queried.
                        int temp_currentposition = player.CurrentPosition;
                        int temp_duration = player.Duration;

                        player.Release();
                        timer_player.Dispose();

                        // After a play click, index_temp names the merged file that was being
                        // played.
                        videourl = path + "/" + index_temp + ".mp4";
                        // The counter resumes from the last timer tick's position, which can lag
                        // the real position by up to one second.
                        seconde = currentP / 1000;
                        int newindex = index_temp + 1;

                        // Equal values mean playback reached the end, so recording simply appends
                        // a new segment; otherwise the user chooses what happens to the part after
                        // the play position.
                        if (temp_currentposition != temp_duration)
                        {
                            _player_play_pause_button.SetImageResource(Resource.Drawable.playbutton4);
                            var dialog_rcording_from_play = new AlertDialog.Builder(this);
                            dialog_rcording_from_play.SetTitle("Options");
                            dialog_rcording_from_play.SetMessage("Que voulez-vous faire avec la suite de l'enregistrement?");

                            // Example with index_temp 3 and position 5000 ms: the first 5000 ms
                            // are saved as 4.mp4, 3.mp4 is deleted, the index becomes 4, and
                            // RecordorPause records 5.mp4; the rest after the position is dropped.
                            dialog_rcording_from_play.SetPositiveButton("Ecraser", (se, aa) =>
                            {
                                AVideoMerge.startTrim(videourl, path + "/" + newindex + ".mp4", 0, temp_currentposition);
                                utils.supprimer(videourl);
                                index_temp++;
                                RecordorPause(ref camera);
                            });
                            // Like the overwrite choice, but the part from the play position to
                            // the end is also kept, as z.mp4 in the same folder.
                            dialog_rcording_from_play.SetNegativeButton("Décaler", (ses, aaa) =>
                            {
                                AVideoMerge.startTrim(videourl, path + "/" + newindex + ".mp4", 0, temp_currentposition);
                                AVideoMerge.startTrim(videourl, path + "/z.mp4", temp_currentposition, temp_duration);
                                utils.supprimer(videourl);
                                index_temp++;
                                RecordorPause(ref camera);
                            });
                            // Recording starts only after a choice is made, inside one of the two
                            // button handlers.
                            dialog_rcording_from_play.Show();
                        }
                        else
                        {
                            RecordorPause(ref camera);
                        }
                    }
                    else
                    {
                        RecordorPause(ref camera);
                    }

                    fromPlaying = false;


                };

                //stop recording
                _stop.Click += delegate (object c, EventArgs e)
                {
                    // Setting stopped lets the back button leave the screen.
                    stopped = true;

                    Utils.disable(_stop, vert);
                    Utils.disable(_player_play_pause_button, gris);
                    Utils.disable(_recording_play_pause_button, gris);

                    // Both timers are nulled after disposal; the null player timer also makes the
                    // seek bar handlers do nothing.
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

                    // This folder is the same one as path, so every segment of the session is
                    // listed before the merge.
                    string[] all_file = Utils.All_Video(defaultpath + "/" + fname);
                    utils.scanner(path + "/" + fname + ".mp4");

                    // The merged file sits in the session folder, named after it; the listed
                    // segment files are then deleted.
                    AVideoMerge.Merge(all_file, path + "/" + fname + ".mp4");

                    foreach (String file in all_file)
                    {
                        utils.supprimer(file);
                    }


                    // Without a connection the user goes straight back home with no upload prompt.
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        var dialog_upload = new AlertDialog.Builder(this);
                        // "Maintenant" (now) is on the negative button and "Plus tard" (later) on
                        // the positive one; the dialog cannot be dismissed any other way.
                        dialog_upload.SetMessage("Uploader votre dictée?").SetNegativeButton("Maintenant", (sen, ars) =>
                        {
                            if (logged)
                            {
                                Intent i = new Intent(this, typeof(UploadActivity));
                                // The upload screen receives the client name, the folder, the
                                // merged file and the folder name.
                                i.PutExtra("client", clientname);
                                i.PutExtra("path_dossier", defaultpath + "/" + fname);
                                i.PutExtra("path_son", defaultpath + "/" + fname + "/" + fname + ".mp4");
                                i.PutExtra("dossier_upload", fname);
                                StartActivity(i);
                            }
                            else
                            {
                                Toast.MakeText(this, "Vous devez vous identifier d'abord.", ToastLength.Long).Show();
                                // Not logged in: a message is shown and the login screen opens
                                // instead.
                                StartActivity(new Intent(this, typeof(ConnexionActivity)));
                            }
                        }).SetPositiveButton("Plus tard", (sen, ars) =>
                        {
                            utils.Home();

                        }).SetCancelable(false).Show();
                    }
                    else
                    {
                        utils.Home();
                    }
                };

                //player play/pause media
                _player_play_pause_button.Click += (c, e) =>
                {
                    fromPlaying = true;
                    // First play click after recording: stop the recorder and merge the segments
                    // so the whole take is played.
                    if (fromRecording)
                    {
                        // Also counts as stopped, so back may leave while in playback.
                        stopped = true;
                        if (_recorder != null)
                        {
                            _recorder.Stop();
                            camera.Release();
                            _recorder.Release();

                        }

                        string[] all_file = Utils.All_Video(defaultpath + "/" + fname);

                        // The list is taken before merging, so the new file is not in it. Example
                        // with segments 1, 2, 3: the index becomes 4, they merge into 4.mp4, and 1
                        // to 3 are deleted. With a single file, videourl already names it.
                        if (all_file.Count() != 1)
                        {
                            index_temp++;

                            videourl = path + "/" + index_temp + ".mp4";
                            AVideoMerge.Merge(all_file, videourl);

                            foreach (String file in all_file)
                            {
                                utils.supprimer(file);
                            }
                        }

                        txtimer_playing = FindViewById<TextView>(Resource.Id.txtimerplaying);
                        txtimerlength = FindViewById<TextView>(Resource.Id.txtimerlength);
                        txtimerlength.Text = utils.Duration(videourl);

                        player = new Android.Media.MediaPlayer();
                        player.Stop();

                        ISurfaceHolder holder = video.Holder;
                        holder.SetType(SurfaceType.PushBuffers);
                        // Registering this activity makes SurfaceCreated hand the surface to the
                        // player.
                        holder.AddCallback(this);

                        _layoutcompteur.Visibility = ViewStates.Invisible;
                        layout_seekbar.Visibility = ViewStates.Visible;

                        player.SetDisplay(holder);
                        VideoProgressBar = FindViewById<SeekBar>(Resource.Id.seekBar1);

                        // Taken from the saved state under VideoPositionKey, or 0 when there is
                        // none.
                        startingPosition = savedInstanceState != null ? savedInstanceState.GetInt(VideoPositionKey) : 0;

                        VideoProgressBar.StartTrackingTouch += (object sender, SeekBar.StartTrackingTouchEventArgs touchArgs) =>
                        {
                            // The periodic update is paused while the user drags, so it does not
                            // move the thumb under their finger.
                            // After stop, the timer is gone and the bar no longer moves the player.
                            if (timer_player == null) return;
                            timer_player.Enabled = false;
                        };

                        // The bar's maximum is the duration in milliseconds, so its progress maps
                        // directly to a seek position.
                        VideoProgressBar.StopTrackingTouch += (object sender, SeekBar.StopTrackingTouchEventArgs touchArgs) =>
                         {
                             if (timer_player == null) return;
                             timer_player.Enabled = true;
                             player.SeekTo(touchArgs.SeekBar.Progress);
                         };
                        StartMedia(videourl);
                    }
                    // The first click after recording plays once StartMedia has prepared the
                    // player; later clicks toggle pause.
                    else
                    {
                        // The first click after recording plays once StartMedia has prepared the
                        // player; later clicks toggle pause.
                        PlayorPauseMedia(ref player);
                    }
                    fromRecording = false;
                };

            });
            // Cancelling the name returns home without creating a folder.
            dialog_nom_client.SetNegativeButton("Annuler", (senderAlert, args) =>
            {
                utils.Home();
            });

            AlertDialog dialog_client = dialog_nom_client.Create();
            dialog_client.SetCanceledOnTouchOutside(false);
            // Neither a touch outside nor back closes the dialog, so only OK or Annuler can end
            // it.
            dialog_client.SetCancelable(false);
            dialog_client.Show();
        }


        /// <summary>
        /// Frees the recorder, camera and player if this screen is closed while any is held.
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

        //dialog for backpressed
        public override void OnBackPressed()
        {
            TextView text_please_stop_recording = new TextView(this);
            if (!stopped)
            {
                text_please_stop_recording.Text = "Veuillez stopper l'enregistrement avant de quitter";
                var dialog_before_leave = new Android.Support.V7.App.AlertDialog.Builder(this);

                dialog_before_leave.SetView(text_please_stop_recording);

                dialog_before_leave.SetPositiveButton("OK", (senderAlert, args) => { });

                Android.Support.V7.App.AlertDialog confirm = dialog_before_leave.Create();
                confirm.SetCanceledOnTouchOutside(false);
                // Fixes the notice window at 300 by 300 pixels.
                confirm.Window.SetLayout(300, 300);
                confirm.Show();

            }
            else
            {
                utils.Home();
            }
        }

        #region methode parentes
        //record and pause
        public void RecordorPause(ref Android.Hardware.Camera camera)
        {
            if (isRecording)
            {
                _recording_play_pause_button.SetImageResource(Resource.Drawable.recordbutton7);
                Utils.enable(_stop, blanc);
                Utils.enable(_player_play_pause_button, blanc);
                if (_recorder != null)
                {
                    _recorder.Stop();
                    timer_recorder.Stop();
                    camera.Release();
                    _recorder.Release();
                    // The camera parameter is passed by ref from the field, so this clears the
                    // activity's camera until the next resume reopens it.
                    camera = null;
                    _recorder = null;
                }
                paused = true;
                isRecording = false;
            }
            else
            {
                _recording_play_pause_button.SetImageResource(Resource.Drawable.pausebutton6);
                // After a pause the camera was released, so it is reopened; the first recording
                // uses the camera opened in the OK handler.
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

                index_temp++;

                videourl = path + "/" + index_temp + ".mp4";

                // Unlock lets MediaRecorder take over the camera, which must happen before
                // SetCamera.
                camera.Unlock();
                _recorder = new MediaRecorder();
                _recorder.SetCamera(camera);
                // Sources must be set before the profile or output format, and the output file
                // before Prepare, following MediaRecorder's required call order.
                _recorder.SetVideoSource(VideoSource.Camera);
                _recorder.SetAudioSource(AudioSource.Mic);
                // SetProfile sets the output format and encoders itself, and may not follow
                // SetOutputFormat, so those are set one by one only without the profile.
                if (CamcorderProfile.HasProfile(CamcorderQuality.High))
                {
                    _recorder.SetProfile(CamcorderProfile.Get(CamcorderQuality.High));
                }
                else
                {
                    _recorder.SetOutputFormat(OutputFormat.Default);
                    _recorder.SetVideoEncoder(VideoEncoder.Mpeg4Sp);
                    _recorder.SetAudioEncoder(AudioEncoder.Default);
                }

                // The media scanner is told of the path before the recorder writes it.
                utils.scanner(videourl);
                _recorder.SetOutputFile(videourl);
                _recorder.SetOrientationHint(90);
                _recorder.SetPreviewDisplay(video.Holder.Surface);
                _recorder.Prepare();
                _recorder.Start();
                // The second counter only runs while a segment is actually being recorded.
                timer_recorder.Start();

                isRecording = true;
            }
        }

        /// <summary>
        /// Toggles on the player's current state and swaps the button icon to match.
        /// </summary>
        public void PlayorPauseMedia(ref MediaPlayer mMedia)
        {
            if (mMedia.IsPlaying)
            {
                mMedia.Pause();
                _player_play_pause_button.SetImageResource(Resource.Drawable.playbutton4);
            }
            else
            {
                mMedia.Start();
                _player_play_pause_button.SetImageResource(Resource.Drawable.pausebutton6);
            }
        }

        /// <summary>
        /// Resets the player, loads the file and prepares it asynchronously; a load error is shown
        /// as a toast with the inner exception's message when there is one.
        /// </summary>
        public void StartMedia(string url_string)
        {
            VideoProgressBar.Max = player.Duration;
            player.Reset();
            try
            {
                player.SetDataSource(url_string);
                player.PrepareAsync();
            }
            catch (Exception e)
            {
                Toast.MakeText(Android.App.Application.Context, (e.InnerException ?? e).Message, ToastLength.Long).Show();
            }
            // Playback begins only once preparation completes, not when this method returns.
            player.Prepared += (object sender, EventArgs e) =>
            {
                player.Start();
            };

            _player_play_pause_button.SetImageResource(Resource.Drawable.pausebutton6);

            // Starts the timer that keeps the seek bar and playing-time label in step with the
            // player.
            UpdateProcessBar();
        }

        /// <summary>
        /// Each tick copies position and duration in milliseconds into currentP and maxDu, which
        /// the record handler later reads; the label shows whole seconds, so 75500 ms becomes 75
        /// and is shown as 01:15.
        /// </summary>
        public void UpdateProcessBar()
        {
            timer_player = new System.Timers.Timer();
            timer_player.Interval = 1000;
            timer_player.Enabled = true;
            timer_player.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
            {
                currentP = player.CurrentPosition;
                maxDu = player.Duration;

                VideoProgressBar.Progress = currentP;
                VideoProgressBar.Max = maxDu;

                RunOnUiThread(() =>
                {
                    txtimer_playing.Text = Android.Text.Format.DateUtils.FormatElapsedTime(currentP / 1000);
                });

            };

        }

        /// <summary>
        /// Key for reading a saved playback position from the instance state.
        /// </summary>
        const string VideoPositionKey = "VideoPosition";

        /// <summary>
        /// Called once the video view's surface exists, because the player can only draw onto a
        /// created surface.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // Once the surface is created, we can set it to be the display for the player.
            System.Console.WriteLine("SurfaceCreated");
            player.SetDisplay(holder);
        }
        /// <summary>
        /// Surface loss and size changes are only logged; the player keeps the display it was
        /// given.
        /// </summary>
        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            System.Console.WriteLine("SurfaceDestroyed");
        }
        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int w, int h)
        {
            System.Console.WriteLine("SurfaceChanged");
        }

        /// <summary>
        /// Runs once a second while recording. After 125 ticks the label reads 02:05. MaxAmplitude
        /// is the peak since the previous call, so the meter shows the loudest moment of the last
        /// second, divided by 100.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            seconde++;
            RunOnUiThread(() =>
            {
                txtimer_recording.Text = DateUtils.FormatElapsedTime(seconde);

                if (_recorder != null)
                {
                    monitor.Progress = _recorder.MaxAmplitude / 100;
                }
                else
                {
                    monitor.Progress = 0;
                }
            });
        }

        //un essai pour zommer
        public void zoom(ref Android.Hardware.Camera camera)
        {
            Android.Hardware.Camera.Parameters p = camera.GetParameters();

            p.Zoom = p.MaxZoom;
            if (p.IsZoomSupported)
            {
                int currentZoom = p.Zoom;
                int maxZoom = p.MaxZoom;
            }
            if (p.IsZoomSupported)
            {
                int currentZoom = p.Zoom;
                int maxZoom = p.MaxZoom;
            }
        }
        #endregion


    }
}
