/*
 * Hosts the settings fragment under a toolbar titled "Paramètres" and controls how the screen is
 * left. OnCreate puts a ParametreFragment built with this activity into fragment_container and
 * installs toolbar1 as the support action bar.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;

namespace Velrenia
{
    [MetaData("android.support.PARENT_ACTIVITY", Value = ".MainActivity")]
    [Activity(Label = "Ma Dactylo", Icon = "@drawable/ic_launcher", Theme = "@style/MyTheme", ParentActivity = typeof(MainActivity), ScreenOrientation = ScreenOrientation.Portrait)]
    public class ParametresActivity : AppCompatActivity
    {

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_parametre);
            FragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, new ParametreFragment(this)).Commit();

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar1);
            SetSupportActionBar(toolbar);
            // With the up arrow and home button turned off, the toolbar shows no up control for
            // the Home branch below to react to.
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            SupportActionBar.SetHomeButtonEnabled(false);
            SupportActionBar.SetLogo(Resource.Drawable.icone);
            SupportActionBar.Title = "Paramètres";
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                NavUtils.NavigateUpFromSameTask(this);
            }
            return base.OnOptionsItemSelected(item);
        }
        public override void OnBackPressed()
        {

            // Back starts MainActivity instead of finishing this activity; ClearTop finishes any
            // activities above an existing MainActivity in the task before it is shown.
            var i = new Intent(this, typeof(MainActivity));
            // clear back stack and start new
            i.AddFlags(ActivityFlags.ClearTop);
            i.AddCategory(Intent.CategoryHome);
            StartActivity(i);
        }
    }
}
