/*
 * Records a dictation as a series of numbered audio segments in a per-session folder, lets the
 * user take photos named after the recording time, and plays back the merged audio while showing
 * the photo for the current second. OnCreate creates the folder, wires the buttons and calls
 * Start, which begins the first segment at once. RecordorPause starts or pauses a segment, and
 * each resume writes a new file. The play button merges the segments; pressing record afterwards
 * can cut the audio at the playback position and either drop or shift what follows. Stop or back
 * merges everything into one file and returns home, with stop also offering an upload. Shared
 * fields such as index_temp, audiourl, imagePaths and ZimagePaths carry this state from handler to
 * handler.
 */
using System;
using Android.OS;
using Android.Widget;
using Android.Content.PM;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Java.IO;
using Android.Support.V7.App;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using System.Timers;
using Android.Media;
using Velrenia.Helper;
using Android.Support.V7.Widget;
using Android.Runtime;
using Android;
using Android.Util;
using Velrenia.Adapters;
using Android.Views;
using System.Threading.Tasks;

namespace Velrenia
{
    [Activity(Label = "TelviLia", Icon = "@drawable/ic_launcher", Theme = "@style/MyTheme", ScreenOrientation = ScreenOrientation.Landscape)]
    public class TakePhotoActivity1 : AppCompatActivity
    {
        /// <summary>
        /// Photo files of the session, expected in ascending time order because IndexOnTime scans
        /// them in sequence and stops at the first later time.
        /// </summary>
        List<string> imagePaths = new List<string>();
        ProgressBar monitor;
        Velrenia.Helper.Utils utils;
        ImageAdapter adapter;
        GridView gridView;
        int columnWidth;
        string pointDuree;
        Velrenia.Helper.Source sour = new Velrenia.Helper.Source();
        private MediaRecorder _recorder;
        private ImageButton _recording_play_pause_button, _player_play_pause_button, _shoot, _stop;
        /// <summary>
        /// Static, so these values belong to the class rather than to one activity instance; path
        /// is the session folder and audiourl is the segment or merged file currently in use.
        /// </summary>
        private static string path, fname, clientname, audiourl, imageurl;
        private TextView txtTimer_recording, txtTimer_playing;
        private TextView txtimerlength;
        private Timer timer_recorder,timer_player;
        /// <summary>
        /// Milliseconds; lastaudiolength is the full length before a "Décaler" cut, and
        /// newaudiolength is the length after merging, so their difference is the shift passed on
        /// to the set-aside photos.
        /// </summary>
        private int lastaudiolength, newaudiolength;
        /// <summary>
        /// Seconds shown on the recording counter, advanced by Timer_Elapsed and reset to the
        /// playback position when recording resumes after playback.
        /// </summary>
        int seconde = 0;
        /// <summary>
        /// Number of the latest audio file in the folder; each new segment, trim or merge uses the
        /// next value as its file name.
        /// </summary>
        int index_temp = 0;
        /// <summary>
        /// fromPlaying and fromRecording record which mode was active last, so each button knows
        /// whether it must first leave the other mode.
        /// </summary>
        bool paused, stopped, isRecording, fromPlaying,fromRecording;
        /// <summary>
        /// Photos that followed a "Décaler" cut, set aside under a "z" prefix until the next merge
        /// tells how far they must be shifted.
        /// </summary>
        List<string> ZimagePaths = new List<string>();
        Color rouge = Color.Red;
        Color gris = Color.DarkGray;
        Color vert = Color.YellowGreen;
        Color blanc = Color.White;
        String defaultpath;
        ImageView _imageView;
        RelativeLayout _layoutcompteur;
        RelativeLayout loadingLayout;
        const string VideoPositionKey = "VideoPosition";
        int startingPosition = 0;
        SeekBar VideoProgressBar;
        MediaPlayer player;
        /// <summary>
        /// Playback position and duration in milliseconds, refreshed each second by the playback
        /// timer; currentP is also the cut point used when recording resumes.
        /// </summary>
        int currentP, maxDu;
        LinearLayout layout_seekbar;
        private void CloseDialog()
        {
            // The dialog is only dismissed if one has been assigned.
            if (_dialog != null)
                _dialog.Dismiss();
        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);           
            this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            SetContentView(Resource.Layout.activity_image1);
            // With no "nom_client" extra, "Sans nom" becomes the client name and the start of the
            // folder name.
            string nomclient= Intent.GetStringExtra("nom_client")??"Sans nom";
            utils = new Velrenia.Helper.Utils(this);
            defaultpath = sour.Device(this);
            paused = false;
            stopped = false;
            isRecording = false;
            ISharedPreferences pref = GetSharedPreferences("userPrefs", FileCreationMode.Private);
            bool logged = pref.GetBoolean("loged", false);
            clientname = nomclient;
            // The folder name is the client name followed by day, month, year, hour, minute and
            // second, separated by spaces and not zero-padded, so it differs for each second the
            // activity is opened.
            fname = nomclient + " " + DateTime.Now.Day + " " + DateTime.Now.Month + " " + DateTime.Now.Year + " " + DateTime.Now.Hour + " " + DateTime.Now.Minute + " " + DateTime.Now.Second;
            path = defaultpath + "/" + fname;
            System.IO.Directory.CreateDirectory(path);
            // The first segment would be 0.3gpp, but RecordorPause increments index_temp before it
            // records, so recording actually starts in 1.3gpp.
            audiourl = path + "/" + index_temp.ToString() + ".3gpp";
            timer_recorder = new Timer();
            timer_recorder.Interval = 1000;
            // System.Timers.Timer raises Elapsed on a pool thread, which is why Timer_Elapsed
            // routes its view updates through RunOnUiThread.
            timer_recorder.Elapsed += Timer_Elapsed;
            monitor = FindViewById<ProgressBar>(Resource.Id.progressBar1);
            monitor.Progress = 1;
            layout_seekbar = FindViewById<LinearLayout>(Resource.Id.layout_seekbar);
            layout_seekbar.Visibility = ViewStates.Invisible;
            gridView = FindViewById<GridView>(Resource.Id.grid_view);
            _imageView = FindViewById<ImageView>(Resource.Id.imageuploader_imageView_image);
            _layoutcompteur = FindViewById<RelativeLayout>(Resource.Id.layout_compteur);
            _imageView.Visibility = ViewStates.Invisible;
            VideoProgressBar = FindViewById<SeekBar>(Resource.Id.VideoProgressBar);
            startingPosition = bundle != null ? bundle.GetInt(VideoPositionKey) : 0;
            loadingLayout = FindViewById<RelativeLayout>(Resource.Id.loadingPanel_image);
            loadingLayout.Visibility = ViewStates.Invisible;
            txtTimer_recording = FindViewById<TextView>(Resource.Id.txttimer);
            _recording_play_pause_button = FindViewById<ImageButton>(Resource.Id.btn_record_pause);
            _stop = FindViewById<ImageButton>(Resource.Id.btn_stop);
            _player_play_pause_button = FindViewById<ImageButton>(Resource.Id.btn_play_pause);
            _shoot = FindViewById<ImageButton>(Resource.Id.btn_shoot);
            Utils.disable(_stop, gris);
            Utils.disable(_player_play_pause_button, gris);
            Utils.enable(_recording_play_pause_button, rouge);
            Utils.disable(_shoot, gris);
            // fromPlaying is still false here, so Start goes straight to RecordorPause and
            // recording begins as soon as the screen opens.
            Start();
            _recording_play_pause_button.Click += (c, e) =>
            {
                Utils.enable(_shoot, blanc);
                fromRecording = true;
                if (fromPlaying)
                {
                    _player_play_pause_button.SetImageResource(Resource.Drawable.ic_play);
                    _imageView.Visibility = ViewStates.Invisible;
                    gridView.Visibility = ViewStates.Visible;
                    layout_seekbar.Visibility = ViewStates.Invisible;
                    _layoutcompteur.Visibility = ViewStates.Visible;
                    // The position and duration are read before Release, which makes the player
                    // unusable.
                    int current = player.CurrentPosition;
                    int total = player.Duration;
                    player.Release();
                    timer_player.Dispose();
                    audiourl = path + "/" + index_temp.ToString() + ".3gpp";
                    // The counter resumes from the cut point, so photos taken next are stamped
                    // after the kept audio. For example, currentP 42500 gives seconde 42.
                    seconde = currentP / 1000;
                    String h = Android.Text.Format.DateUtils.FormatElapsedTime(currentP / 1000);
                    // Index of the last photo taken at or before the cut; photos after it belong
                    // to the part that is dropped or shifted.
                    int debindicimagesup = IndexOnTime(h);
                    // Number for the trimmed file that keeps the audio before the cut.
                    int id = index_temp + 1;
                    loadingLayout.Visibility = ViewStates.Visible;
                    // The cut choice is only offered when playback stopped before the end, that
                    // is, when there is audio after the cut.
                    if (current != total)
                    {
                        _player_play_pause_button.SetImageResource(Resource.Drawable.ic_play);
                        Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                        builder.SetTitle("Options");
                        builder.SetMessage("Que voulez-vous faire avec la suite de l'enregistrement?");
                        builder.SetPositiveButton("Ecraser", (se, aa) =>
                        {
                            CloseDialog();
                            ProgressDialog progressDialog = ProgressDialog.Show(this, "Veuillez patienter...", "Préparation...", true);
                            // Keeps 0 to currentP of the merged file as the new segment id, then
                            // deletes the merged file, so everything after the cut is lost.
                            AVideoMerge.startTrim(audiourl, path + "/" + id.ToString() + ".3gpp", 0, currentP);
                            utils.supprimer(audiourl);
                            int supp = debindicimagesup + 1;
                            // Photos whose time falls after the cut are deleted from disk and then
                            // removed from the list.
                            for (int i = supp; i < imagePaths.Count; i++)
                            {
                                utils.supprimer(imagePaths[i]);
                            }
                            imagePaths.RemoveRange(supp, imagePaths.Count - supp);
                            // Together with the increment in RecordorPause, the next segment
                            // follows the trimmed file. For example, index_temp 2 trims to 3.3gpp,
                            // becomes 3, and recording writes 4.3gpp.
                            index_temp++;
                            RunOnUiThread(() =>
                            {
                                progressDialog.Dismiss();
                            }
                            );
                            RecordorPause();
                            loadingLayout.Visibility = ViewStates.Invisible;
                        });
                        builder.SetNegativeButton("Décaler", (ses, aaa) =>
                        {
                            // The length before the cut is the baseline for the later shift,
                            // newaudiolength - lastaudiolength.
                            lastaudiolength = utils.duratioMillis(audiourl);
                            AVideoMerge.startTrim(audiourl, path + "/" + id.ToString() + ".3gpp", 0, currentP);
                            // The tail after the cut is kept in z.3gpp for the later merge, while
                            // the kept head goes to segment id.
                            AVideoMerge.startTrim(audiourl, path + "/z.3gpp", currentP, total);
                            // Photos up to and including the one shown at the cut stay in place.
                            // If IndexOnTime returned -1, supp is 0 and every photo is moved.
                            int supp = debindicimagesup + 1;
                            for (int i = supp; i < imagePaths.Count; i++)
                            {
                                ZimagePaths.Add(imagePaths[i]);
                            }
                            ZimagePaths = utils.renomerALLimages(ZimagePaths, path + "/z");
                            imagePaths.RemoveRange(supp, imagePaths.Count - supp);
                            utils.supprimer(audiourl);
                            index_temp++;
                            RecordorPause();
                            loadingLayout.Visibility = ViewStates.Invisible;
                        }).SetCancelable(false).Show();
                    }
                    else
                    {
                        RecordorPause();
                        loadingLayout.Visibility = ViewStates.Invisible;
                    }
                }
                else
                {
                    RecordorPause();
                }
                fromPlaying = false;
            };
            // Ends the session: releases timers and the recorder, then merges and tidies up the
            // files.
            _stop.Click += delegate
            {
                loadingLayout.BringToFront();
                loadingLayout.Visibility = ViewStates.Visible;
                stopped = true;
                Utils.disable(_stop, vert);
                Utils.disable(_player_play_pause_button, gris);
                Utils.disable(_recording_play_pause_button, gris);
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
                    _recorder.Release();
                }

