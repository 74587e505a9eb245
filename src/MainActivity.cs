using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Velrenia.Activities;
using Velrenia.Helper;

namespace Velrenia
{
    /// <summary>
    /// Home screen: a button for each screen, and the saved dictations, one folder each under the
    /// chosen storage. A tap plays one, a long tap opens its upload.
    /// </summary>
    [Activity(Label = "Ma Dactylo", MainLauncher = true, Icon = "@drawable/ic_launcher", Theme = "@style/MyTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {
        string[] dossiers;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Main);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetLogo(Resource.Drawable.icone);
            SupportActionBar.Title = "Ma Dactylo";

            FindViewById<Button>(Resource.Id.dictee_photo).Click += (c, e) => StartActivity(new Intent(this, typeof(TakePhotoActivity)));
            FindViewById<Button>(Resource.Id.dictaphone).Click += (c, e) => StartActivity(new Intent(this, typeof(DictaphoneActivity)));
            FindViewById<Button>(Resource.Id.dictee_video).Click += (c, e) => StartActivity(new Intent(this, typeof(VideoActivity)));
            FindViewById<Button>(Resource.Id.connexion).Click += (c, e) => StartActivity(new Intent(this, typeof(ConnexionActivity)));
            FindViewById<Button>(Resource.Id.parametres).Click += (c, e) => StartActivity(new Intent(this, typeof(ParametresActivity)));

            ListView dictees = FindViewById<ListView>(Resource.Id.dictees);

            dictees.ItemClick += (c, e) =>
            {
                // A folder with photos is a photo dictation, played with its photos.
                string dossier = dossiers[e.Position], son = Son(dossier);
                Intent lecture = new Intent(this, Utils.All_Image(dossier).Length > 0 ? typeof(DcitaPlayerActivity) : typeof(PlayerActivity));
                lecture.PutExtra("path_son", son);
                lecture.PutExtra("path_dossier", dossier);
                lecture.PutExtra("duree", new Utils(this).Duration(son));
                StartActivity(lecture);
            };

            dictees.ItemLongClick += (c, e) =>
            {
                // The folder is named "<client> <day> <month> <year> <hour> <minute> <second>".
                string dossier = dossiers[e.Position];
                string nom = Path.GetFileName(dossier);
                Intent upload = new Intent(this, typeof(UploadActivity));
                upload.PutExtra("client", string.Join(" ", nom.Split(' ').SkipLast(6)));
                upload.PutExtra("path_dossier", dossier);
                upload.PutExtra("path_son", Son(dossier));
                upload.PutExtra("dossier_upload", nom);
                StartActivity(upload);
            };
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Read again on each return: a dictation, an upload or the storage setting may have
            // changed the folders.
            dossiers = Directory.GetDirectories(new Source().Device(this)).Where(d => Son(d) != null).OrderBy(d => d, System.StringComparer.Ordinal).ToArray();
            FindViewById<ListView>(Resource.Id.dictees).Adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleListItem1, dossiers.Select(Path.GetFileName).ToArray());
        }

        /// <summary>
        /// The folder's dictation file: its audio, its video, or its audio renamed for upload.
        /// </summary>
        static string Son(string dossier)
        {
            return Utils.All_Audio(dossier).Concat(Utils.All_Video(dossier)).Concat(Utils.All_mp3Audio(dossier)).FirstOrDefault();
        }
    }
}
