/*
 * Records a dictation as a series of numbered audio segment files in a per-client folder, lets the
 * user take photos whose file names carry the recorder's elapsed time, and plays the recording
 * back while showing the photo that matches the current second. OnCreate only asks for a client
 * name; the dialog's OK handler creates the folder, finds the views, wires the buttons and timers,
 * and starts the first recording through Start. Recording and playback share the fields path,
 * fname, audiourl, index_temp, imagePaths and ZimagePaths. The fromPlaying and fromRecording flags
 * decide whether a button press toggles the current mode or switches modes. Switching from
 * playback back to recording can overwrite or shift the rest of the audio and photos. Stop and
 * Back hand the segments to AVideoMerge.mergeMediaFiles for one file named after the folder, then
 * tidy up the photos.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Provider;
using Java.IO;
using Environment = Android.OS.Environment;
using Android.Net;
using Android.Graphics;
using System.Collections.Generic;
using Android.Media;
using System.Timers;
using Android.Content.PM;
using System.Threading.Tasks;
using Android.Support.V7.App;
using Firebase.Crash;
using Plugin.Connectivity;
using Velrenia.Helper;

namespace Velrenia
{
    /// <summary>
    /// Locking the orientation to portrait means a rotation does not recreate the activity, so the
    /// recording state held in fields is not lost that way.
    /// </summary>
    [Activity(Label = "Ma Dactylo", Icon = "@drawable/ic_launcher", Theme = "@style/MyTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TakePhotoActivity : AppCompatActivity
    {
        /// <summary>
        /// Shows the recorder level; Timer_Elapsed sets it once per second from MaxAmplitude
        /// divided by 100.
        /// </summary>
        Android.Widget.ProgressBar monitor;

        Utils utils;

        private Adapters.ImageAdapter adapter;
        Android.Widget.GridView gridView;

        /// <summary>
        /// Photo paths in time order; IndexOnTime relies on this order because it stops at the
        /// first photo later than the time it is asked for.
        /// </summary>
        private List<string> imagePaths = new List<string>();
        /// <summary>
        /// Computed in InitilizeGridLayout and passed to the grid adapter.
        /// </summary>
        int columnWidth;

        /// <summary>
        /// Time stamp, in "hh mm ss" form, of the photo being taken; it becomes part of that
        /// photo's file name.
        /// </summary>
        string pointDuree;

        Source sour = new Source();

        MediaRecorder _recorder;

        ImageButton _recording_play_pause_button;
        ImageButton _player_play_pause_button;
        ImageButton _shoot, _stop;

        /// <summary>
        /// Static, so these values are shared by every instance of this activity; path is always
        /// defaultpath + "/" + fname.
        /// </summary>
        static string path;
        static string fname;
        static string clientname;
        static string audiourl;
        static string imageurl;
        TextView txtTimer_recording, txtTimer_playing;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handlers
        /// send their UI updates through RunOnUiThread.
        /// </summary>
        Timer timer_recorder, timer_player;
        /// <summary>
        /// Lengths in milliseconds: lastaudiolength is taken before a "Décaler" split and
        /// newaudiolength after the next merge. seconde is the recording counter, in seconds, shown
        /// by Timer_Elapsed.
        /// </summary>
        int lastaudiolength, newaudiolength, seconde;

        /// <summary>
        /// Number of the current audio segment; photos also take it as their name prefix.
        /// RecordorPause raises it before each new recording, so the first segment written is
        /// 1.3gpp, not 0.3gpp.
        /// </summary>
        int index_temp = 0;

        /// <summary>
        /// fromPlaying is set by the playback button and fromRecording by the record button. A
        /// press of either button checks the other flag to know whether it is switching modes or
        /// only toggling.
        /// </summary>
        bool paused; bool stopped; bool isRecording; bool fromPlaying, fromRecording;

        string defaultpath;

        ImageView _imageView;

        RelativeLayout _layoutcompteur;
        RelativeLayout LoadingLayout;

        /// <summary>
        /// Photos that lie after a "Décaler" split point. They wait here until the next merge
        /// shifts their times by the length of the inserted recording, and the list is then
        /// cleared.
        /// </summary>
        List<string> ZimagePaths = new List<string>();

        /// <summary>
        /// Bundle key read on restore; without a saved bundle the starting position is 0.
        /// </summary>
        const string VideoPositionKey = "VideoPosition";
        int startingPosition;

        SeekBar VideoProgressBar;
        MediaPlayer player;
        /// <summary>
        /// Player position and duration in milliseconds, refreshed on each playback tick; currentP
        /// is the split point used when the user goes back to recording.
        /// </summary>
        int currentP, maxDu;
        LinearLayout layout_seekbar;
        ImageView imageView;
        TextView txtimerlength;

        Android.App.ProgressDialog progress;
        Android.App.AlertDialog _dialog;

        /// <summary>
        /// Colours passed to Utils.enable and Utils.disable to mark each button's state.
        /// </summary>
        Android.Graphics.Color rouge = Android.Graphics.Color.Red;
        Android.Graphics.Color gris = Android.Graphics.Color.DarkGray;
        Android.Graphics.Color vert = Android.Graphics.Color.YellowGreen;
        Android.Graphics.Color blanc = Android.Graphics.Color.White;


        /// <summary>
        /// Does nothing unless _dialog has been assigned.
        /// </summary>
        void CloseDialog()
        {
            if (_dialog != null)
            {
                _dialog.Dismiss();
            }



        }
        
        /// <summary>
        /// Only sets the layout and shows a client-name dialog that cannot be dismissed. All view
        /// lookups, handlers and timers are set up inside its OK handler, so those fields stay null
        /// until the user confirms, while "Annuler" leaves through utils.Home.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);  // empêche la mise en veille su android

            SetContentView(Resource.Layout.Take_Photo_Layout);  // initialisation du layout 

            Intent.GetStringExtra("nom_client");

            utils = new Utils(this);     // initialisation de l'objet utiles

            // Root under which each dictation gets its own folder.
            defaultpath = sour.Device(this); // chemin par default


            // initialisation des paramètres du projets

            paused = false;
            stopped = false;
            isRecording = false;



            // Single-line field without suggestions, which becomes both the client name and the
            // start of the folder name.
            Android.Widget.EditText et = new Android.Widget.EditText(this);
            et.SetMaxLines(1);
            et.SetRawInputType(Android.Text.InputTypes.TextFlagNoSuggestions);
            Android.Support.V7.App.AlertDialog.Builder dialogs = new Android.Support.V7.App.AlertDialog.Builder(this);
            dialogs.SetTitle("Nom du client:");
            dialogs.SetView(et);
            dialogs.SetPositiveButton("OK", (senderAlert, args) =>
            {

                // The logged value read here is captured by the stop handler, which uses it to
                // decide between opening the upload screen and the login screen.
                ISharedPreferences prefs = this.GetSharedPreferences("userPrefs", FileCreationMode.Private); // récupération du shared prefer

                bool logged = prefs.GetBoolean("loged", false); // valeur par default de la varialble logged


                clientname = et.Text;
                // The name text is followed by day, month, year, hour, minute and second,
                // separated by spaces and not zero-padded, so two sessions for the same client
                // only clash within the same second.
                fname = et.Text + " " + DateTime.Now.Day + " " + DateTime.Now.Month + " " + DateTime.Now.Year + " "
                + DateTime.Now.Hour + " " + DateTime.Now.Minute + " " + DateTime.Now.Second; //nom du dossier de stockage

                path = defaultpath + "/" + fname;

                Directory.CreateDirectory(path); // création du dossier en local
                // This first value names segment 0; RecordorPause raises index_temp before
                // recording, so the file actually written is 1.3gpp.
                audiourl = path + "/" + index_temp + ".3gpp";


                //////////////////////// CHRONOMETRE  ///////////////////////////////////

                timer_recorder = new System.Timers.Timer();
                // One tick per second; each tick adds one to seconde. RecordorPause starts and
                // stops this timer together with the recorder.
                timer_recorder.Interval = 1000;
                timer_recorder.Elapsed += Timer_Elapsed;

                /////////////////////////// INITIALISATION DE L'AFFICHAGE ////////////////////////

                monitor = FindViewById<ProgressBar>(Resource.Id.monitorAmp);
                // Only the record button starts enabled; stop, playback and shoot are enabled
                // later as the state changes.
                monitor.Progress = 1;

                layout_seekbar = FindViewById<LinearLayout>(Resource.Id.layout_seekbar);
                // The seek bar and the large image belong to playback and stay hidden while
                // recording.
                layout_seekbar.Visibility = Android.Views.ViewStates.Invisible;
                gridView = FindViewById<Android.Widget.GridView>(Resource.Id.grid_view);
                imageView = FindViewById<ImageView>(Resource.Id.imageView1);
                _layoutcompteur = FindViewById<RelativeLayout>(Resource.Id.layoutcompteur);
                imageView.Visibility = Android.Views.ViewStates.Invisible;
                VideoProgressBar = FindViewById<SeekBar>(Resource.Id.VideoProgressBar);
                startingPosition = (bundle != null) ? bundle.GetInt(VideoPositionKey) : 0;
                LoadingLayout = FindViewById<RelativeLayout>(Resource.Id.loadingLayout);
                LoadingLayout.Visibility = Android.Views.ViewStates.Invisible;




                txtTimer_recording = FindViewById<Android.Widget.TextView>(Resource.Id.Recordingtimerdisplay);



                _recording_play_pause_button = FindViewById<ImageButton>(Resource.Id.recording_play_pause_button);
                _stop = FindViewById<ImageButton>(Resource.Id.recording_stop_button);
                _player_play_pause_button = FindViewById<ImageButton>(Resource.Id.player_play_pause_button);
                _shoot = FindViewById<ImageButton>(Resource.Id.recording_shoot_button);



                Utils.disable(_stop, gris);
                Utils.disable(_player_play_pause_button, gris);
                Utils.enable(_recording_play_pause_button, rouge);

                Utils.disable(_shoot, gris);


                // fromPlaying is still false here, so Start goes straight to RecordorPause, and
                // recording begins as soon as the name is confirmed.
                Start();
                // Does the same work as Start, but also shows the loading layout and disposes the
                // playback timer while leaving playback.
                _recording_play_pause_button.Click += (c, e) =>
                {

                    Utils.enable(_shoot, blanc);


                    fromRecording = true;
                    // Coming from playback: audiourl holds the whole recording, and the playback
                    // position currentP becomes the split point.
                    if (fromPlaying)
                    {
                        //  il a play dans l'ecoute 

                        _player_play_pause_button.SetImageResource(Resource.Drawable.blueplaybtnx100);
                        imageView.Visibility = Android.Views.ViewStates.Invisible;
                        gridView.Visibility = Android.Views.ViewStates.Visible;
                        layout_seekbar.Visibility = Android.Views.ViewStates.Invisible;
                        _layoutcompteur.Visibility = Android.Views.ViewStates.Visible;
                        // Position and duration are read before Release because a released player
                        // can no longer be queried.
                        int currentpositionmedia = player.CurrentPosition;
                        int durationmedia = player.Duration;
                        player.Release();
                        timer_player.Dispose();



                        // During playback index_temp names the file that was played, either the
                        // merged file or the single segment, so this points back at it.
                        audiourl = path + "/" + index_temp + ".3gpp";

                        // fonction permettant de récupérer la duration à partir du curseur actuel
                        seconde = currentP / 1000;


                        string valeurchoix = Android.Text.Format.DateUtils.FormatElapsedTime(currentP / 1000);


                        // Index of the last photo at or before the split time, or -1 if there is
                        // none; photos from index + 1 onwards lie after the split.
                        int indicimagesup = IndexOnTime(valeurchoix);

                        // Next free segment number. The head of the recording is trimmed into it
                        // and index_temp++ makes it current, so RecordorPause then records into
                        // the number after it. For example, index_temp 3 gives a head in 4.3gpp
                        // and new audio in 5.3gpp.
                        int temporindex = index_temp + 1;



                        LoadingLayout.Visibility = Android.Views.ViewStates.Visible;

                        // If playback ran to the end, nothing follows the split point, so
                        // recording simply adds a new segment.
                        if (currentpositionmedia != durationmedia)
                        {

                            _player_play_pause_button.SetImageResource(Resource.Drawable.blueplaybtnx100);


                            var optionsBuilder = new Android.App.AlertDialog.Builder(this);
                            optionsBuilder.SetTitle("Options");
                            optionsBuilder.SetMessage("Que voulez-vous faire avec la suite de l'enregistrement?");
                            // "Ecraser" keeps the audio from 0 to currentP, deletes the full file
                            // and every photo after the split, and records from there.
                            optionsBuilder.SetPositiveButton("Ecraser", (se, aa) =>
                            {


                                CloseDialog();
                                Android.App.ProgressDialog progressDialog = Android.App.ProgressDialog.Show(this, "Veuillez patienter...", "Préparation...", true);
                                 AVideoMerge.startTrim(audiourl, path + "/" + temporindex + ".3gpp", 0, currentP);
                                utils.supprimer(audiourl);
                                int z = indicimagesup + 1;
                                for (int i = z; i < imagePaths.Count; i++)
                                {
                                    utils.supprimer(imagePaths[i]);
                                }
                                // When z equals the count nothing is removed; this happens when
                                // the last photo is at or before the split.
                                imagePaths.RemoveRange(z, imagePaths.Count - z);


                                index_temp++;


                                // The progress dialog is dismissed after the trim and the
                                // deletions are done.
                                RunOnUiThread(() => {
                                progressDialog.Dismiss();
                            });
                                RecordorPause();


                                LoadingLayout.Visibility = Android.Views.ViewStates.Invisible;

                            });
                            // "Décaler" keeps both halves: the head becomes the next segment and
                            // the tail is saved as z.3gpp. Photos after the split move to
                            // ZimagePaths, so the new recording is inserted between the two
                            // halves.
                            optionsBuilder.SetNegativeButton("Décaler", (ses, aaa) =>
                            {

                                // The full length before cutting. After the next merge, merged
                                // length minus this is the time inserted; for example, 120000 ms
                                // before and 150000 ms after gives a 30000 ms shift.
                                lastaudiolength = utils.duratioMillis(audiourl);

                                AVideoMerge.startTrim(audiourl, path + "/" + temporindex + ".3gpp", 0, currentP);
                                // Tail from the split point to the end, in milliseconds as
                                // reported by the player.
                                AVideoMerge.startTrim(audiourl, path + "/z.3gpp", currentP, durationmedia);
                                int z = indicimagesup + 1;
                                for (int i = z; i < imagePaths.Count; i++)
                                {
                                    ZimagePaths.Add(imagePaths[i]);
                                }
                                // The returned list replaces ZimagePaths; the prefix given is path
                                // + "/z".
                                ZimagePaths = utils.renomerALLimages(ZimagePaths, path + "/z");


                                imagePaths.RemoveRange(z, imagePaths.Count - z);


                                utils.supprimer(audiourl);



                                index_temp++;



                                RecordorPause();
                                LoadingLayout.Visibility = Android.Views.ViewStates.Invisible;

                            }).SetCancelable(false).Show();
                        }
                        else
                        {
                            RecordorPause();
                            LoadingLayout.Visibility = Android.Views.ViewStates.Invisible;
                        }
                    }
                    else
                    {

                        RecordorPause();


                    }
                    // Cleared so that the next record press only toggles record and pause.
                    fromPlaying = false;
                };
                // Ends the session. It disables every button, disposes both timers and stops the
                // recorder. The continuation then merges, shifts and renames the files and offers
                // the upload.
                _stop.Click += delegate (object c, EventArgs e)
                {
                    LoadingLayout.BringToFront();
                LoadingLayout.Visibility = Android.Views.ViewStates.Visible;

                stopped = true;
                    Utils.disable(_stop, vert);
                    Utils.disable(_player_play_pause_button, gris);
                    Utils.disable(_recording_play_pause_button, gris);


                    // Nulling the timers also makes the seek bar handlers return early from now
                    // on.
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


                    // _recorder is non-null only while recording, because RecordorPause nulls it
                    // on pause.
                    if (_recorder != null)
                    {
                        _recorder.Stop();
                        _recorder.Release();
                    }



                    // The continuation runs on the UI thread after this click handler has
                    // returned, which lets it change views and show dialogs.
                    Task.Factory.StartNew(() =>
                    {
                    }).ContinueWith(task =>
                    {

                        string[] mergeFiles;
                        // The list is taken before the merge, so the merged output created below
                        // is not in it and is not deleted by the loop further down.
                        mergeFiles = Utils.All_Audio(defaultpath + "/" + fname);
                        // This output is the file later sent to the upload screen as path_son.
                        AVideoMerge.mergeMediaFiles(true, mergeFiles, path + "/" + fname + ".3gpp");

                        // début du traitement localement des images


                        newaudiolength = utils.duratioMillis(path + "/" + fname + ".3gpp"); // on prend le temps de l'audiorecord
                        // A shift in milliseconds; the division by 1000 below truncates it, so
                        // 30999 ms becomes 30 s.
                        int totaldecaleOfimage = newaudiolength - lastaudiolength;

                        // Non-empty only if "Décaler" was chosen since the last merge.
                        if (ZimagePaths.Count > 0)
                        {
                            utils.decalerZImage(ZimagePaths.ToArray(), totaldecaleOfimage / 1000, path + "/" + fname);
                            ZimagePaths.Clear();
                        }

                        foreach (string file in mergeFiles)
                        {
                            utils.supprimer(file);
                        }



                        // Photos take the folder name as their new prefix, matching the merged
                        // audio file.
                        imagePaths = utils.renomerALLimages(imagePaths, path + "/" + fname);




                        LoadingLayout.Visibility = Android.Views.ViewStates.Invisible;

                        // The upload is offered only when a network is available; otherwise the
                        // app goes straight home.
                        if (CrossConnectivity.Current.IsConnected)

                        {
                            // The negative button "Maintenant" uploads and the positive "Plus
                            // tard" goes home.
                            var alert_upload_confirm = new Android.App.AlertDialog.Builder(this).SetMessage("Uploader votre dictée?").SetNegativeButton("Maintenant", (sen, ars) =>
                            { if (logged == true)
                                {
                                    var uploadActivity = new Intent(this, typeof(Activities.UploadActivity));
                                    uploadActivity.PutExtra("client", clientname);
                                    uploadActivity.PutExtra("path_dossier", defaultpath + "/" + fname); // envoit du chemin du dossier vers une autre activié
                                    uploadActivity.PutExtra("path_son", defaultpath + "/" + fname + "/" + fname + ".3gpp"); // envoit du chemin du dossier vers une autre activié
                                    uploadActivity.PutExtra("dossier_upload", fname);
                                    StartActivity(uploadActivity);

                                }
                                else
                                {
                                    Android.Widget.Toast.MakeText(this, "Vous devez vous identifier d'abord.", ToastLength.Long).Show();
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


                _player_play_pause_button.Click += (object c, EventArgs e) =>
                {
                    try
                    {



                        // Photos are disabled during playback, because their time stamps come from
                        // the recording counter.
                        Utils.disable(_shoot, gris);
                        fromPlaying = true;
                        // First press after recording: build a player for the recorded audio.
                        // Later presses only pause or resume it.
                        if (fromRecording)
                        {
                            if (_recorder != null)
                            {
                                _recorder.Stop();
                                _recorder.Release();
                            }



                            string[] mergeFiles;
                            mergeFiles = Utils.All_Audio(defaultpath + "/" + fname);


                            // With several segments, they are merged into the next number and
                            // deleted, so the merged file becomes the only segment. For example,
                            // segments 1 to 3 become 4.3gpp, and the next recording goes to 5. A
                            // single segment is played as it is.
                            if (mergeFiles.Length > 1)
                            {
                                index_temp++;
                                audiourl = path + "/" + index_temp + ".3gpp";
                                AVideoMerge.mergeMediaFiles(true, mergeFiles, audiourl);

                                // début du traitement localement des images
                                newaudiolength = utils.duratioMillis(audiourl); // on prend le temps de l'audiorecord
                                int totaldecaleOfimage = newaudiolength - lastaudiolength;
                                if (ZimagePaths.Count > 0)
                                {
                                    // Moved photos are shifted using the merged length, then take
                                    // the new segment number as their prefix.
                                    utils.decalerZImage(ZimagePaths.ToArray(), totaldecaleOfimage / 1000, path + "/" + index_temp);
                                    ZimagePaths.Clear();
                                }

                                foreach (string file in mergeFiles)
                                {
                                    utils.supprimer(file);
                                }

                                imagePaths = utils.renomerALLimages(imagePaths, path + "/" + index_temp);
                                // The list is then reloaded from the folder, so it reflects the
                                // files as they are on disk after the renaming.
                                imagePaths = Utils.All_Image_list(defaultpath + "/" + fname);

                            }

                            txtTimer_playing = FindViewById<Android.Widget.TextView>(Resource.Id.Playingtimerdisplay);

                            txtimerlength = FindViewById<Android.Widget.TextView>(Resource.Id.Timerlength);
                            // Total length of the file that is about to play.
                            txtimerlength.Text = utils.Duration(audiourl);

                            player = new MediaPlayer();
                            player.Stop();


                            gridView.Visibility = Android.Views.ViewStates.Invisible;
                            _layoutcompteur.Visibility = Android.Views.ViewStates.Invisible;

                            // envoit dnas l'activité lecture media
                            imageView.Visibility = Android.Views.ViewStates.Visible;
                            layout_seekbar.Visibility = Android.Views.ViewStates.Visible;
                            startingPosition = (bundle != null) ? bundle.GetInt(VideoPositionKey) : 0;

                            VideoProgressBar.StartTrackingTouch += (object sender, SeekBar.StartTrackingTouchEventArgs w) =>
                            {
                                // The timer is paused while dragging so its tick does not
                                // overwrite the thumb position. On release the player seeks to the
                                // chosen millisecond.
                                // After stop, the timer is gone and the bar no longer moves the player.
                                if (timer_player == null) return;
                                timer_player.Enabled = false;
                            };

                            // The bar's maximum is the duration in milliseconds, so Progress can
                            // be passed straight to SeekTo.
                            VideoProgressBar.StopTrackingTouch += (object sender, SeekBar.StopTrackingTouchEventArgs ae) =>
                            {
                                if (timer_player == null) return;
                                timer_player.Enabled = true;
                                player.SeekTo(ae.SeekBar.Progress);
                            };
                            StartMedia(audiourl); // le player qui execute le media
                        }
                        // The first entry into playback starts once the player is prepared; later
                        // taps only toggle pause and resume on the same player.
                        else
                        {
                            PlayorPauseMedia(ref player);
                        }




                        // Cleared so that later playback taps only pause and resume.
                        fromRecording = false;
                    }
                    catch (Exception ex)
                    {

                        // The exception is reported and the UI is left as it was when the
                        // exception was thrown.
                        FirebaseCrash.Report(ex);
                        FirebaseCrash.Log(ex.Message);
                        
                    }
                };




                // The shoot button is wired only when some app can handle the image-capture
                // intent.
                if (IsThereAnAppToTakePictures())
                {

                    _shoot.Click += TakeAPicture;

                }

            });

            dialogs.SetNegativeButton("Annuler", (senderAlert, args) => {
                
                utils.Home();
               
            });

            // Neither the back key nor a touch outside closes the dialog, so the user must choose
            // OK or Annuler.
            Android.Support.V7.App.AlertDialog dia = dialogs.Create();
            dia.SetCanceledOnTouchOutside(false);
            dia.SetCancelable(false);
            dia.Show();


        }

        /// <summary>
        /// Runs whatever the request or result code, so the grid is rebuilt from the folder after
        /// any return from the camera, even a cancelled one.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            InitilizeGridLayout();
            imagePaths = Utils.All_Image_list(defaultpath + "/" + fname);
            adapter = new Adapters.ImageAdapter(this, imagePaths, columnWidth);
            gridView.Adapter = adapter;
            System.GC.Collect();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_recorder != null)
            {
                _recorder.Release();
                _recorder.Dispose();
                _recorder = null;
            }
            player?.Release();
           


        }
        /// <summary>
        /// Creates a folder under the public Pictures directory, unless it already exists, and
        /// keeps it in App._dir.
        /// </summary>
        private void CreateDirectoryForPictures()
        {

            Source s = new Source();
            s.Device(this);
            App._dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "VELRENIA");
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }


        }
        /// <summary>
        /// True when at least one activity can answer the image-capture intent.
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            System.Collections.Generic.IList<ResolveInfo> availableActivities =
                this.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        /// <summary>
        /// Reads the recording counter at the moment of the tap and builds the photo path from it.
        /// It then asks the camera app to write the photo there, and OnActivityResult refreshes the
        /// grid afterwards.
        /// </summary>
        void TakeAPicture(object sender, EventArgs eventArgs)
        {
            Source s = new Source();
            s.Device(this);
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            pointDuree = txtTimer_recording.Text;
            // The recorder's displayed time, e.g. "01:25", becomes "01 25" and then "00 01 25".
            // Colons are not used in the file name, and IndexOnTime turns the spaces back into
            // colons when it parses the name.
            pointDuree = pointDuree.Replace(':', ' ');
            // A display of an hour or more, such as "1:02:03", already has three parts and is left
            // as it is.
            if (pointDuree.Split(' ').Length == 2)
            {
                pointDuree = "00 " + pointDuree;
            }
            // The name is "<segment index>-<hh mm ss>.jpg", so IndexOnTime can recover both the time
            // and the order of each photo from its path.
            imageurl = path + "/" + index_temp + "-" + pointDuree + ".jpg";
            // ExtraOutput makes the camera app write the full-size photo to this path.
            App._file = new Java.IO.File(imageurl);
            intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(App._file));
            StartActivityForResult(intent, 0);
        }

        /// <summary>
        /// Runs on a timer thread, so seconde is counted there and only the view updates are sent
        /// to the UI thread.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            seconde++;
            RunOnUiThread(() =>
            {
                txtTimer_recording.Text = Android.Text.Format.DateUtils.FormatElapsedTime(seconde);
                if (_recorder != null)
                {
                    // MaxAmplitude reports the peak since the previous call, so each tick shows
                    // the loudest level of the last second, divided by 100.
                    monitor.Progress = _recorder.MaxAmplitude / 100;

                }
                else
                {
                    monitor.Progress = 0;
                }
            });
        }

        protected override void OnPause()
        {
            base.OnPause();
        }


        /// <summary>
        /// Sizes the photo grid to fill the screen width with equal padding.
        /// </summary>
        private void InitilizeGridLayout()
        {
            float padding = TypedValue.ApplyDimension(ComplexUnitType.Dip, Velrenia.Helper.AppConstant.GRID_PADDING, Resources.DisplayMetrics);

            // N columns need N + 1 paddings: one on each side and one between each pair of
            // columns. For example, a 1080 px screen with 3 columns and 24 px padding gives (1080
            // - 96) / 3 = 328 px.
            columnWidth = (int)((utils.getScreenWidth() - ((Velrenia.Helper.AppConstant.NUM_OF_COLUMNS + 1) * padding)) / Velrenia.Helper.AppConstant.NUM_OF_COLUMNS);

            gridView.SetNumColumns(Velrenia.Helper.AppConstant.NUM_OF_COLUMNS);
            gridView.SetColumnWidth(columnWidth);
            gridView.StretchMode = StretchMode.NoStretch;
            gridView.SetPadding((int)padding, (int)padding, (int)padding, (int)padding);
            gridView.SetHorizontalSpacing((int)padding);
            gridView.SetVerticalSpacing((int)padding);
        }
        /// <summary>
        /// If the session is still open, it runs the same finalisation as the stop button, but on
        /// the spot and without the upload prompt, and then goes home. Once stopped, it only goes
        /// home.
        /// </summary>
        public override void OnBackPressed()
        {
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


                string[] mergeFiles;
                mergeFiles = Utils.All_Audio(defaultpath + "/" + fname);
                AVideoMerge.mergeMediaFiles(true, mergeFiles, path + "/" + fname + ".3gpp");

                // début du traitement localement des images

                newaudiolength = utils.duratioMillis(path + "/" + fname + ".3gpp"); // on prend le temps de l'audiorecord
                int totaldecaleOfimage = newaudiolength - lastaudiolength;
                if (ZimagePaths.Count > 0)
                {
                    utils.decalerZImage(ZimagePaths.ToArray(), totaldecaleOfimage / 1000, path + "/" + fname);
                    ZimagePaths.Clear();
                }

                foreach (string file in mergeFiles)
                {
                    utils.supprimer(file);
                }



                imagePaths = utils.renomerALLimages(imagePaths, path + "/" + fname);
                utils.Home();
            }
            else
            {
                utils.Home();
            }
        }



        /// <summary>
        /// Toggles recording. Pausing closes the current segment file and stops the counter.
        /// Starting or resuming always opens a new numbered segment, so each record and pause cycle
        /// leaves one file.
        /// </summary>
        public void RecordorPause()
        {


            if (isRecording) // le bouton record est déjà active alors il a cliqué sur pause
            {
               
                _recording_play_pause_button.SetImageResource(Resource.Drawable.redrecbtnx100);
                Utils.enable(_stop, blanc);
                Utils.enable(_player_play_pause_button, blanc);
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



            else  // il n'a pas enregistré encore
            {
                _recording_play_pause_button.SetImageResource(Resource.Drawable.blackpausebtnx100);
                if (paused)
                {
                    paused = false;
                }

                stopped = false;

                paused = false;
                // Playback stays disabled while the microphone is recording.
                Utils.disable(_player_play_pause_button, gris);
                Utils.enable(_stop, blanc);
                index_temp++;
                audiourl = path + "/" + index_temp + ".3gpp";

                // MediaRecorder requires this order: source, then format, encoder and output file,
                // then Prepare and Start. Calling these out of order raises an
                // IllegalStateException.
                _recorder = new MediaRecorder();
                _recorder.SetAudioSource(AudioSource.Mic);
                _recorder.SetOutputFormat(OutputFormat.ThreeGpp);
                _recorder.SetAudioEncoder(AudioEncoder.AmrNb);
                _recorder.SetOutputFile(audiourl);
                _recorder.Prepare();
                _recorder.Start();
                timer_recorder.Start();
                isRecording = true;
            }

        }

        /// <summary>
        /// Toggles the player and sets the button icon to show the next action.
        /// </summary>
        public void PlayorPauseMedia(ref MediaPlayer player)
        {

            if (player.IsPlaying == true)
            {
                player.Pause();

                _player_play_pause_button.SetImageResource(Resource.Drawable.blueplaybtnx100);
            }
            else
            {
                player.Start();
                _player_play_pause_button.SetImageResource(Resource.Drawable.blackpausebtnx100);
            }

        }




        /// <summary>
        ///  procedure qui met à jour la progress bar en affichant les photo correspondant à la time en cours
        /// et met à jour le compteur
        /// 
        /// </summary>
        public void UpdateProcessBar()
        {

            // Each call creates a new one-second timer that moves the seek bar, the playback
            // counter and the shown photo with the player position.
            timer_player = new System.Timers.Timer();
            timer_player.Interval = 1000;

            timer_player.Enabled = true;

            timer_player.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                currentP = player.CurrentPosition;
                maxDu = player.Duration;
                VideoProgressBar.Progress = currentP;
                VideoProgressBar.Max = maxDu;

                RunOnUiThread(() =>
                {
                    // Gives "mm:ss" under an hour and "h:mm:ss" from an hour on; IndexOnTime
                    // accepts both.
                    string temps = Android.Text.Format.DateUtils.FormatElapsedTime(currentP / 1000);
                    txtTimer_playing.Text = temps;

                    ImageOnTime(temps);

                });

            };


        }

        /// <summary>
        /// With no photo at or before the time, the placeholder frame is shown. Otherwise the
        /// matching photo is decoded at a reduced size.
        /// </summary>
        public void ImageOnTime(string text)
        {

            int indicimage = IndexOnTime(text);

            if (indicimage < 0)
            {
                imageView.SetImageResource(Resource.Drawable.cadre1);


            }
            else
            {

                Bitmap s = decodeFile(imagePaths[indicimage], 120, 120);
                imageView.SetImageBitmap(s);


            }


        }

        /// <summary>
        /// Returns the index of the photo shown at a given time. The time is read from each file
        /// name after its last '-'. For example, "3-00 01 25.jpg" gives "00:01:25". With photos at
        /// 00:10 and 00:40, "00:25" gives 0, "00:05" gives -1 and "01:00" gives 1. An empty list
        /// gives -1.
        /// </summary>
        public int IndexOnTime(string text)
        {
            string[] parties;
            string temptime;
            // IndexOnTime accepts "mm:ss" or "h:mm:ss"; a two-part time gets "00:" prepended so
            // that TimeSpan.Parse reads it as hours:minutes:seconds instead of hours:minutes.
            if (text.Split(':').Length == 2)
            {
                text = "00:" + text;

            }
            int nombrimage = imagePaths.Count;
            for (int z = 0; z < nombrimage; z++)
            {
                parties = imagePaths[z].Split('-');
                // Only the part after the last '-' is used, so dashes earlier in the path do not
                // matter.
                temptime = parties[parties.Length - 1].Replace(' ', ':');
                temptime = temptime.Split('.')[0];
                if (TimeSpan.Parse(temptime).TotalSeconds == TimeSpan.Parse(text).TotalSeconds)
                {
                    return z;
                }
                else if (TimeSpan.Parse(temptime).TotalSeconds > TimeSpan.Parse(text).TotalSeconds)
                {
                    return z - 1;
                }
            }

            return nombrimage - 1;
        }

        /// <summary>
        /// Points the player at the file and prepares it asynchronously. Playback starts in the
        /// Prepared handler, while the icon and the progress timer are set at once.
        /// </summary>
        public void StartMedia(string url_string)
        {
            VideoProgressBar.Max = player.Duration;
            // Reset returns the player to its idle state, which SetDataSource requires.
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

            player.Prepared += (object sender, EventArgs e) =>
            {
                player.Start();

            };
            _player_play_pause_button.SetImageResource(Resource.Drawable.blackpausebtnx100);
            UpdateProcessBar(); // actualisation de la Progressbar
        }

        /// <summary>
        /// Decodes in two passes: the first reads only the dimensions, the second decodes with a
        /// sample size. The sample size is the shorter side divided by the target. For example,
        /// 4000x3000 at 120 gives 3000 / 120 = 25.
        /// </summary>
        public static Bitmap decodeFile(String filepath, int width, int height)
        {
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(filepath, options);
            int imageheight = options.OutHeight;
            int imagewidth = options.OutWidth;
            int inSampleSize = 1;
            if (imageheight > height || imagewidth > width)
            {
                // A result below 1, such as 100 / 120 = 0 for a 200x100 image, is treated by
                // BitmapFactory as 1.
                inSampleSize = imagewidth > imageheight ? imageheight / height : imagewidth / width;
            }

            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeFile(filepath, options);
        }

        /// <summary>
        /// Starts or resumes recording from either mode. When coming from playback it offers the
        /// same "Ecraser" and "Décaler" choices as the record button, but without the loading
        /// layout. OnCreate calls it once so that recording begins right away.
        /// </summary>
        public void Start()
        {
            Utils.enable(_shoot, blanc);


            fromRecording = true;
            if (fromPlaying)
            {
                //  il a play dans l'ecoute 

                _player_play_pause_button.SetImageResource(Resource.Drawable.blueplaybtnx100);
                imageView.Visibility = Android.Views.ViewStates.Invisible;
                gridView.Visibility = Android.Views.ViewStates.Visible;
                layout_seekbar.Visibility = Android.Views.ViewStates.Invisible;
                _layoutcompteur.Visibility = Android.Views.ViewStates.Visible;
                int currentpositionmedia = player.CurrentPosition;
                int durationmedia = player.Duration;
                player.Release();



                audiourl = path + "/" + index_temp + ".3gpp";

                // fonction permettant de récupérer la duration à partir du curseur actuel
                seconde = currentP / 1000;


                string valeurchoix = Android.Text.Format.DateUtils.FormatElapsedTime(currentP / 1000);


                int indicimagesup = IndexOnTime(valeurchoix);

                int temporindex = index_temp + 1;




                // Playback that reached the end leaves nothing after the split, so no choice is
                // needed.
                if (currentpositionmedia != durationmedia)
                {

                    _player_play_pause_button.SetImageResource(Resource.Drawable.blueplaybtnx100);


                    var optionsBuilder = new Android.App.AlertDialog.Builder(this);
                    optionsBuilder.SetTitle("Options");
                    optionsBuilder.SetMessage("Que voulez-vous faire avec la suite de l'enregistrement?");
                    optionsBuilder.SetPositiveButton("Ecraser", (se, aa) =>
                    {



                         AVideoMerge.startTrim(audiourl, path + "/" + temporindex + ".3gpp", 0, currentP);
                        utils.supprimer(audiourl);
                        int z = indicimagesup + 1;
                        for (int i = z; i < imagePaths.Count; i++)
                        {
                            utils.supprimer(imagePaths[i]);
                        }
                        imagePaths.RemoveRange(z, imagePaths.Count - z);


                        index_temp++;


                        RecordorPause();

                    });
                    optionsBuilder.SetNegativeButton("Décaler", (ses, aaa) =>
                    {

                        lastaudiolength = utils.duratioMillis(audiourl);

                        AVideoMerge.startTrim(audiourl, path + "/" + temporindex + ".3gpp", 0, currentP);
                        AVideoMerge.startTrim(audiourl, path + "/z.3gpp", currentP, durationmedia);
                        int z = indicimagesup + 1;
                        for (int i = z; i < imagePaths.Count; i++)
                        {
                            ZimagePaths.Add(imagePaths[i]);
                        }
                        ZimagePaths = utils.renomerALLimages(ZimagePaths, path + "/z");


                        imagePaths.RemoveRange(z, imagePaths.Count - z);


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
            // Cleared so that the next press only toggles record and pause.
            fromPlaying = false;
        }
    }
}