                // The continuation is scheduled on the UI thread's context, so it runs after this
                // click handler has returned.
                Task.Factory.StartNew(() =>
                {

                }
                ).ContinueWith((Task task) =>
                {
                    // The segment list is taken before the merge, so the merged output is not
                    // among the files deleted below.
                    string[] data = Utils.All_Audio(defaultpath + "/" + fname);

                    AVideoMerge.mergeMediaFiles(true, data, path + "/" + fname + ".3gpp");
                    newaudiolength = utils.duratioMillis(path + "/" + fname + ".3gpp");
                    // The difference between the merged length and the length before a "Décaler"
                    // cut. For example, 75000 - 60000 = 15000 ms, passed on as 15 seconds.
                    int decalage = (newaudiolength - lastaudiolength);
                    if (ZimagePaths.Count > 0)
                    {
                        utils.decalerZImage(ZimagePaths.ToArray(), decalage / 1000, path + "/" + fname);
                        ZimagePaths.Clear();
                    }

                    foreach (string item in data)
                    {
                        utils.supprimer(item);
                    }
                    // Renames the photos with the final folder-name prefix so they sit beside the
                    // merged audio.
                    imagePaths = utils.renomerALLimages(imagePaths, path + "/" + fname);
                    if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                    {
                        // "Maintenant" is on the negative button and "Plus tard" on the positive
                        // one.
                        new Android.App.AlertDialog.Builder(this).SetMessage("Uploader votre dictée?").SetNegativeButton("Maintenant", (sen, ars) =>
                        {
                            // The upload screen opens only if the "loged" preference was true when
                            // the activity was created; otherwise the login screen opens.
                            if (logged)
                            {
                                Intent intent = new Intent(this, typeof(Velrenia.Activities.UploadActivity));
                                intent.PutExtra("client", clientname);
                                intent.PutExtra("path_dossier", defaultpath + "/" + fname);
                                intent.PutExtra("path_son", defaultpath + "/" + fname + "/" + fname + ".3gpp");
                                intent.PutExtra("dossier_upload", fname);
                                StartActivity(intent);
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
                    }
                    else
                    {
                        utils.Home();
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            };
            // Switches to playback; the first press after recording prepares the merged audio, and
            // later presses toggle play and pause.
            _player_play_pause_button.Click += (c, e) =>
            {
                Utils.disable(_shoot, gris);
                fromPlaying = true;
                if (fromRecording)
                {
                    if (_recorder != null)
                    {
                        _recorder.Stop();
                        _recorder.Release();
                    }
                    string[] data = Utils.All_Audio(defaultpath + "/" + fname);
                    // With more than one segment they are merged into a file with the next number,
                    // which becomes audiourl; with a single segment that file is played as it is.
                    if (data.Length > 1)
                    {
                        index_temp++;
                        audiourl = path + "/" + index_temp.ToString() + ".3gpp";
                        AVideoMerge.mergeMediaFiles(true, data, audiourl);
                        newaudiolength = utils.duratioMillis(audiourl);
                        int decalage = (newaudiolength - lastaudiolength);
                        if (ZimagePaths.Count > 0)
                        {
                            // Shifts the set-aside photos by the whole seconds that the merge
                            // added.
                            utils.decalerZImage(ZimagePaths.ToArray(), decalage / 1000, path + "/" + index_temp.ToString());
                            ZimagePaths.Clear();
                        }
                        foreach (string item in data)
                        {
                            utils.supprimer(item);
                        }
                        imagePaths = utils.renomerALLimages(imagePaths, path + "/" + index_temp.ToString());
                        // The list is reloaded from disk after renaming, so its order and names
                        // match the files that IndexOnTime parses.
                        imagePaths = Utils.All_Image_list(defaultpath + "/" + fname);
                    }
                    txtTimer_playing = FindViewById<TextView>(Resource.Id.txttimerplaying);
                    txtimerlength = FindViewById<TextView>(Resource.Id.txttimer_length);
                    // Shows the total length of the file about to be played.
                    txtimerlength.Text = utils.Duration(audiourl);
                    player = new MediaPlayer();
                    player.Stop();
                    gridView.Visibility = ViewStates.Invisible;
                    _layoutcompteur.Visibility = ViewStates.Invisible;
                    _imageView.Visibility = ViewStates.Visible;
                    layout_seekbar.Visibility = ViewStates.Visible;
                    startingPosition = bundle != null ? bundle.GetInt(VideoPositionKey) : 0;
                    // Touching the bar pauses the timer's updates; releasing it seeks the player
                    // to the chosen millisecond and resumes the updates.
                    VideoProgressBar.StartTrackingTouch += (object sender, SeekBar.StartTrackingTouchEventArgs aa) =>
                    {
                        // After stop, the timer is gone and the bar no longer moves the player.
                        if (timer_player == null) return;
                        timer_player.Enabled = false;

                    };
                    VideoProgressBar.StopTrackingTouch += (object sender, SeekBar.StopTrackingTouchEventArgs aa) =>

                 {
                     if (timer_player == null) return;
                     timer_player.Enabled = true;
                     player.SeekTo(aa.SeekBar.Progress);

                 };
                    StartMedia(audiourl);
                }
                // The first press after recording plays once the player is prepared.
                else
                {
                    PlayorPauseMedia(ref player);
                }
                fromRecording = false;
            };
            // The shoot button is wired only when some installed app handles the image capture
            // intent.
            if (IsThereAnAppToTakePictures())
            {
                _shoot.Click += TakeAPicture;
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // The grid is rebuilt from the files on disk whatever the result code is, so a photo
            // saved by the camera appears in it.
            base.OnActivityResult(requestCode, resultCode, data);
            InitilizeGridLayout();
            imagePaths = Utils.All_Image_list(defaultpath + "/" + fname);
            adapter = new ImageAdapter(this, imagePaths, columnWidth);
            gridView.SetAdapter(adapter);
            GC.Collect();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The recorder is released and cleared so that no microphone session is left open
            // after the screen is gone.
            if (_recorder != null)
            {
                _recorder.Release();
                _recorder.Dispose();
                _recorder = null;
            }
            player?.Release();
        }
        private void CreateDirectoryForPictures()
        {
            Velrenia.Helper.Source sour = new Velrenia.Helper.Source();
            sour.Device(this);
            // Creates the public Pictures/VELRENIA folder if it is missing and stores it in
            // App._dir.
            App._dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), "VELRENIA");
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
        }
        private bool IsThereAnAppToTakePictures()
        {
            Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            // MatchDefaultOnly limits the query to activities that accept the intent with the
            // default category, the ones StartActivity can launch.
            IList<ResolveInfo> availableActivities =
                PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        private void TakeAPicture(object sender, EventArgs eventArgs)
        {
            Velrenia.Helper.Source sour = new Velrenia.Helper.Source();
            sour.Device(this);
            Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            // The counter text comes from FormatElapsedTime, "MM:SS" under an hour and "H:MM:SS"
            // above, so both forms are reduced to three space-separated parts.
            pointDuree = txtTimer_recording.Text;
            // The photo name carries the recording time with spaces instead of colons. Example:
            // "01:05" becomes "00 01 05", and with index_temp 3 the file is "3-00 01 05.jpg".
            // IndexOnTime parses this form back.
            pointDuree = pointDuree.Replace(':', ' ');
            if (pointDuree.Split(' ').Length == 2)
            {
                pointDuree = "00 " + pointDuree;
            }
            imageurl = path + "/" + index_temp.ToString() + "-" + pointDuree + ".jpg";
            App._file = new Java.IO.File(imageurl);
            // The camera app writes the full-size picture to this file, and App._file holds it for
            // other code.
            intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, Android.Net.Uri.FromFile(App._file));
            // Request code 0 is not checked; OnActivityResult reloads the grid for any result.
            StartActivityForResult(intent, 0);
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // One tick per second while recording, starting from wherever seconde was left.
            seconde = seconde + 1;
            RunOnUiThread(() =>
            {
                txtTimer_recording.Text = Android.Text.Format.DateUtils.FormatElapsedTime(seconde);
                if (_recorder != null)
                    monitor.Progress = _recorder.MaxAmplitude / 100;
                else monitor.Progress = 0;
            }
            );
        }
        protected override void OnPause()
        {
            base.OnPause();
        }
        private void InitilizeGridLayout()
        {
            float padding = TypedValue.ApplyDimension(ComplexUnitType.Dip, AppConstant.GRID_PADDING, Resources.DisplayMetrics);
            // The width left after N + 1 paddings is split evenly. For example, 1280 px, 3 columns
            // and 8 px padding give (1280 - 32) / 3 = 416.
            columnWidth = (int)((utils.getScreenWidth() - ((AppConstant.NUM_OF_COLUMNS + 1) * padding)) / AppConstant.NUM_OF_COLUMNS);

            gridView.SetNumColumns(AppConstant.NUM_OF_COLUMNS);
            gridView.SetColumnWidth(columnWidth);
            gridView.StretchMode = Android.Widget.StretchMode.NoStretch;
            gridView.SetPadding((int)padding, (int)padding, (int)padding, (int)padding);
            gridView.SetHorizontalSpacing((int)padding);
            gridView.SetVerticalSpacing((int)padding);
        }
        Android.App.AlertDialog _dialog;
        public override void OnBackPressed()
        {
            // The first back press ends the session just as stop does, but it runs synchronously
            // and skips the upload prompt; once stopped, back only goes home.
            if (!stopped)
            {
                stopped = true;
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
                    _recorder.Release();
                }
                string[] data = Utils.All_Audio(defaultpath + "/" + fname);
                AVideoMerge.mergeMediaFiles(true, data, path + "/" + fname + ".3gpp");
                newaudiolength = utils.duratioMillis(path + "/" + fname + ".3gpp");
                int decalage = (newaudiolength - lastaudiolength);
                if (ZimagePaths.Count > 0)
                {
                    utils.decalerZImage(ZimagePaths.ToArray(), decalage / 1000, path + "/" + fname);
                    ZimagePaths.Clear();
                }
                foreach (string item in data)
                {
                    utils.supprimer(item);
                }
                imagePaths = utils.renomerALLimages(imagePaths, path + "/" + fname);
                utils.Home();
            }
            else
                utils.Home();

        }
        /// <summary>
        /// Toggles recording; pausing closes the current segment file, and resuming always starts a
        /// new numbered file, so a session is a list of segments merged later.
        /// </summary>
        public void RecordorPause()
        {
            if (isRecording)
            {
                _recording_play_pause_button.SetImageResource(Resource.Drawable.ic_record);
                Utils.enable(_stop, blanc);
                Utils.enable(_player_play_pause_button, blanc);
                // Stop before Release finalizes the file; _recorder is cleared so other handlers
                // can tell no recording is open.
                if (_recorder != null)
                {
                    _recorder.Stop();
                    timer_recorder.Stop();
                    _recorder.Release();
                    _recorder = null;
                }
                paused = true;
                isRecording = false;
            }
            else
            {
                _recording_play_pause_button.SetImageResource(Resource.Drawable.ic_pause);
                if (paused)
                {
                    paused = false;
                }
                stopped = false;
                paused = false;
                Utils.disable(_player_play_pause_button, gris);
                Utils.enable(_stop, blanc);
                // The new segment takes the next number. For example, after 1.3gpp a resume writes
                // 2.3gpp.
                index_temp++;
                audiourl = path + "/" + index_temp.ToString() + ".3gpp";
                _recorder = new MediaRecorder();
                // MediaRecorder requires this order: source, then output format, then encoder and
                // file, then Prepare before Start.
                _recorder.SetAudioSource(AudioSource.Mic);
                _recorder.SetOutputFormat(OutputFormat.ThreeGpp);
                _recorder.SetAudioEncoder(AudioEncoder.AmrNb);
                _recorder.SetOutputFile(audiourl);
                _recorder.Prepare();
                _recorder.Start();
                // The counter timer restarts together with the recorder, so photo names follow the
                // recorded time.
                timer_recorder.Start();
                isRecording = true;
            }
        }
        public void PlayorPauseMedia(ref MediaPlayer player)
        {
            // Toggles the player and keeps the button icon in step with its state.
            if (player.IsPlaying)
            {
                player.Pause();
                _player_play_pause_button.SetImageResource(Resource.Drawable.ic_play);
            }
            else
            {
                player.Start();
                _player_play_pause_button.SetImageResource(Resource.Drawable.ic_pause);
            }
        }
        public void UpdateProcessBar()
        {

            // A new timer is created on each call and ticks every second while playback runs.
            timer_player = new Timer();
            timer_player.Interval = 1000;
            timer_player.Enabled = true;
            timer_player.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                // currentP is refreshed here and later read by the record button as the cut point.
                currentP = player.CurrentPosition;
                maxDu = player.Duration;
                VideoProgressBar.Progress = currentP;
                VideoProgressBar.Max = maxDu;
                RunOnUiThread(() =>
                {
                    string text = Android.Text.Format.DateUtils.FormatElapsedTime(currentP / 1000);
                    txtTimer_playing.Text = text;
                    // Shows the photo that matches the displayed second of playback.
                    ImageOnTime(text);
                }
                );

            };

        }
        public void ImageOnTime(string text)
        {
            int indice = IndexOnTime(text);
            // -1 means no photo was taken at or before this time, so the camera icon is shown.
            if (indice < 0)
            {
                _imageView.SetImageResource(Resource.Drawable.ic_camera);
            }
            else
            {
                // The photo is decoded at reduced size for the preview.
                Bitmap myBitmap = decodeFile(imagePaths[indice], 120, 120);
                _imageView.SetImageBitmap(myBitmap);
            }
        }
        public int IndexOnTime(string text)
        {
            // FormatElapsedTime gives "MM:SS" under an hour, so "00:" is added in front to make it
            // parse as hours, minutes and seconds.
            if (text.Split(':').Length == 2)
            {
                text = "00:" + text;
            }
            int max = imagePaths.Count;
            for (int i = 0; i < max; i++)
            {
                // The time is the part after the last '-', without the extension. For example,
                // ".../3-00 01 05.jpg" gives "00:01:05".
                string[] info = imagePaths[i].Split('-');
                string p = info[info.Length - 1].Replace(' ', ':');
                p = p.Split('.')[0];
                if (TimeSpan.Parse(p).TotalSeconds == TimeSpan.Parse(text).TotalSeconds)
                {
                    return i;
                }
                else if (TimeSpan.Parse(p).TotalSeconds > TimeSpan.Parse(text).TotalSeconds)
                {
                    // Returns the photo just before the first one taken later. With photos at 5 s
                    // and 20 s, the time "00:12" returns 0; if the very first photo is later, the
                    // result is -1.
                    return i - 1;
                }
            }
            // When no photo is later, the last one is returned; an empty list gives -1.
            return (max - 1);
        }
        /** Starts the media player */
        public void StartMedia(string url_string)
        {
            // Reset returns the player to idle so a data source can be set again.
            VideoProgressBar.Max = player.Duration;
            player.Reset();
            try
            {
                player.SetDataSource(url_string);
                // Preparation runs asynchronously, and the Prepared handler below starts playback
                // once it completes.
                player.PrepareAsync();
            }
            catch (Exception ex)
            {
                // A failure to set or prepare the source is only shown as a toast; the rest of the
                // method still runs.
                Toast.MakeText(global::Android.App.Application.Context, (ex.InnerException ?? ex).Message, ToastLength.Long).Show();
            }
            player.Prepared += (object sender, EventArgs e) =>
            {
                player.Start();
            };
            _player_play_pause_button.SetImageResource(Resource.Drawable.ic_pause);
            // Starts the one-second timer that moves the seek bar, the time text and the photo.
            UpdateProcessBar();
        }
        public static Bitmap decodeFile(string filepath, int width, int height)
        {

            BitmapFactory.Options options = new BitmapFactory.Options();
            // The first decode reads only the image size into options, without allocating pixels.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(filepath, options);

            int imageHeight = options.OutHeight;
            int imageWidth = options.OutWidth;
            int inSampleSize = 1;
            if (imageHeight > height || imageWidth > width)
            {
                // The ratio on the shorter side sets the step. For example, 4000x3000 with 120x120
                // gives 3000 / 120 = 25, about 160x120.
                inSampleSize = (imageWidth > imageHeight) ? (imageHeight / height) : (imageWidth / width);
            }
            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;

            return BitmapFactory.DecodeFile(filepath, options);
        }
        /// <summary>
        /// Same logic as the record button handler, without the loading panel; called from
        /// OnCreate, where fromPlaying is false, so it starts recording.
        /// </summary>
        public void Start()
        {
            Utils.enable(_shoot, blanc);
            fromRecording = true;
            if (fromPlaying)
            {
                _player_play_pause_button.SetImageResource(Resource.Drawable.ic_play);
                _imageView.Visibility = ViewStates.Invisible;
                gridView.Visibility = ViewStates.Visible;
                layout_seekbar.Visibility = ViewStates.Invisible;
                _layoutcompteur.Visibility = ViewStates.Visible;
                int current = player.CurrentPosition;
                int total = player.Duration;
                player.Release();
                audiourl = path + "/" + index_temp.ToString() + ".3gpp";
                seconde = currentP / 1000;
                String h = Android.Text.Format.DateUtils.FormatElapsedTime(currentP / 1000);
                int debindicimagesup = IndexOnTime(h);
                int id = index_temp + 1;
                if (current != total)
                {
                    _player_play_pause_button.SetImageResource(Resource.Drawable.ic_play);
                    Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                    builder.SetTitle("Options");
                    builder.SetMessage("Que voulez-vous faire avec la suite de l'enregistrement?");
                    builder.SetPositiveButton("Ecraser", (se, aa) =>
                          {
                              AVideoMerge.startTrim(audiourl, path + "/" + id.ToString() + ".3gpp", 0, currentP);
                              utils.supprimer(audiourl);
                              int supp = debindicimagesup + 1;
                              for (int i = supp; i < imagePaths.Count; i++)
                              {
                                  utils.supprimer(imagePaths[i]);
                              }
                              imagePaths.RemoveRange(supp, imagePaths.Count - supp);
                              index_temp++;
                              RecordorPause();
                          });
                    builder.SetNegativeButton("Décaler", (ses, aaa) =>
                    {
                        lastaudiolength = utils.duratioMillis(audiourl);
                        AVideoMerge.startTrim(audiourl, path + "/" + id.ToString() + ".3gpp", 0, currentP);
                        AVideoMerge.startTrim(audiourl, path + "/z.3gpp", currentP, total);
                        int supp = debindicimagesup + 1;
                        for (int i = supp; i < imagePaths.Count; i++)
                        {
                            ZimagePaths.Add(imagePaths[i]);
                        }
                        ZimagePaths = utils.renomerALLimages(ZimagePaths, path + "/z");
                        imagePaths.RemoveRange(supp, imagePaths.Count - supp);
                        utils.supprimer(audiourl);
                        index_temp++;
                        RecordorPause();
                    }).Show();
                }
            }
            else
            {
                RecordorPause();
            }
            fromPlaying = false;

        }
    }
}
