/*
 * Copies connection and logging settings from appSettings into public string fields, reading each
 * under a key equal to its field name.
 */
using System.Configuration;

namespace briralor
{
    //ustawienia połączenia i logowania z appSettings (Web.config aplikacji, App.config testów)
    public class Konfiguracja
    {
        public string Server = "", Baza = "", Login = "", Haslo = "";
        public string Debug = "";
        public string Pskr = "", S_partie = "";

        /// <summary>
        /// Until this runs, every field stays an empty string, so call it before using the
        /// settings.
        /// </summary>
        public void Ustaw()
        {
            Server = Odczytaj("Server");
            Baza = Odczytaj("Baza");
            Login = Odczytaj("Login");
            Haslo = Odczytaj("Haslo");
            Debug = Odczytaj("Debug");
            Pskr = Odczytaj("Pskr");
            S_partie = Odczytaj("S_partie");
        }

        private string Odczytaj(string nazwa)
        {
            // A missing key gives an empty string rather than null, so callers need no null
            // checks.
            return ConfigurationManager.AppSettings[nazwa] ?? "";
        }
    }
}
