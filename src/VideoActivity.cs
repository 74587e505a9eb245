/*
 * Records a client's video dictation in numbered segment files, plays back what has been recorded,
 * lets the user overwrite or shift from the playback point, and on stop merges everything into one
 * file and offers an upload. After the user types a client name, a session folder is created and
 * every button is wired inside that dialog's OK handler. Each resume of recording writes the next
 * numbered .mp4. Play first merges the segments into one higher-numbered file, and record after
 * play trims that file at the playback position. State is shared through index_temp, videourl,
 * path, the mode flags and a camera local that the handlers update by ref.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Hardware;
using System;
using System.Timers;
using Android.Preferences;
using Android.Text;
using System.IO;
using Velrenia.Helper;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using Color = Android.Graphics.Color;



namespace Velrenia
{
	[Activity(Label = "Ma Dactylo", Icon = "@drawable/ic_launcher",Theme="@style/MyTheme",
			  ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class VideoActivity : Android.App.Activity, ISurfaceHolderCallback
	{
		private Android.Widget.ProgressBar monitor;
		/// <summary>
		/// Its Device call supplies the base folder that holds every session folder.
		/// </summary>
		private Source sour=new Source();

		const string VideoPositionKey = "VideoPosition";

		int startingPosition;
		SeekBar VideoProgressBar;
		MediaPlayer player;
		/// <summary>
		/// Last playback position in ms, sampled each second by the player timer.
		/// </summary>
		int currentP ;
		int maxDu ;
		/// <summary>
		/// Playback position in ms taken when record is pressed after playing; it is the trim
		/// boundary. This and the static fields below are readable from the nested BackGroundTask.
		/// </summary>
		static int currentposition;
		static int newindex;
		LinearLayout layout_seekbar;
		TextView txtimerlength;
		TextView txtimer_playing;
		TextView txtimer_recording;
		MediaRecorder _recorder;
		ImageButton _recording_play_pause_button;
		RelativeLayout _layoutcompteur;
		RelativeLayout imagelayout;
	
		RelativeLayout loadingLayout;
		ImageButton _stop;
		ImageButton _player_play_pause_button;
		VideoView video;
		System.Timers.Timer timer_recorder;
		System.Timers.Timer timer_player;

		/// <summary>
		/// Number of the newest segment file; it starts at 0, so the first recording is 1.mp4.
		/// </summary>
		int index_temp = 0;
		/// <summary>
		/// Recording counter in seconds; it keeps running across pause and resume and is reset only
		/// when switching from playback to recording.
		/// </summary>
		int seconde = 0;

		Color rouge = Color.Red;
		Color gris = Color.DarkGray;
		Color vert = Color.YellowGreen;
		Color blanc = Color.White;

		/// <summary>
		/// Set after a recording pause has released the camera, so the next resume must reopen it.
		/// </summary>
		bool paused;
		bool stopped;
		bool isRecording;
		/// <summary>
		/// Each click handler sets its own flag and clears the other; the pair decides whether to
		/// merge before playing or to trim before recording.
		/// </summary>
		bool fromRecording;
		bool fromPlaying;

		static string fname;
		static string clientname;
		static string path;
		static string videourl;
		static string defaultpath;


		Helper.Utils utils;
		public SeekBar zoomSeekbar;
		AlertDialog _dialog;

		/// <summary>
		/// The options dialog is not cancelable, so its buttons close it through this.
		/// </summary>
		void CloseDialog()
		{

			if (_dialog != null)
			{
				_dialog.Dismiss();
			}

		}
		/// <summary>
		/// All setup that depends on the session folder happens inside the OK handler, so nothing
		/// can be recorded before a client name is given.
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Main_video);
			utils = new Velrenia.Helper.Utils(this);
			defaultpath = sour.Device(this);
			paused = false;
			stopped = false;
			isRecording = false;

			EditText et = new EditText(this);
			et.SetMaxLines(1);
			et.SetRawInputType(Android.Text.InputTypes.TextFlagNoSuggestions);

			Window.AddFlags(WindowManagerFlags.KeepScreenOn);
			AlertDialog.Builder builder = new AlertDialog.Builder(this);
			builder.SetTitle("Nom du client:");
			builder.SetView(et);
			builder.SetPositiveButton("OK", (senderAlert, args) =>
			{
				ISharedPreferences prefs = GetSharedPreferences("userPrefs", FileCreationMode.Private);
				// Read once here and checked later by the upload choice after stop.
				bool logged = prefs.GetBoolean("loged", false);
				clientname = et.Text;
				// The folder name is the client name followed by day, month, year, hour, minute
				// and second, separated by spaces and not zero-padded.
				fname = et.Text + " "+System.DateTime.Now.Day + " "+System.DateTime.Now.Month + " "+System.DateTime.Now.Year
							  + " " + System.DateTime.Now.Hour + " "+System.DateTime.Now.Minute + " "+System.DateTime.Now.Second;
				
				path = defaultpath + "/" + fname;
				Directory.CreateDirectory(path);
				// 0.mp4 is never written while recording, because RecordorPause increments
				// index_temp before building its file name.
				videourl = path + "/" + index_temp + ".mp4";

				// Created stopped; RecordorPause starts it on record and stops it on pause.
				timer_recorder = new System.Timers.Timer();
				timer_recorder.Interval = 1000; // 1 seconds
				timer_recorder.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);



				txtimer_recording = FindViewById<TextView>(Resource.Id.timer_recording);
				loadingLayout = FindViewById<RelativeLayout>(Resource.Id.LoadingLayout);
				loadingLayout.Visibility = ViewStates.Invisible;
			
				layout_seekbar = FindViewById<LinearLayout>(Resource.Id.layout_seekbar);
				layout_seekbar.Visibility = ViewStates.Invisible;
			
				_layoutcompteur = FindViewById<RelativeLayout>(Resource.Id.compteur_recording);

				video = FindViewById<VideoView>(Resource.Id.videoView);
				zoomSeekbar = FindViewById<SeekBar>(Resource.Id.zoom_seekbar);
				zoomSeekbar.Max = 100;

				_recording_play_pause_button = FindViewById<ImageButton>(Resource.Id.recording_play_pause_button);

				_stop = FindViewById<ImageButton>(Resource.Id.stop_button);
				_player_play_pause_button = FindViewById<ImageButton>(Resource.Id.player_play_pause_button);

				// Opened once here and captured by the handlers below; RecordorPause releases it,
				// sets it to null and reopens it through ref.
				var camera = Android.Hardware.Camera.Open();
				camera.SetDisplayOrientation(90);
				monitor = FindViewById<ProgressBar>(Resource.Id.myProgressBar);
				monitor.Progress = 1;
				monitor.SetBackgroundColor(vert);
				// Only record is enabled at first.
				Velrenia.Helper.Utils.disable(this._stop, gris);
				Velrenia.Helper.Utils.disable(this._player_play_pause_button, gris);
				Velrenia.Helper.Utils.enable(this._recording_play_pause_button, rouge);

				_recording_play_pause_button.Click += (object c, EventArgs e) =>
				{
					fromRecording = true;

					if (fromPlaying)
					{
						_player_play_pause_button.SetImageResource(Resource.Drawable.ic_play);
						layout_seekbar.Visibility = ViewStates.Invisible;
						_layoutcompteur.Visibility = ViewStates.Visible;

						// Read before Release, because the player can't be queried afterwards.
						currentposition = player.CurrentPosition;
						int duration = player.Duration;

						player.Release();
						timer_player.Dispose();
						// Points back to the merged file that was just playing, which is the trim
						// source.
						videourl = path + "/" + index_temp + ".mp4";


						// The recording counter resumes from the last sampled playback second,
						// e.g. currentP 12400 gives 12.
						seconde = currentP / 1000;
						newindex = index_temp + 1;
						loadingLayout.Visibility = ViewStates.Visible;
						// When playback reached the end there is nothing to cut, so recording
						// appends a new segment after the merged file.
						if (currentposition != duration)
						{
							_player_play_pause_button.SetImageResource(Resource.Drawable.ic_play);
							AlertDialog.Builder optionsBuilder = new AlertDialog.Builder(this);
							optionsBuilder.SetTitle("Options");
							optionsBuilder.SetMessage(Resource.String.trimOptions);
							optionsBuilder.SetPositiveButton("Ecraser", (ses, aa) =>
							{
								CloseDialog();
								// Overwrite keeps only 0..currentposition of the merged file as
								// segment newindex, drops the rest, then records after it. Example:
								// merged 0.mp4 of 30000 ms, paused at 12000 ms gives 1.mp4 holding
								// 0..12000.
								AVideoMerge.startTrim(videourl, path + "/" + newindex + ".mp4", 0, currentposition);
								utils.supprimer(videourl);
								// This bump plus the one inside RecordorPause puts the new
								// recording at newindex + 1, right after the trimmed head.
								index_temp++;
								RecordorPause(ref camera);
								loadingLayout.Visibility = ViewStates.Invisible;
							});
							optionsBuilder.SetNegativeButton("Décaler", (ses, aaa) =>
							{
								CloseDialog();
								// Shift keeps both halves: the head becomes segment newindex and the
								// tail goes to "z.mp4". The new recording is inserted between them when
								// the folder's videos are merged on stop.
								AVideoMerge.startTrim(videourl, path + "/" + newindex + ".mp4", 0, currentposition);
								AVideoMerge.startTrim(videourl, path + "/" + "z.mp4", currentposition, duration);
								utils.supprimer(videourl);
								index_temp++;
								RecordorPause(ref camera);
								loadingLayout.Visibility = ViewStates.Invisible;
							});
							optionsBuilder.SetCancelable(false);
							_dialog = optionsBuilder.Show();
						}
						else
						{
							RecordorPause(ref camera);
							loadingLayout.Visibility = ViewStates.Invisible;
						}
					}
					else
					{
						// When recording is already running, this press pauses it instead.
						RecordorPause(ref camera);
						if (camera != null)
						{

							Android.Hardware.Camera.Parameters parameters = camera.GetParameters();
							bool isZoomSupported = parameters.IsZoomSupported;
							int maxZoom = parameters.MaxZoom;

							// The zoom range comes from the camera's reported maximum.
							zoomSeekbar.Max = maxZoom;
							zoomSeekbar.ProgressChanged += (h, s) =>
							{
								// The camera is released and null while recording is paused.
								if (parameters.IsZoomSupported && camera != null)
								{

									parameters.Zoom = zoomSeekbar.Progress;
									camera.SetParameters(parameters);

								}
							};

						}
					}
					fromPlaying = false;
				};

				// Stop ends both modes, releases all media objects and disables every button
				// before merging.
				_stop.Click += (object c, EventArgs e) =>
				{
					loadingLayout.BringToFront();
					loadingLayout.Visibility = ViewStates.Visible;
					stopped = true;
					Velrenia.Helper.Utils.disable(this._stop, vert);
					Velrenia.Helper.Utils.disable(this._player_play_pause_button, gris);
					Velrenia.Helper.Utils.disable(this._recording_play_pause_button, gris);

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
					player?.Release();
					if (_recorder != null)
					{
						_recorder.Stop();
						camera.Release();
						_recorder.Release();
					}
					// The continuation runs on the UI synchronization context, so the merge, the
					// deletions and the dialog all run on the UI thread behind the loading
					// overlay.
					Task.Factory.StartNew(() =>
					{
					}).ContinueWith(task =>
					{//merge video.
						// defaultpath/fname is the same folder as path; the final file is named
						// after the folder.
						string[] list = Helper.Utils.All_Video(VideoActivity.defaultpath + "/" + VideoActivity.fname);
						utils.scanner(VideoActivity.path + "/" + VideoActivity.fname + ".mp4");
						AVideoMerge.Merge(list, VideoActivity.path + "/" + VideoActivity.fname + ".mp4");

						// Only the listed inputs are deleted, so the merged output survives.
						foreach (string p in list)
						{
							utils.supprimer(p);
						}

						if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
						{
							// Maintenant, the negative button, starts the upload now; Plus tard
							// returns home.
							new AlertDialog.Builder(this).SetMessage("Uploader votre dictée?")
						  		.SetNegativeButton("Maintenant", (sen, ars) =>
								{
									if (logged)
									{
										Intent i=new Intent(this, typeof(Activities.UploadActivity));
										i.PutExtra("client", clientname);
										i.PutExtra("path_dossier", defaultpath + "/" + fname);
										i.PutExtra("path_son", defaultpath + "/" + fname + "/" + fname + ".mp4");
										i.PutExtra("dossier_upload", fname);
										this.StartActivity(i);
									}
									else
									{ 
										Toast.MakeText(this, "Vous devez vous identifier d'abord.", ToastLength.Long).Show();
										this.StartActivity(new Intent(this, typeof(ConnexionActivity)));
									}

								})
								.SetPositiveButton("Plus tard", (sen, ars) =>
								{

									utils.Home();
								})
								.SetCancelable(false).Show();
						}
						else
						{
							utils.Home();
						}
					},
					TaskScheduler.FromCurrentSynchronizationContext()
					);
				};

				// Playing is only possible while recording is paused, since RecordorPause disables
				// this button whenever it starts recording.
				_player_play_pause_button.Click += (object c, EventArgs e) =>
				{
					fromPlaying = true;
					if (fromRecording)//si utilisateur precedemment en mode enregistrement.
					{
						stopped = true;
						if (_recorder != null)
						{
							_recorder.Stop();

							camera.Release();
							_recorder.Release();
						}

						// Example: with 1.mp4 and 2.mp4 present, index_temp becomes 3, both are
						// merged into 3.mp4 and then deleted. With a single file, videourl stays
						// on the last segment recorded and nothing is merged.
						string[] list = Velrenia.Helper.Utils.All_Video(defaultpath + "/" + fname);
						if (list.Count() != 1)
						{
							index_temp++;
							videourl = path + "/" + index_temp + ".mp4";
							AVideoMerge.Merge(list, videourl);
							foreach (string p in list)
							{
								utils.supprimer(p);
							}
						}

						txtimer_playing = FindViewById<TextView>(Resource.Id.timer_playing);
						txtimerlength = FindViewById<TextView>(Resource.Id.txttimerlength);
						txtimerlength.Text = utils.Duration(videourl);
						player = new MediaPlayer();
						player.Stop();
						// Registering this activity as the surface callback lets SurfaceCreated
						// attach the player once the surface exists.
						ISurfaceHolder holder = video.Holder;
						holder.SetType(SurfaceType.PushBuffers);
						holder.AddCallback(this);
						_layoutcompteur.Visibility = ViewStates.Invisible;
						layout_seekbar.Visibility = ViewStates.Visible;
						player.SetDisplay(holder);


						VideoProgressBar = FindViewById<SeekBar>(Resource.Id.videoProgressBar);

						startingPosition = savedInstanceState != null ? savedInstanceState.GetInt(VideoPositionKey) : 0;

						VideoProgressBar.StartTrackingTouch += (object sender, SeekBar.StartTrackingTouchEventArgs touchArgs) =>
						{
							// The progress timer is paused while the user drags, so its ticks
							// don't overwrite the thumb position. On release the player seeks to
							// the chosen millisecond.
							// After stop, the timer is gone and the bar no longer moves the player.
							if (timer_player == null) return;
							timer_player.Enabled = false;
						};


						VideoProgressBar.StopTrackingTouch += (object sender, SeekBar.StopTrackingTouchEventArgs touchArgs) =>
						{
							if (timer_player == null) return;
							timer_player.Enabled = true;
							player.SeekTo(touchArgs.SeekBar.Progress);
						};


						StartMedia(videourl);
					}
					// On the first press after recording, StartMedia plays once the player is
					// prepared; later presses toggle pause.
					else
					{
						PlayorPauseMedia(ref player);
					}
					fromRecording = false;
				};

			});

			builder.SetNegativeButton("Annuler", (senderAlert, args) =>
			{
				utils.Home();
			});

			AlertDialog alert = builder.Create();
			alert.SetCanceledOnTouchOutside(false);
			alert.SetCancelable(false);
			alert.Show();

		}



		/// <summary>
		/// Releases whatever recorder or player is still held when the activity goes away.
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
			player?.Release();
		}

		/// <summary>
		/// stopped is false before the first recording and again after any resume, so leaving is
		/// refused in those states.
		/// </summary>
		public override void OnBackPressed()
		{
			TextView textview = new TextView(this);
			if (!stopped)
			{
				textview.Text = "Veuillez stopper l'enregistrement avant de quitter";
				Android.Support.V7.App.AlertDialog.Builder builderInner = new Android.Support.V7.App.AlertDialog.Builder(this);
				builderInner.SetView(textview);
				builderInner.SetPositiveButton("OK", (senderAlert, args) =>
				{
					return;
				});
				Android.Support.V7.App.AlertDialog dialog = builderInner.Create();
				dialog.SetCanceledOnTouchOutside(false);
				dialog.Window.SetLayout(300, 300);
				dialog.Show();
			}
			else
			{
				utils.Home();
			}
		}

		/// <summary>
		/// Shows a wait dialog while trimming the merged file from 0 to currentposition into
		/// segment newindex, using the static fields set by the record click.
		/// </summary>
		public class BackGroundTask : AsyncTask
		{
			ProgressDialog _progressDialog;
			Context _contexte;

			public BackGroundTask(Context context)
			{
				_contexte = context;
			}
			protected override void OnPreExecute()
			{
				base.OnPreExecute();
				_progressDialog = new ProgressDialog(_contexte);
				_progressDialog.SetMessage("Veuillez patienter...");
				_progressDialog.Show();
			}

			protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
			{
				AVideoMerge.startTrim(videourl, path + "/" + newindex + ".mp4", 0, currentposition);
				return null;
			}

			protected override void OnPostExecute(Java.Lang.Object result)
			{
				base.OnPostExecute(result);
				_progressDialog.Hide();

			}

		}
		/// <summary>
		/// Toggles between recording and paused. Pausing stops and releases both the recorder and
		/// the camera; resuming reopens the camera if needed and records into the next numbered
		/// file.
		/// </summary>
		public void RecordorPause(ref Android.Hardware.Camera camera)
		{
			if (isRecording)
			{
				this._recording_play_pause_button.SetImageResource(Resource.Drawable.ic_record);
				Velrenia.Helper.Utils.enable(this._stop, blanc);
				Velrenia.Helper.Utils.enable(this._player_play_pause_button, blanc);
				if (_recorder != null)
				{
					_recorder.Stop();
					timer_recorder.Stop();
					camera.Release();
					_recorder.Release();
					// Because camera is passed by ref, this nulls the variable captured by the
					// click handlers, so the zoom handler skips it.
					camera = null;
					_recorder = null;
				}

				paused = true;
				isRecording = false;

			}
			else
			{
				this._recording_play_pause_button.SetImageResource(Resource.Drawable.ic_pause);

				if (paused)
				{
					paused = false;
					camera = Android.Hardware.Camera.Open();
					camera.SetDisplayOrientation(90);
				}

				paused = false;
				stopped = false;
		
				Velrenia.Helper.Utils.disable(this._player_play_pause_button, gris);
				Velrenia.Helper.Utils.enable(this._stop, blanc);

				index_temp++;
				videourl = path + "/" + index_temp + ".mp4";
				// The camera must be unlocked before MediaRecorder can take it over.
				camera.Unlock();
				_recorder = new MediaRecorder(); //Create a new Media Recorder
				_recorder.SetCamera(camera);
				// Android's MediaRecorder needs sources set before the profile or format, then the
				// output file, then Prepare and Start; another order throws.
				_recorder.SetVideoSource(VideoSource.Camera);
				_recorder.SetAudioSource(Android.Media.AudioSource.Mic);
				// Uses the high-quality profile when the device has one, otherwise the default
				// format and encoders.
				if (CamcorderProfile.HasProfile(CamcorderQuality.High))
				{
					_recorder.SetProfile(CamcorderProfile.Get(CamcorderQuality.High));
				}
				else
				{
					_recorder.SetOutputFormat(Android.Media.OutputFormat.Default);
					_recorder.SetVideoEncoder(Android.Media.VideoEncoder.Default);
					_recorder.SetAudioEncoder(Android.Media.AudioEncoder.Default);

				}
				this.utils.scanner(videourl);
				_recorder.SetOutputFile(videourl);

				_recorder.SetOrientationHint(90);
				_recorder.SetPreviewDisplay(this.video.Holder.Surface);
				_recorder.Prepare();
				_recorder.Start();
				// The counter runs only while the recorder runs.
				timer_recorder.Start();
				isRecording = true;

			}
		}

		/// <summary>
		/// Toggles between pause and resume on a player that is already prepared and started.
		/// </summary>
		public void PlayorPauseMedia(ref MediaPlayer mMedia)
		{
			if (mMedia.IsPlaying)
			{
				mMedia.Pause();
				_player_play_pause_button.SetImageResource(Resource.Drawable.ic_play);
			}
			else
			{
				mMedia.Start();
				_player_play_pause_button.SetImageResource(Resource.Drawable.ic_pause);
			}
		}

		/// <summary>
		/// Reset returns the player to its idle state so a new source can be set. Playback starts
		/// from the Prepared handler once async preparation completes, and errors from
		/// SetDataSource or PrepareAsync are shown as a toast.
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
			catch (Exception ee)
			{
				Toast.MakeText(Android.App.Application.Context, (ee.InnerException ?? ee).Message, ToastLength.Long).Show();
			}

			player.Prepared += (object sender, EventArgs e) =>
			{
				player.Start();
			};
			_player_play_pause_button.SetImageResource(Resource.Drawable.ic_pause);
			UpdateProcessBar();

		}

		/// <summary>
		/// Creates a fresh one-second timer for each playback; ticks run on a pool thread and copy
		/// the player position and length, both in ms, into the seek bar.
		/// </summary>
		public void UpdateProcessBar()
		{
			timer_player = new System.Timers.Timer();
			timer_player.Interval = 1000; // 1 seconds
			timer_player.Enabled = true;
			timer_player.Elapsed += (object sender, ElapsedEventArgs e) =>
			{
				currentP = player.CurrentPosition;
				maxDu = player.Duration;
				VideoProgressBar.Progress = currentP;
				VideoProgressBar.Max = maxDu;

				RunOnUiThread(() =>
				{
					// Converts ms to whole seconds for display, e.g. 75400 ms shows 01:15.
					txtimer_playing.Text = Android.Text.Format.DateUtils.FormatElapsedTime(currentP / 1000);

				});

			};


		}





		/// <summary>
		/// Attaches the player to the video surface as soon as the surface becomes available.
		/// </summary>
		public void SurfaceCreated(ISurfaceHolder holder)
		{
			Console.WriteLine("SurfaceCreated");
			player.SetDisplay(holder);

		}

		public void SurfaceDestroyed(ISurfaceHolder holder)
		{
			Console.WriteLine("SurfaceDestroyed");
		}

		public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int w, int h)
		{

			Console.WriteLine("SurfaceChanged");
		}


		/// <summary>
		/// Runs every second on a pool thread while recording; the UI updates are posted to the UI
		/// thread.
		/// </summary>
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{

			seconde++;
			RunOnUiThread(() =>
			{
				txtimer_recording.Text = Android.Text.Format.DateUtils.FormatElapsedTime(seconde);


				if (_recorder != null)
				{
					// MaxAmplitude is the peak input level since the last call, up to 32767, so
					// the meter gets at most 327; it reads 0 when no recorder exists.
					monitor.Progress = _recorder.MaxAmplitude / 100;
				}
				else
				{
					monitor.Progress = 0;
				}

			});



		}




	}
}
