/*
 * Checks the settings screen's storage choice and keep-after-send checkbox, and push-message
 * handling, by driving Phone commands and reading the app's default shared preferences file. It
 * joins the "portal" collection so it shares the portal fixture, which the push test needs to log
 * in through PortalTests.LoggedIn.
 */
using System;
using System.IO;
using Android.Runtime;
using Xunit;

namespace Velrenia.Tests
{
    [Collection("portal")]
    public class SettingsTests
    {
        [Fact]
        public void Settings_put_the_next_dictation_on_the_SD_card_and_keep_the_checkbox()
        {
            // An sdcard1 folder under the device root makes Carte SD appear as a second storage
            // option.
            var phone = new Phone(sdCard: true);
            phone.Run("click parametres");
            Assert.Contains("0: Mémoire du téléphone = 0\n    1: Carte SD = 1", phone.Screen);

            phone.Run("select Stockage 1", "check dict_no_supp", "back");
            Assert.StartsWith("== MainActivity", phone.Screen);
            string prefs = File.ReadAllText(Path.Combine(phone.Root, "data", Host.Package, "shared_prefs", Host.Package + "_preferences.xml"));
            Assert.Contains("<string name=\"Stockage\">1</string>", prefs);
            Assert.Contains("<boolean name=\"dict_no_supp\" value=\"true\" />", prefs);

            // Records about half a second on the chosen storage and returns home; the new
            // dictation must be the only folder on the card and the first row of the list.
            phone.Run("click dictaphone", "type dialog Noir", "press OK", "click start", "wait 0.5", "click stop", "back");
            string card = Path.Combine(phone.Root, "sdcard1", "Android", "data", Host.Package, "files");
            string name = Path.GetFileName(Assert.Single(Directory.GetDirectories(card)));
            Assert.Contains("0: " + name, phone.Screen);
        }

        [Fact]
        public void Storage_offers_the_phone_memory_alone_without_an_SD_card()
        {
            var phone = new Phone();
            phone.Run("click parametres");

            // Without sdcard1 the list holds only the phone-memory entry and goes straight on to
            // dict_no_supp.
            Assert.Contains("value 0\n    0: Mémoire du téléphone = 0\n  dict_no_supp", phone.Screen);
        }

        [Fact]
        public void Push_message_shows_a_notification_that_opens_it_and_a_new_token_is_logged()
        {
            var phone = PortalTests.LoggedIn();
            // A push with no text posts no notification.
            phone.Run("push");
            Assert.StartsWith("== MainActivity", phone.Screen);
            Assert.DoesNotContain("notification:", phone.Screen);

            phone.Run("push Votre dictée est prête");
            Assert.Contains("notification: Messager de Ma Dactylo: Votre dictée est prête", phone.Screen);

            phone.Run("notification");
            Assert.StartsWith("== NotificationShow", phone.Screen);
            Assert.Contains("message: TextView \"Votre dictée est prête\"", phone.Screen);

            // The token line is written to the error stream, so it is captured by swapping
            // Console.Error and restored in finally.
            var log = new StringWriter();
            TextWriter error = Console.Error;
            Console.SetError(log);
            try { phone.Run("token"); }
            finally { Console.SetError(error); }
            Assert.Contains("D/Token rafraichi:: " + Firebase.Iid.FirebaseInstanceId.Instance.Token, log.ToString());
        }

        [Fact]
        public void Push_message_while_logged_out_posts_nothing()
        {
            var phone = new Phone();
            phone.Run("push Votre dictée est prête");
            Assert.DoesNotContain("notification:", phone.Screen);

            // Logged out, the notification command finds nothing to open.
            Assert.StartsWith("! no notification", phone.Run("notification"));
        }
    }
}
