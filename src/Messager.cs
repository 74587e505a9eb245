using Android.Content;

namespace Velrenia
{
    /// <summary>
    /// Tells whether the user's session is active, as ConnexionActivity records it in userPrefs.
    /// </summary>
    class Messager
    {
        public bool isActive(Context context)
        {
            return context.GetSharedPreferences("userPrefs", FileCreationMode.Private).GetBoolean("loged", false);
        }
    }
}
