/*
 * Shows a recording's client, duration and photo count, lets the user pick a model and a delay,
 * then sends one local folder to an FTP server and asks a web endpoint whether it arrived.
 * OnCreate fills static fields from preferences and the launching intent, then starts
 * BackGroundTask, which fetches the model titles and the two delay options that fill the spinners.
 * The upload button writes Readme.txt with the choices, renames a .3gpp recording to .mp3 and runs
 * UploadTask, which creates the remote folder and pushes each file with progress. On success
 * CheckfileGroundTask polls the server and compares the reported size with the local folder total.
 * Each failure path renames the recording back to .3gpp. The nested tasks share state only through
 * the outer class's static fields, so those must be set before each task starts.
 */
using System;
using System.IO;
using System.Net;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;
using Firebase.Crash;
using Velrenia.Helper;
using Org.Json;
using Plugin.Connectivity;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Android.Views;
using Debug = System.Diagnostics.Debug;
using Console = System.Console;
using Android.Content.PM;
using Java.IO;
using Android.Content;
using Android.Net;
using Android.Preferences;
using Android.Content.Res;

namespace Velrenia.Activities
{
    /// <summary>
    /// Portrait only, so rotating the device does not rerun OnCreate and its loading task.
    /// </summary>
    [Activity(Label = "Transcripta",Icon = "@drawable/ic_launcher", Theme = "@style/MyTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class UploadActivity : AppCompatActivity
    {
        private static string[] modellist;
        /// <summary>
        /// Two labels, normal then express, built by BackGroundTask from the second server reply
        /// and bound to delaisSpinner.
        /// </summary>
        private static string[] liste_delais;
        private Button _upload;
        private Button _annuler;
        private TextView nom_client;
        private TextView duree;
        private TextView nb;
        /// <summary>
        /// Static and shared: the nested tasks and OnBackPressed call it, so both branches of
        /// OnCreate set it.
        /// </summary>
        static Utils utils;
        /// <summary>
        /// Static so that BackGroundTask can bind its adapter and the upload click can read the
        /// choice.
        /// </summary>
        private static Android.Widget.Spinner modelSpinner;
        private static Android.Widget.Spinner delaisSpinner;
        /// <summary>
        /// Recording duration text from utils.Duration; DureeToMinutes expects it as two or three
        /// colon-separated numbers.
        /// </summary>
        private static string dur;
        /// <summary>
        /// Read from userPrefs with a default of "vide". It is sent as-is to the model and delay
        /// queries, and without its first character to the upload check.
        /// </summary>
        private static string idgens;
        /// <summary>
        /// Photo count of path_dossier, sent with the duration to the delay query.
        /// </summary>
        private static int nombre;
        private static ArrayAdapter modeles = null;
        private static ArrayAdapter delais;
        private List<JSONObject> idList = new List<JSONObject>();
        private static string domainUrl = Portail.Site;
        private static string ftpUser;
        private static string path_son;
        private static string ftpPassword;
        /// <summary>
        /// Name of the remote folder; set on each upload click and reused by the upload check
        /// query.
        /// </summary>
        private static string directoryNameToUpload = null;
        private static string filesToUpload = null;
        /// <summary>
        /// Top-level file list used only for the progress bar's maximum and message;
        /// uploadDirectory lists the folder again on its own.
        /// </summary>
        private static string[] filess;
        /// <summary>
        /// FTP base URI; the remote folder is created directly under it.
        /// </summary>
        private static string uploadPath = Portail.Ftp;
        private static string path_dossier = null;
        private static bool logged;
        /// <summary>
        /// Read from default preferences; when true, the local folder is kept after a confirmed
        /// upload.
        /// </summary>
        private static bool dict_no_supp;
        private static Source source = new Source();
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.UploadLayout);
            ISharedPreferences prefs = GetSharedPreferences("userPrefs", FileCreationMode.Private);
            // Credentials and the login flag come from the private userPrefs file, while
            // dict_no_supp comes from the default preferences.
            var dict = PreferenceManager.GetDefaultSharedPreferences(this);
            dict_no_supp = dict.GetBoolean("dict_no_supp", false);
            // Without a login there are no FTP credentials, so the else branch sends the user to
            // ConnexionActivity instead of building the screen.
            logged = prefs.GetBoolean("loged", false);
            if (logged)
            {
                ftpUser = prefs.GetString("login", "");
                ftpPassword = prefs.GetString("password", "");

                logged = prefs.GetBoolean("loged", false);
                // Missing extras become "Data not available", so later path operations get that
                // text rather than null.
                string client = Intent.GetStringExtra("client") ?? "Data not available";
                path_dossier = Intent.GetStringExtra("path_dossier") ?? "Data not available";
                path_son = Intent.GetStringExtra("path_son") ?? "Data not available";
                string dossier_upload = Intent.GetStringExtra("dossier_upload") ?? "Data not available";
                idgens = GetSharedPreferences("userPrefs", FileCreationMode.Private).GetString("idgens", "vide");
                utils = new Utils(this);
                // Photo count and duration must be ready before BackGroundTask starts, because it
                // sends both to the server.
                nombre = utils.Nb_Photos(path_dossier);
                dur = utils.Duration(path_son);
                nom_client = FindViewById<TextView>(Resource.Id.client);
                nom_client.Text = client;
                duree = FindViewById<TextView>(Resource.Id.duree);
                duree.Text = dur;
                nb = FindViewById<TextView>(Resource.Id.nombre);
                nb.Text = nombre.ToString();
                _annuler = FindViewById<Button>(Resource.Id.annuler);
                _upload = FindViewById<Button>(Resource.Id.upload);

                // Cancel leaves through utils.Home without touching the files or the recording.
                _annuler.Click += delegate
                {
                    utils.Home();
                };

                _upload.Click += delegate
                {
                    // Set here rather than in OnCreate, because UploadTask and CheckfileGroundTask
                    // read these statics when they run.
                    directoryNameToUpload = dossier_upload;
                    // Source.Device(this) gives the local root, so the folder path is that root, a
                    // slash and the folder name.
                    filesToUpload = source.Device(this) + "/" + directoryNameToUpload;
                    // Reads the spinner choices that BackGroundTask filled; the text goes into
                    // Readme.txt inside the folder, so it is uploaded with the other files.
                    string val = "Modèle : " + modelSpinner.SelectedItem.ToString() + "  Délai : " + delaisSpinner.SelectedItem.ToString();
                    utils.createTxt(filesToUpload, "Readme.txt", val);

                    //3gpp rename to mp3
                    if (path_son.Contains(".3gpp"))
                    {
                        // A path ending in rec.3gpp becomes rec.mp3. The file is renamed on disk
                        // and path_son follows it, so the failure paths can rename it back.
                        string sz = System.IO.Path.ChangeExtension(path_son, ".mp3");
                        utils.renommer(path_son, sz);
                        path_son = sz;
                    }

                    // Listed after Readme.txt is written, so the progress count includes it.
                    filess = Directory.GetFiles(filesToUpload, "*.*");
                    try
                    {
                        // Execute runs OnPreExecute at once and the rest later, so this catch sees
                        // only errors from starting the task; failures inside it reach
                        // UploadTask.OnPostExecute.
                        UploadTask task = new UploadTask(this);
                        task.Execute();
                    }
                    catch (Exception ex)
                    {
                        // Undoes the .mp3 rename so the recording keeps its .3gpp name when no
                        // upload starts.
                        if (path_son.Contains(".mp3"))
                        {
                            string s = System.IO.Path.ChangeExtension(path_son, ".3gpp");
                            utils.renommer(path_son, s);
                            path_son = s;

                        }
                        FirebaseCrash.Report(ex);
                        FirebaseCrash.Log(ex.Message);
                    }
                };

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                SupportActionBar.SetHomeButtonEnabled(false);
                SupportActionBar.SetLogo(Resource.Drawable.titlelogo);
                SupportActionBar.Title = "Upload";

                // Looked up before BackGroundTask starts, because its OnPostExecute sets their
                // adapters through these static fields.
                modelSpinner = (Spinner)FindViewById(Resource.Id.model_spinner);
                delaisSpinner = (Spinner)FindViewById(Resource.Id.delais_spinner);
                BackGroundTask chargement = new BackGroundTask(this);
                chargement.Execute();
            }
            else
            {
                utils = new Utils(this);
                // ClearTop closes any activities above ConnexionActivity if it is already in the
                // task.
                Intent myIntent = new Intent(this, typeof(ConnexionActivity));
                myIntent.AddFlags(ActivityFlags.ClearTop);
                myIntent.AddCategory(Intent.CategoryHome);
                StartActivity(myIntent);
            }

        }
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Runs after base.OnBackPressed has begun finishing this activity, and uses the static
            // utils set in both OnCreate branches.
            utils.Home();
        }
        /// <summary>
        /// Sends the folder over FTP on a background thread while a blocking progress dialog counts
        /// files. It returns "" on success and null on failure, so OnPostExecute can branch.
        /// </summary>
        public class UploadTask : AsyncTask
        {
            private Context _context;
            private ProgressDialog _progressDialog;
            private int i = 0;
            public UploadTask(Context context)
            {
                _context = context;
            }


