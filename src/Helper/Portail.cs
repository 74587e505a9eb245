namespace Velrenia.Helper
{
    /// <summary>
    /// The portal's addresses: login, portal and FTP, from the environment (an AndroidEnvironment
    /// file on the phone), by default the service's own.
    /// </summary>
    static class Portail
    {
        public static string Connexion => Lire("MADACTYLO_LOGIN_URL", "https://www.dictation-service.example");

        public static string Site => Lire("MADACTYLO_PORTAL_URL", "https://www.transcription-portal.example");

        public static string Ftp => Lire("MADACTYLO_FTP_URL", "ftp://ftp.transcription-portal.example/");

        static string Lire(string nom, string defaut)
        {
            return System.Environment.GetEnvironmentVariable(nom) ?? defaut;
        }
    }
}
