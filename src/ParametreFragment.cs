/*
 * Settings screen built from the MainPreferences XML that limits the "Stockage" list to the
 * storage the device offers. The directories come from the passed context or, after the system
 * re-creates the fragment, from its activity.
 */
using Android.Content;
using Android.OS;
using Android.Preferences;
namespace Velrenia
{
    class ParametreFragment: PreferenceFragment
    {
        private Context _context;

        public ParametreFragment(Context c)
        {
            _context = c;
        }

        /// <summary>
        /// The one the system uses when it creates the fragment again; the context is then its activity.
        /// </summary>
        public ParametreFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            AddPreferencesFromResource(Resource.Xml.MainPreferences);

            ListPreference lp = (ListPreference)FindPreference("Stockage");

            // Index 0 is primary storage and later entries are secondary volumes; an entry is null
            // when that volume is unavailable.
            Java.IO.File[] dirs = (_context ?? Activity).GetExternalFilesDirs(null);

            // Only a non-null second directory adds the SD card choice with value "1"; every other
            // case leaves phone memory, "0".
            if (dirs != null && dirs.Length >= 2)
            {
                if (dirs[1] != null)
                {
                    lp.SetEntries(new[] { "Mémoire du téléphone", "Carte SD" });
                    lp.SetEntryValues(new[] { "0", "1" });
                }
                else
                {
                    lp.SetEntries(new[] { "Mémoire du téléphone" });
                    lp.SetEntryValues(new[] { "0" });
                }
            }
            else
            {
                lp.SetEntries(new[] { "Mémoire du téléphone" });
                lp.SetEntryValues(new[] { "0" });
            }
        }
    }
}
