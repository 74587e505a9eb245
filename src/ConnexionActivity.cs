/*
 * Login screen. A click copies the identifier and password into static fields and starts
 * BackGroundTask, which shows a progress dialog and queries the login endpoint off the UI thread.
 * Back on the UI thread, it either reports a refusal or stores the credentials and the returned id
 * in the userPrefs preferences and opens MainActivity. The static fields and the static editor are
 * how the nested task reaches the activity's data.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Net;
using Android.Media;
using Android.Support.V4.App;
using System.Net.Http;
using Velrenia.Helper;
using Android;

namespace Velrenia
{
    [Activity(Label = "Ma Dactylo", Icon = "@drawable/ic_launcher", Theme = "@style/MyTheme", ParentActivity = typeof(MainActivity), ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY", Value = ".MainActivity")]
    public class ConnexionActivity : AppCompatActivity
    {
        // Variables

        Button connexion;

        /// <summary>
        /// Shared with BackGroundTask. The click handler sets them just before starting the task,
        /// so the request sends the values typed at that moment.
        /// </summary>
        static string id;
        static string pwd;
        static string idgens;
 
        // Create Session
        ISharedPreferences session;
        /// <summary>
        /// Edits stay pending until Apply. Here Apply runs only after a successful login, which
        /// also overwrites the loged false staged in OnCreate.
        /// </summary>
        static ISharedPreferencesEditor session_editor;

        static Utils utils;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Connexion);

            utils = new Utils(this);

            Android.Support.V7.Widget.Toolbar toolbar = (Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            SupportActionBar.SetHomeButtonEnabled(false);
            SupportActionBar.SetLogo(Resource.Drawable.velrenia_topbar); // your logo
            SupportActionBar.Title = "Se connecter"; // Title

            connexion = FindViewById<Button>(Resource.Id.buttoncon);

            session = GetSharedPreferences("userPrefs", FileCreationMode.Private);
            session_editor = session.Edit();
            session_editor.PutBoolean("loged", false);

            connexion.Click += (c, e) =>
            {
                id = FindViewById<EditText>(Resource.Id.identifiant).Text;
                pwd = FindViewById<EditText>(Resource.Id.password).Text;
                new BackGroundTask(this).Execute();
            };
        }

        /// <summary>
        /// Calls Connecter on a background thread, between a progress dialog shown in OnPreExecute
        /// and dismissed in OnPostExecute, both of which run on the UI thread.
        /// </summary>
        public class BackGroundTask : AsyncTask
        {
            ProgressDialog _progressDialog;
            Context _context;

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
                return Connecter();
            }

            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);
                _progressDialog.Dismiss();
                ConnexionActivity.idgens = result?.ToString();

                // The reply counts as a login only if it parses as a nonzero integer. A reply of
                // 42 succeeds, while 0, an error text or a null from Connecter shows the failure
                // toast with the raw reply appended.
                if (!int.TryParse(ConnexionActivity.idgens, out int numero) || numero == 0)
                {
                    Toast.MakeText(_context, "Identifiant ou mot de passe erroné. " + ConnexionActivity.idgens, ToastLength.Long).Show();
                }
                else
                {
                    ConnexionActivity.session_editor.PutString("login", id);
                    ConnexionActivity.session_editor.PutString("password", pwd);
                    ConnexionActivity.session_editor.PutString("idgens", ConnexionActivity.idgens);
                    ConnexionActivity.session_editor.PutBoolean("loged", true);
                    Toast.MakeText(_context, "Vous êtes connecté " + ConnexionActivity.idgens, ToastLength.Long).Show();
                    ConnexionActivity.session_editor.Apply();

                    // ClearTop finishes the activities above an existing MainActivity rather than
                    // stacking a new one on top.
                    Intent intentprincipal = new Intent(_context, typeof(MainActivity));
                    intentprincipal.AddFlags(ActivityFlags.ClearTop);
                    intentprincipal.AddCategory(Intent.CategoryHome);
                    _context.StartActivity(intentprincipal);
                }
            }

            /// <summary>
            /// Blocks on Result, but it is only called from DoInBackground, so the wait happens off
            /// the UI thread. Returns the body on a success status and null on any other status or
            /// on an exception.
            /// </summary>
            public string Connecter()
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        // Both values are percent-escaped so that, for example, a&b is sent as
                        // a%26b and cannot split the query. A null field is sent empty.
                        var response = client.GetAsync(Portail.Connexion + "/app.checklogin.php?l=" + System.Uri.EscapeDataString(id ?? string.Empty) + "&p=" + System.Uri.EscapeDataString(pwd ?? string.Empty)).Result;


                        if (response.IsSuccessStatusCode)
                        {
                            return response.Content.ReadAsStringAsync().Result;
                        }
                    }
                    catch (Exception)
                    {
                        // With no network or no server, the login fails as a refused request does.
                    }
                }
                return null;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                NavUtils.NavigateUpFromSameTask(this);
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            utils.Home();
        }
    }
}
