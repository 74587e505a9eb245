using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Velrenia.Tests
{
    /// <summary>The portal stand-in and its FTP server on free ports, with the app's setting pointed at them.</summary>
    public sealed class Portal : IDisposable
    {
        public readonly global::Portal.Server Server;

        public Portal()
        {
            int http = FreePort(), ftp = FreePort();
            Server = new global::Portal.Server(Path.Combine(AppContext.BaseDirectory, "portal.json"), http, ftp, Directory.CreateTempSubdirectory().FullName);
            Environment.SetEnvironmentVariable("MADACTYLO_LOGIN_URL", "http://127.0.0.1:" + http);
            Environment.SetEnvironmentVariable("MADACTYLO_PORTAL_URL", "http://127.0.0.1:" + http);
            Environment.SetEnvironmentVariable("MADACTYLO_FTP_URL", "ftp://127.0.0.1:" + ftp + "/");
            for (DateTime until = DateTime.UtcNow.AddSeconds(10); ; System.Threading.Thread.Sleep(100))
            {
                try
                {
                    new TcpClient("127.0.0.1", ftp).Dispose();
                    break;
                }
                catch (SocketException) when (DateTime.UtcNow < until) { }
            }
        }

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
            Assert.Contains("toast: Identifiant ou mot de passe erroné. 0", phone.Screen);

            phone.Run("type password secret1", "click buttoncon");
            Assert.StartsWith("== MainActivity", phone.Screen);
            Assert.Contains("toast: Vous êtes connecté 10042", phone.Screen);
            string prefs = File.ReadAllText(Path.Combine(phone.Root, "data", Android.Runtime.Host.Package, "shared_prefs", "userPrefs.xml"));
            foreach (string saved in new[] { ">test1<", ">secret1<", ">10042<", "name=\"loged\" value=\"true\"" }) Assert.Contains(saved, prefs);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Upload_sends_the_dictation_with_its_choices_then_deletes_it_unless_kept(bool keep)
        {
            var phone = LoggedIn();
            if (keep) phone.Run("click parametres", "check dict_no_supp", "back");
            string folder = phone.Dictation("Morel 1 2 2026 10 0 " + (keep ? 1 : 0), 1000, false, "Morel-00 00 00.jpg");
            string name = Path.GetFileName(folder);

            phone.Run("longclick dictees 0");
            Assert.Contains("client: TextView \"Morel\"", phone.Screen);
            Assert.Contains("nombre: TextView \"1\"", phone.Screen);
            Assert.Contains("0: --Aucun-- (selected)", phone.Screen);
            phone.Run("select model_spinner 1", "select delais_spinner 1", "click upload");

            Assert.Contains("-- dialog message \"Tous vos fichiers ont été envoyés.\"", phone.Screen);
            string sent = Path.Combine(portal.Server.Folder, name);
            Assert.Equal(new[] { name + ".mp3", "Morel-00 00 00.jpg", "Readme.txt" }, Directory.GetFiles(sent).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            Assert.StartsWith("Modèle : Courrier  Délai : Express: ", File.ReadAllText(Path.Combine(sent, "Readme.txt")));
            Assert.Equal(keep, Directory.Exists(folder));

            phone.Run("press Retourner à l'accueil");
            Assert.StartsWith("== MainActivity", phone.Screen);
        }

        [Fact]
        public void Upload_while_logged_out_opens_the_login_screen()
        {
            var phone = new Phone();
            phone.Dictation("Morel 1 2 2026 11 0 0", 300);

            phone.Run("longclick dictees 0");

            Assert.StartsWith("== ConnexionActivity", phone.Screen);
        }
    }
}