            protected override void OnPreExecute()
            {
                _progressDialog = new ProgressDialog(_context);
                _progressDialog.SetMessage("Démarrage...");
                _progressDialog.Indeterminate = false;
                // One step per file, taken from the static list made on the upload click.
                _progressDialog.Max = filess.Length;
                _progressDialog.Progress = 0;
                _progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
                _progressDialog.SetCanceledOnTouchOutside(false);
                // Not cancelable, so the user cannot dismiss the dialog while files are still
                // being sent.
                _progressDialog.SetCancelable(false);
                _progressDialog.Show();
            }

            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                // All network work runs here, off the UI thread. The static strings were set by
                // the click handler before Execute.
                bool sent = uploadDirectory(filesToUpload, uploadPath, directoryNameToUpload);
                Console.WriteLine("filetoupload=" + filesToUpload + " uploadpath=" + uploadPath + " directorynametoupload=" + directoryNameToUpload);

                return sent ? "" : null;
            }

            /// <summary>
            /// Builds a request that asks for a file's size, using the stored FTP credentials.
            /// </summary>
            static FtpWebRequest GetRequest(string uriString)
            {
                Console.Write("003::" + uriString);
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uriString);
                request.Credentials = new NetworkCredential(ftpUser, ftpPassword);
                request.Method = WebRequestMethods.Ftp.GetFileSize;
                return request;
            }

            /// <summary>
            /// Any response, whatever it holds, counts as existing; every exception, network errors
            /// included, counts as missing.
            /// </summary>
            private static bool checkFileExists(WebRequest request)
            {
                try
                {
                    request.GetResponse();
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            protected override void OnPostExecute(Java.Lang.Object result)
            {
                try
                {
                    // A failed upload takes the error path below instead of checking the server.
                    if (result == null) throw new WebException("Envoi interrompu");
                    // Success hands over to CheckfileGroundTask, which asks the web endpoint
                    // whether the files arrived.
                    var task = new CheckfileGroundTask(_context);
                    task.Execute();
                    _progressDialog.Dismiss();
                }
                catch(Exception ex)
                {
                    // The dialog may already be gone, so a failing Dismiss is ignored and the
                    // error dialog still shows.
                    try {
                        _progressDialog.Dismiss();
                    }
                    catch(Exception ei) { }
                    // Restores the .3gpp name, matching the rename made on the upload click.
                    if (path_son.Contains(".mp3"))
                    {
                        string s = System.IO.Path.ChangeExtension(path_son, ".3gpp");
                        utils.renommer(path_son, s);
                        path_son = s;
                    }
                    new Android.App.AlertDialog.Builder(_context, Resource.Style.ThemeOverlay_AppCompat_Dialog_Alert)
        .SetMessage("Veuillez vérifier votre connexion internet et réessayer plus tard.")
        .SetPositiveButton("OK", (sender, args) =>
        {
            // OK returns to MainActivity and clears the activities above it.
            Intent myIntent = new Intent(_context, typeof(MainActivity));
            myIntent.AddFlags(ActivityFlags.ClearTop);
            _context.StartActivity(myIntent);
        }).SetCancelable(false).Show();
                }
            }

            protected override void OnProgressUpdate(params Java.Lang.Object[] values)
            {
                base.OnProgressUpdate(values);
                // values[0] is the file counter i; for three files, the message after the second
                // file reads "Envoi du fichier 2 sur 3".
                _progressDialog.SetMessage("Envoi du fichier " + System.Convert.ToInt32(values[0]) + " sur " + filess.Length);
                _progressDialog.Progress = System.Convert.ToInt32(values[0]);
            }

            /// <summary>
            /// Creates the remote folder, then sends each top-level file of the local folder in
            /// turn; subfolders are not sent. Returns true only when the folder exists and every
            /// file went through. Returns false on lost connection, a failed folder creation or any
            /// exception.
            /// </summary>
            private bool uploadDirectory(string filesToUpload, string uploadPath, string directoryName)
            {
                string[] filess = Directory.GetFiles(filesToUpload, "*.*");
                string[] subdirs = Directory.GetDirectories(filesToUpload);
                try
                {
                    if (createDirectory(directoryName, uploadPath))
                    {
                        // From here on each file URI is uploadPath/folder/name; with folder abc,
                        // Readme.txt goes to uploadPath/abc/Readme.txt.
                        uploadPath = uploadPath + "/" + directoryName;
                        foreach (string files in filess)
                        {
                            // Connectivity is checked before each file, so a drop between files
                            // stops the loop with a toast instead of an exception.
                            if (!CrossConnectivity.Current.IsConnected)
                            {
                                ((Activity)_context).RunOnUiThread(() => Toast.MakeText(_context, "Vous n'êtes pas connecté à internet", ToastLength.Long).Show());
                                return false;
                            }
                            var uploadFile = (FtpWebRequest)WebRequest.Create(uploadPath + "/" + System.IO.Path.GetFileName(files));
                            uploadFile.Credentials = new NetworkCredential(ftpUser, ftpPassword);
                            uploadFile.UseBinary = true;
                            uploadFile.KeepAlive = true;
                            uploadFile.Method = WebRequestMethods.Ftp.UploadFile;

                            // The path is rebuilt from the folder and the bare file name, which
                            // for a top-level file is the file GetFiles returned.
                            using var fs = System.IO.File.OpenRead(filesToUpload + "/" + System.IO.Path.GetFileName(files));

                            // The whole file is read into memory and written in one call, so
                            // memory use grows with the largest file.
                            byte[] filecontent = new byte[fs.Length];
                            fs.Read(filecontent, 0, filecontent.Length);
                            fs.Close();

                            using var requestStream = uploadFile.GetRequestStream();
                            requestStream.Write(filecontent, 0, filecontent.Length);
                            requestStream.Close();
                            requestStream.Flush();

                            using FtpWebResponse uploadResponse = (FtpWebResponse)uploadFile.GetResponse();
                            // Getting the response waits for the server's reply to the transfer.
                            // Its status is only logged, so any completed exchange counts as sent.
                            var st = System.Convert.ToString(uploadResponse.StatusCode);
                            uploadResponse.Close();
                            // Counted only after the server has answered, so progress shows
                            // finished files.
                            i++;
                            PublishProgress(i);
                            Console.WriteLine("status code==" + st);
                        }
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception ==" + ex);
                }
                return false;
            }

            /// <summary>
            /// Asks the server to make the folder. Returns true when it did or when it already
            /// exists, so a repeat upload to the same folder still goes on.
            /// </summary>
            bool createDirectory(string folder, string uploadPath)
            {
                bool flag = false;
                string uriString = uploadPath + "/" + folder;
                try
                {
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        ((Activity)_context).RunOnUiThread(() => Toast.MakeText(_context, "Vous n'êtes pas connecté à internet", ToastLength.Long).Show());
                        return false;
                    }
                    var requestDir = (FtpWebRequest)WebRequest.Create(uriString);
                    requestDir.Method = WebRequestMethods.Ftp.MakeDirectory;
                    requestDir.Credentials = new NetworkCredential(ftpUser, ftpPassword);
                    FtpWebResponse response = (FtpWebResponse)requestDir.GetResponse();
                    response.Close();
                    flag = true;
                }
                catch (WebException ex)
                {
                    // The server's reply ("550 File exists.") is in the response; the message may only give the code.
                    if (ex.Message.Contains("File exist") || (ex.Response as FtpWebResponse)?.StatusDescription?.Contains("File exist") == true)
                    {
                        flag = true;
                    }
                }
                catch (Exception)
                {
                    ((Activity)_context).RunOnUiThread(() => Toast.MakeText(_context, "Error creating directory ", ToastLength.Long).Show());
                }
                // Any other WebException leaves flag false without a message, and uploadDirectory
                // then returns false.
                return flag;
            }


        }

        /// <summary>
        /// Loads the model titles and the two delay options from the web endpoints, then binds them
        /// to the static spinners on the UI thread.
        /// </summary>
        public class BackGroundTask : AsyncTask
        {
            private ProgressDialog _progressDialog;
            private Context _context;
            /// <summary>
            /// Its own field, separate from the outer one. It stays null when loading fails, and
            /// OnPostExecute treats that as the error signal.
            /// </summary>
            private string[] modellist;
            List<JSONObject> idList = new List<JSONObject>();
            private static string domainUrl = Portail.Site;
            Utils utils;
            public BackGroundTask(Context context)
            {
                _context = context;
            }


            protected override void OnPreExecute()
            {
                base.OnPreExecute();

                _progressDialog = new ProgressDialog(_context);
                _progressDialog.SetMessage("Chargement...");
                _progressDialog.Show();
            }

            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                try
                {
                    using (var httpClient = new HttpClient())
                    {
                        int dur = DureeToMinutes(UploadActivity.dur);
                        // Both requests block with .Result, on this background thread rather than
                        // the UI thread.
                        var response = httpClient.GetAsync(domainUrl + "/app.getmodele.php?idgens=" + idgens).Result;
                        var second = httpClient.GetAsync(domainUrl + "/app.calculsec.php?idgens=" + idgens+"&d="+dur+"&z="+nombre.ToString()).Result;


                        // Only the first reply's status is checked; a bad second reply makes the
                        // JSON parse throw, and the outer catch then leaves modellist null.
                        if (response.IsSuccessStatusCode)
                        {
                            HttpContent responseContent = response.Content;
                            HttpContent secondContent = second.Content;

                            var json = responseContent.ReadAsStringAsync().Result;
                            var jsonsec = secondContent.ReadAsStringAsync().Result;

                            JSONObject jsonModel = new JSONObject(json);
                            JSONObject jsonSec = new JSONObject(jsonsec);
                            string sec_normal = jsonSec.GetString("sec_normal");
                            string sec_express = jsonSec.GetString("sec_express");
                            // Filled before the models, so a later failure can leave liste_delais
                            // set while modellist stays null.
                            liste_delais = new string[2];
                            liste_delais[0] = "Normal: " + sec_normal;
                            liste_delais[1] = "Express: " + sec_express;
                            try
                            {
                                // The value under modeles must be an object whose values are model
                                // objects, each with a titre string.
                                JSONObject jsonModeles = jsonModel.GetJSONObject("modeles");


                                idList = getJsonObjectList(jsonModeles);


                                // Slot 0 holds the "--Aucun--" choice, so the titles move up by
                                // one: three models give a four-entry list.
                                modellist = new string[this.idList.Count + 1];
                                modellist[0] = "--Aucun--";
                                for (int i = 0; i < this.idList.Count; i++)
                                {
                                    string titre = this.idList[i].GetString("titre");
                                    modellist[i + 1] = titre;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A parse error here still yields a list with "--Aucun--" first,
                                // and any further slots stay null, so the screen loads without
                                // models.
                                modellist = new string[this.idList.Count + 1];
                                modellist[0] = "--Aucun--";
                            }

                        }
                    }
                }
                catch (Exception)
                {
                    // No answer, or not the expected one: modellist stays null and the screen says so.
                }


                return "";
            }

            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);
                // Dismissed first so that the error dialog or the filled spinners are visible.
                _progressDialog.Dismiss();
                if (modellist == null)
                {
                    new Android.App.AlertDialog.Builder(_context)
       .SetMessage("Veuillez vérifier votre connexion internet et réessayer plus tard.")
       .SetPositiveButton("OK", (sender, args) =>
        {
            UploadActivity.utils.Home();
        }).SetCancelable(false).Show();
                    return;
                }

                // Bound here because adapters are set on the UI thread; modellist and liste_delais
                // come from DoInBackground.
                modeles = new ArrayAdapter(_context, Android.Resource.Layout.SimpleSpinnerItem, modellist);
                delais = new ArrayAdapter(_context, Android.Resource.Layout.SimpleSpinnerItem, liste_delais);
                modelSpinner.Adapter = modeles;
                delaisSpinner.Adapter = delais;
            }

            /// <summary>
            /// Turns "h:mm:ss" or "mm:ss" into whole minutes and rounds any leftover seconds up:
            /// "1:02:30" gives 62 + 1 = 63, and "04:00" gives 4. A single part or a non-number
            /// throws, which DoInBackground catches.
            /// </summary>
            private int DureeToMinutes(string duration)
            {
                string[] hms = duration.Split(':');
                if(hms.Length==2)
                {
                    hms = new string[] { "00", hms[0], hms[1] };
                }
                int heures =  Convert.ToInt32(hms[0]);
                int minutes =  Convert.ToInt32(hms[1]);
                int secondes = Convert.ToInt32(hms[2]);
                minutes +=  heures * 60;
                if (secondes != 0)
                {
                    minutes += 1;
                }
                return minutes;


            }

            /// <summary>
            /// Collects the value under each key, in the order the key iterator gives; a value that
            /// is not a JSON object throws.
            /// </summary>
            List<JSONObject> getJsonObjectList(JSONObject jSONObject)
            {
                List<JSONObject> idList = new List<JSONObject>();
                var keysItr = jSONObject.Keys();
                while (keysItr.HasNext)
                {
                    var key = (string)keysItr.Next();
                    var v = jSONObject.GetJSONObject(key);
                    idList.Add(v);
                }
                return idList;
            }
        }
        /// <summary>
        /// Polls the upload check endpoint. Each attempt runs as a new task with essai one higher,
        /// so the first check runs at once and later ones after a one-second pause.
        /// </summary>
        public class CheckfileGroundTask : AsyncTask
        {
            private ProgressDialog _progressDialog;
            private Context _context;
            private int essai;

            /// <summary>
            /// essai defaults to 0 for the first check, started by UploadTask.
            /// </summary>
            public CheckfileGroundTask(Context context, int essai = 0)
            {
                _context = context;
                this.essai = essai;
            }


            protected override void OnPreExecute()
            {
                base.OnPreExecute();

                _progressDialog = new ProgressDialog(_context);
                _progressDialog.SetMessage("Patientez...");
                _progressDialog.Show();
            }

            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                // A new check waits a second, and after ten the upload counts as failed.
                if (essai > 0) System.Threading.Thread.Sleep(1000);
                // Attempts 0 to 10 query the server, so there are at most eleven requests; attempt
                // 11 returns null without sending one.
                return essai <= 10 ? Checkuploaded() : null;
            }

            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);
                _progressDialog.Dismiss();
                // A null result comes from a failed request, a non-success status or the attempt
                // limit, and it ends polling at once with the error dialog.
                if (result == null)
                {
                    if (path_son.Contains(".mp3"))
                    {
                        string s = System.IO.Path.ChangeExtension(path_son, ".3gpp");
                        utils.renommer(path_son, s);
                        path_son = s;
                    }
                    new Android.App.AlertDialog.Builder(_context)
       .SetMessage("Veuillez vérifier votre connexion internet et réessayer plus tard.")
       .SetPositiveButton("OK", (sender, args) =>
        {
            Intent myIntent = new Intent(_context, typeof(MainActivity));
            myIntent.AddFlags(ActivityFlags.ClearTop);
            _context.StartActivity(myIntent);
        }).SetCancelable(false).Show();
                }
                else
                {
                    // Only a reply containing "true" goes on to the size check; any other reply
                    // counts as not there yet and starts the next attempt.
                    if (result.ToString().Contains("true"))
                    {
                        //verfier que les fichier sur le serveur correspond au fichier en local
                        DirectoryInfo dirInfo = new DirectoryInfo(filesToUpload);
                        // Sums only the top-level files, Readme.txt included, which matches what
                        // uploadDirectory sent.
                        long totalSize = 0;
                        if (dirInfo.Exists)
                        {
                            foreach (FileInfo file in dirInfo.GetFiles())
                            {
                                totalSize += file.Length;
                            }
                        }

                        // Takes the number after the first colon in the first comma-separated
                        // part; for a reply such as a:1200,b:true it is 1200, compared against the
                        // local byte total.
                        if (System.Convert.ToInt64(result.ToString().Split(',')[0].Split(':')[1]) < totalSize)
                        {
                            //fichier manquant
                            Console.Write("Fichier manquant.");
                            //relancer la verification
                            var task = new CheckfileGroundTask(_context, essai + 1);
                            task.Execute();
                        }
                        else
                        {

                            Console.Write("fichier trouvé dans le serveur=" + directoryNameToUpload);
                            //tout les fichiers sont envoyés
                            Java.IO.File inputPath = new Java.IO.File(filesToUpload);
                            if (!dict_no_supp)
                            {
                                utils.deleteRecursive(inputPath);
                            }
                            new Android.App.AlertDialog.Builder(_context, Resource.Style.ThemeOverlay_AppCompat_Dialog_Alert)
                .SetMessage("Tous vos fichiers ont été envoyés.")
                .SetNegativeButton("Retourner à l'accueil", (sender, args) =>
                {
                    utils.Home();
                })
                .SetPositiveButton("Aller sur le site Transcripta", (sender, args) =>
                {
                    var uri = Android.Net.Uri.Parse("http://www.transcription-portal.example");
                    var intent = new Intent(Intent.ActionView, uri);
                    intent.AddFlags(ActivityFlags.TaskOnHome);
                    _context.StartActivity(intent);
                    // Ends the whole app process right after the browser is started.
                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                }).SetCancelable(false).Show();
                        }
                    }
                    else
                    {
                        Console.Write("fichier introuvable dans le serveur");
                        //relancer la verification
                        var task = new CheckfileGroundTask(_context, essai + 1);
                        task.Execute();
                    }
                }
            }

            public string Checkuploaded()
            {
                
                
                // Drops the first character, so an idgens of "abc" is sent as "bc".
                string cleanString = idgens.Substring(1, idgens.Length - 1);

                using (var httpClient = new HttpClient())
                {
                    try
                    {
                        var response = httpClient.GetAsync(Portail.Site + "/app.checkupload.php?idclient=" + cleanString + "&dossier=" + directoryNameToUpload).Result;


                        // A non-success status or an exception falls through to null, which
                        // OnPostExecute treats as final failure rather than a retry.
                        if (response.IsSuccessStatusCode)
                        {
                            return response.Content.ReadAsStringAsync().Result;
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
                return null;
            }
        }


    }
}
