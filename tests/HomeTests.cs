using Xunit;

namespace Velrenia.Tests
{
    public class HomeTests
    {
        [Fact]
        public void Home_opens_with_its_buttons_and_its_list()
        {
            // A new Phone has no dictations, so the home list holds no items.
            var phone = new Phone();

            Assert.StartsWith("== MainActivity \"Ma Dactylo\"", phone.Screen);
            foreach (string button in new[] { "dictee_photo", "dictaphone", "dictee_video", "connexion", "parametres" })
                Assert.Contains("  " + button + ": Button", phone.Screen);
            Assert.Contains("dictees: ListView items 0", phone.Screen);
        }

        /// <summary>
        /// The three dictation buttons first ask for the client's name in a dialog. Connexion and
        /// Parametres show their screen at once.
        /// </summary>
        [Theory]
        [InlineData("connexion", "ConnexionActivity", "identifiant: EditText")]
        [InlineData("parametres", "ParametresActivity", "Stockage: ListPreference")]
        [InlineData("dictee_photo", "TakePhotoActivity", "-- dialog \"Nom du client:\"")]
        [InlineData("dictaphone", "DictaphoneActivity", "-- dialog \"Nom du client:\"")]
        [InlineData("dictee_video", "VideoActivity", "-- dialog \"Nom du client:\"")]
        public void Each_button_opens_its_screen(string button, string activity, string shown)
        {
            var phone = new Phone();

            phone.Run("click " + button);

            Assert.StartsWith("== " + activity, phone.Screen);
            Assert.Contains(shown, phone.Screen);
        }
    }
}
