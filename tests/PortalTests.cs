/*
 * Exercises login and dictation upload against a local portal HTTP server and FTP server, driving
 * the app through a Phone with text commands and checking the screen it prints. The Portal fixture
 * starts once for the "portal" collection, picks two free loopback ports and points the app's
 * login, portal and FTP address variables at them. Tests that need a bad address swap a variable,
 * or the upload task's static domainUrl field, and restore it in a finally block so later tests in
 * the shared collection still reach the server. LoggedIn gives a phone signed in as test1, which
 * the upload tests build on.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Velrenia.Activities;
using Xunit;

namespace Velrenia.Tests
{
    /// <summary>The portal stand-in and its FTP server on free ports, with the app's setting pointed at them.</summary>
    public sealed class Portal : IDisposable
    {
        /// <summary>
        /// Shared by every test in the collection; its Folder is where uploaded dictation folders
        /// arrive.
        /// </summary>
        public readonly global::Portal.Server Server;

        public Portal()
        {
            int http = FreePort(), ftp = FreePort();
            // The server reads portal.json from the test output folder and stores what it receives
            // in a new temporary directory.
            Server = new global::Portal.Server(Path.Combine(AppContext.BaseDirectory, "portal.json"), http, ftp, Directory.CreateTempSubdirectory().FullName);
            // Environment variables are process-wide, so every app launch after this point sees
            // these addresses.
            Environment.SetEnvironmentVariable("MADACTYLO_LOGIN_URL", "http://127.0.0.1:" + http);
            Environment.SetEnvironmentVariable("MADACTYLO_PORTAL_URL", "http://127.0.0.1:" + http);
            Environment.SetEnvironmentVariable("MADACTYLO_FTP_URL", "ftp://127.0.0.1:" + ftp + "/");
            // Polls the FTP port every 100 ms for up to 10 seconds; once the deadline passes the
            // filter no longer matches and the SocketException escapes, failing the fixture.
            for (DateTime until = DateTime.UtcNow.AddSeconds(10); ; System.Threading.Thread.Sleep(100))
            {
                try
                {
                    // A connection that opens shows the FTP listener is up; it is closed at once.
                    new TcpClient("127.0.0.1", ftp).Dispose();
                    break;
                }
                catch (SocketException) when (DateTime.UtcNow < until) { }
            }
        }

        /// <summary>
        /// Binding to port 0 lets the system choose an unused port; stopping the listener releases
        /// it for the server to bind.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("portal")]
    public class PortalCollection : ICollectionFixture<Portal> { }

    [Collection("portal")]
    public class PortalTests
    {
        readonly Portal portal;

        public PortalTests(Portal portal) { this.portal = portal; }

        /// <summary>
        /// Uses the same identifier and password that the first test shows the portal accepts.
        /// </summary>
        internal static Phone LoggedIn()
        {
            var phone = new Phone();
            phone.Run("click connexion", "type identifiant test1", "type password secret1", "click buttoncon");
            return phone;
        }

        [Fact]
        public void Login_with_a_wrong_password_stays_then_with_the_right_one_opens_the_home()
        {
            var phone = new Phone();
            phone.Run("click connexion", "type identifiant test1", "type password faux", "click buttoncon");
            Assert.StartsWith("== ConnexionActivity", phone.Screen);
            // The toast ends with a number: 0 on refusal, 10042 after the right password, and
            // 10042 is then saved to userPrefs.xml.
            Assert.Contains("toast: Identifiant ou mot de passe erroné. 0", phone.Screen);

            phone.Run("type password secret1", "click buttoncon");
            Assert.StartsWith("== MainActivity", phone.Screen);
            Assert.Contains("toast: Vous êtes connecté 10042", phone.Screen);
            // userPrefs.xml under the device's data folder must hold the identifier, password,
            // that number and the loged flag.
            string prefs = File.ReadAllText(Path.Combine(phone.Root, "data", Android.Runtime.Host.Package, "shared_prefs", "userPrefs.xml"));
            foreach (string saved in new[] { ">test1<", ">secret1<", ">10042<", "name=\"loged\" value=\"true\"" }) Assert.Contains(saved, prefs);
        }

        /// <summary>An address where nothing listens, or one of the portal's that answers but not as asked.</summary>
        static string Broken(string address, string portal) => address.StartsWith("/") ? portal + address : address;

        [Theory]
        [InlineData("http://127.0.0.1:1")]
        [InlineData("/app.getmodele.php?x=")]
        public void Login_without_an_idgens_from_the_portal_stays_on_the_login_screen(string address)
        {
            var phone = new Phone();
            string portal = Environment.GetEnvironmentVariable("MADACTYLO_LOGIN_URL");
            // The first case has nothing listening on port 1; the second turns
            // "/app.getmodele.php?x=" into that path on the portal's own HTTP port, which answers
            // but not as the login expects.
            Environment.SetEnvironmentVariable("MADACTYLO_LOGIN_URL", Broken(address, portal));
            // Restored even if a command throws, because the fixture serves the whole collection.
            try { phone.Run("click connexion", "type identifiant test1", "type password secret1", "click buttoncon"); }
            finally { Environment.SetEnvironmentVariable("MADACTYLO_LOGIN_URL", portal); }

            Assert.StartsWith("== ConnexionActivity", phone.Screen);
            Assert.Contains("toast: Identifiant ou mot de passe erroné.", phone.Screen);
        }

        [Theory]
        [InlineData("http://127.0.0.1:1")]
        [InlineData("/absent")]
        public void Upload_screen_without_the_models_and_delays_says_so_and_goes_home(string address)
        {
            var phone = LoggedIn();
            phone.Dictation("Morel 1 2 2026 12 0 0", 300);
            // The upload screen takes its address from this static field rather than the
            // environment, so it is swapped by reflection.
            FieldInfo site = typeof(UploadActivity.BackGroundTask).GetField("domainUrl", BindingFlags.NonPublic | BindingFlags.Static);
            string portal = (string)site.GetValue(null);
            site.SetValue(null, Broken(address, portal));
            // Long-clicking the first dictation opens the upload screen, which fetches the models
            // and delays from domainUrl.
            try { phone.Run("longclick dictees 0"); }
            finally { site.SetValue(null, portal); }

            Assert.Contains("-- dialog message \"Veuillez vérifier votre connexion internet et réessayer plus tard.\" [OK]", phone.Screen);
            phone.Run("press OK");
            Assert.StartsWith("== MainActivity", phone.Screen);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Upload_sends_the_dictation_with_its_choices_then_deletes_it_unless_kept(bool keep)
        {
            var phone = LoggedIn();
            // Checking dict_no_supp in the settings keeps the dictation after it is sent.
            if (keep) phone.Run("click parametres", "check dict_no_supp", "back");
            // Client Morel and count 1 come back on the upload screen; the last field follows
            // keep, so the two runs give different folder names on the shared server.
            string folder = phone.Dictation("Morel 1 2 2026 10 0 " + (keep ? 1 : 0), 1000, false, "Morel-00 00 00.jpg");
            string name = Path.GetFileName(folder);

            phone.Run("longclick dictees 0");
            Assert.Contains("client: TextView \"Morel\"", phone.Screen);
            Assert.Contains("nombre: TextView \"1\"", phone.Screen);
            Assert.Contains("0: --Aucun-- (selected)", phone.Screen);
            // Picks the first entry after --Aucun-- in each spinner, which the Readme records as
            // Courrier and Express.
            phone.Run("select model_spinner 1", "select delais_spinner 1", "click upload");

            Assert.Contains("-- dialog message \"Tous vos fichiers ont été envoyés.\"", phone.Screen);
            string sent = Path.Combine(portal.Server.Folder, name);
            // The recording arrives as .mp3 though saved as .3gpp, next to the photo and a Readme;
            // the ordinal sort makes the comparison independent of directory order.
            Assert.Equal(new[] { name + ".mp3", "Morel-00 00 00.jpg", "Readme.txt" }, Directory.GetFiles(sent).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            Assert.StartsWith("Modèle : Courrier  Délai : Express: ", File.ReadAllText(Path.Combine(sent, "Readme.txt")));
            // Without the setting, the local folder is deleted after a successful send.
            Assert.Equal(keep, Directory.Exists(folder));

            phone.Run("press Retourner à l'accueil");
            Assert.StartsWith("== MainActivity", phone.Screen);
            if (keep)
            {
                // Sent again, into the folder the server already has.
                phone.Run("longclick dictees 0", "click upload");
                Assert.Contains("-- dialog message \"Tous vos fichiers ont été envoyés.\"", phone.Screen);
            }
        }

        [Fact]
        public void Upload_refused_by_the_FTP_server_says_so_at_once_and_keeps_the_recording()
        {
            var phone = LoggedIn();
            string folder = phone.Dictation("Morel 1 2 2026 13 0 0", 300);
            // The password changed on the portal since this login.
            string prefs = Path.Combine(phone.Root, "data", Android.Runtime.Host.Package, "shared_prefs", "userPrefs.xml");
            // The app stays logged in, so the upload goes ahead and reaches the FTP server with
            // the wrong password.
            File.WriteAllText(prefs, File.ReadAllText(prefs).Replace(">secret1<", ">faux<"));

            var clock = System.Diagnostics.Stopwatch.StartNew();
            phone.Run("longclick dictees 0", "click upload");

            Assert.Contains("-- dialog message \"Veuillez vérifier votre connexion internet et réessayer plus tard.\"", phone.Screen);
            // The refusal must be reported within 10 seconds of the click.
            Assert.InRange(clock.Elapsed.TotalSeconds, 0, 10);
            // The .3gpp recording remains in its folder because the send failed.
            Assert.True(File.Exists(Path.Combine(folder, Path.GetFileName(folder) + ".3gpp")));
        }

        [Fact]
        public void Upload_while_logged_out_opens_the_login_screen()
        {
            // A fresh device folder has no saved login, so the long-click sends the user to
            // ConnexionActivity.
            var phone = new Phone();
            phone.Dictation("Morel 1 2 2026 11 0 0", 300);

            phone.Run("longclick dictees 0");

            Assert.StartsWith("== ConnexionActivity", phone.Screen);
        }
    }
}
