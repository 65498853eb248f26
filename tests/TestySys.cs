/*
 * Checks the system side of both services against the shared test database: user lists per module,
 * login and logout with a session token, device kind and document kinds, the answer conventions of
 * Polaczenie_Baza, and the error report written to the mail folder. Each test builds fresh service
 * objects, so state passes between calls only through the database, where a login stores the token
 * that later calls must match. The "Baza" collection keeps these tests from running in parallel
 * with the other classes of that collection. Mail reports are found by comparing the folder
 * listing before and after a call, and each new file is decoded with Odkoduj.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace briralor.Testy
{
    // użytkownicy, logowanie, urządzenie i rodzaje dokumentów obu serwisów, odpowiedzi Polaczenie_Baza i raport błędu pocztą
    [Collection("Baza")]
    public class TestySys
    {
        /// <summary>
        /// Session token sent at login and expected on every later call; a copy with a different
        /// last part serves as a rejected token.
        /// </summary>
        const string G = "1234567890-1-2-3";

        [Fact]
        public void Uzytkownicy_modulu()
        {
            // Names are joined with '#'; the last two arguments narrow the list to one name, and a
            // filter with no match gives the marker "!pusta!" instead of an empty string.
            Assert.Equal("Kowalski#Nowak", new ws_wydawka().SYS_ListaUserow("", "", "1", "", ""));
            Assert.Equal("Kowalski", new ws_wydawka().SYS_ListaUserow("", "", "1", "K1", "Hala"));
            Assert.Equal("!pusta!", new ws_wydawka().SYS_ListaUserow("", "", "1", "", "Sklep"));
            // The magazine service takes one more argument and lists the users of module "2".
            Assert.Equal("Nowak#Zieliński", new ws_emagwyrobow().SYS_ListaUserow("", "", "2", "", "", ""));
        }

        [Fact]
        public void Logowanie_i_wylogowanie_ewydawki()
        {
            var s = new ws_wydawka();
            // A successful login writes the token into the user's row, as the SQL read right after
            // shows.
            Assert.Equal("ok", s.SYS_CzyLogowanieOk("Kowalski", G, "1", "K1", "tajne"));
            Assert.Equal(new[] { G }, Dane.Sql("select ActEWydawka_z from UZYTKOWNICY where nazwisko_uzytkownika='Kowalski'"));
            // The first logout answers "!pusta!" and a second logout with the same token fails.
            Assert.Equal("!pusta!", s.SYS_Wyloguj("Kowalski", G, "1"));
            Assert.StartsWith("Błąd", s.SYS_Wyloguj("Kowalski", G, "1"));
            // po wylogowaniu token jest pusty: pusty token nie otwiera serwisu
            Assert.Equal("Błąd", s.Wypisz_rodzaje_dokumentow("Kowalski", "", "1", ""));
            // Each refused login gives a message that starts with "Błąd:" and names the cause.
            Assert.StartsWith("Błąd: złe hasło", s.SYS_CzyLogowanieOk("Kowalski", G, "1", "K1", "zle"));
            // The name holds a quote, yet the answer is still the missing-user message and not an
            // SQL failure.
            Assert.StartsWith("Błąd: brak użytkownika", s.SYS_CzyLogowanieOk("O'Brien", G, "1", "K1", "x"));
            Assert.StartsWith("Błąd: brak dostępu na stanowisku", s.SYS_CzyLogowanieOk("Nowak", G, "1", "K1", "nowe"));
        }

        [Fact]
        public void Logowanie_i_wylogowanie_magazynu()
        {
            var s = new ws_emagwyrobow();
            // The user of module 1 is refused in module 2; SYS_CzyLogowanieOkaxMag is a second
            // login entry that accepts another user.
            Assert.StartsWith("Błąd: brak dostępu do modułu", s.SYS_CzyLogowanieOk("Kowalski", G, "2", "", "tajne"));
            Assert.Equal("ok", s.SYS_CzyLogowanieOkaxMag("Zieliński", G, "2", "", "z"));
            Assert.Equal("ok", s.SYS_CzyLogowanieOk("Nowak", G, "2", "K2", "nowe"));
            Assert.Equal("!pusta!", s.SYS_Wyloguj("Nowak", G, "2"));
            // Dane.Sql joins columns with '|', so "|" means both token columns of the user are
            // empty after logout.
            Assert.Equal(new[] { "|" }, Dane.Sql("select ActEMpMw_z, ActEWydawka_z from UZYTKOWNICY where nazwisko_uzytkownika='Nowak'"));
        }

        [Fact]
        public void Urzadzenie_i_rodzaje_dokumentow()
        {
            // Device "2" is of kind "eMag"; an unknown device gives "!pusta!".
            Assert.Equal("eMag", new ws_emagwyrobow().SYS_rodzaj_z_ID_urzadzenia("", "", "2"));
            Assert.Equal("!pusta!", new ws_wydawka().SYS_rodzaj_z_ID_urzadzenia("", "", "99"));
            var w = new ws_wydawka();
            var m = new ws_emagwyrobow();
            Assert.Equal("ok", w.SYS_CzyLogowanieOk("Kowalski", G, "1", "", "tajne"));
            Assert.Equal("ok", m.SYS_CzyLogowanieOk("Nowak", G, "2", "K2", "nowe"));
            // Each service returns its own document kinds, joined with '#'.
            Assert.Equal("WYDANIANIE ODBIORCY/ASORTYMENT#WYDANIANIE ASORTYMENT/ODBIORCY", w.Wypisz_rodzaje_dokumentow("Kowalski", G, "1", ""));
            Assert.Equal("WYDANIA/ZWROTY PRODUKTÓW#WYDANIA/PRZYJĘCIA KOSZY#WYDRUK", m.Wypisz_rodzaje_dokumentow("Nowak", G, "2", ""));
            // token inny niż zapisany przy logowaniu, token modułu ewydawki w serwisie magazynu
            Assert.Equal("Błąd", w.Wypisz_rodzaje_dokumentow("Kowalski", "1234567890-1-2-9", "1", ""));
            Assert.Equal("Błąd", m.Wypisz_rodzaje_dokumentow("Kowalski", G, "2", ""));
        }

        [Fact]
        public void Polaczenie_Baza_pusta_i_blad()
        {
            // NIP and WersjaPr are filled when the object is built from the connection name and
            // mode.
            var pb = new Polaczenie_Baza("mainsub", "SQL_Authentication", "testy");
            Assert.Equal("1234567890", pb.NIP);
            Assert.StartsWith("24.MSSQL.6.1", pb.WersjaPr);
            string[] kol = { "nazwa" };
            // IDwagi=0 matches no row, and each "pusta" variant answers "!pusta!", the array
            // variant as a one-element array.
            Assert.Equal("!pusta!", pb.SQL_Select_ciag_PZ_pusta("", "", "", "select nazwa from s_wagi where IDwagi=0", kol));
            Assert.Equal("!pusta!", pb.SQL_SelectStr_pusta("", "", "", "select nazwa from s_wagi where IDwagi=0", kol, "#", "!@$!"));
            Assert.Equal(new[] { "!pusta!" }, pb.SQL_Selectpusta("", "", "", "select nazwa from s_wagi where IDwagi=0", kol));
            // pusta pierwsza wartość też ma po sobie #
            Assert.Equal("#eWydawka", pb.SQL_Select_ciag_PZ("", "", "", "select RodzajAso, nazwa from s_wagi where IDwagi=1", new[] { "RodzajAso", "nazwa" }));
            // A missing table makes SQL_Select and SQL_SelectStr answer "Błąd" instead of
            // throwing.
            Assert.Equal(new[] { "Błąd" }, pb.SQL_Select("", "", "", "select nazwa from brak_tabeli", kol));
            Assert.Equal("Błąd", pb.SQL_SelectStr("", "", "", "select nazwa from brak_tabeli", kol, "#", "!@$!"));
            // An update that touches no row answers "Brak"; WykonajIIN returns text that names the
            // exception type.
            Assert.Equal("Brak", pb.WykonajUPD("", "", "", "update s_wagi set nazwa='x' where IDwagi=0"));
            Assert.Contains("SqlException", pb.WykonajIIN("", "", "", "insert into brak_tabeli values (1)"));
        }

        [Fact]
        public void Blad_zadania_z_Debug_zostawia_raport_w_poczcie()
        {
            // Reports land as files in "poczta" under the test base directory; the folder is
            // created first so that the listing taken before the call works on the first run.
            string poczta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "poczta");
            Directory.CreateDirectory(poczta);
            var przed = Directory.GetFiles(poczta);
            var s = new ws_wydawka();
            Assert.Equal("ok", s.SYS_CzyLogowanieOk("Kowalski", G, "1", "", "tajne"));
            // The course argument "x" fails to parse, so the service answers "Błąd" and mails a
            // report naming the method and FormatException.
            Assert.Equal("Błąd", s.Wypisz_Kursy("Kowalski", G, "1", "x", ""));
            var raporty = Directory.GetFiles(poczta).Except(przed).Select(Odkoduj).ToList();
            Assert.Contains(raporty, r => r.Contains("Subject: Błąd w WSerwis:1234567890:2406:") && r.Contains("BłądWypisz_Kursy:System.FormatException"));
            // dologuIU wysyła raport tylko dla wiadomości zaczętej od "Błąd:"; krótka wiadomość nie jest błędem
            var pb = new Polaczenie_Baza("mainsub", "SQL_Authentication", "testy");
            przed = Directory.GetFiles(poczta);
            pb.dologuIU("", "", "", "ok");
            // The upper-case prefix also triggers a report, so exactly one new file is expected
            // from these two calls.
            pb.dologuIU("", "", "", "BŁĄD:x");
            raporty = Directory.GetFiles(poczta).Except(przed).Select(Odkoduj).ToList();
            Assert.Single(raporty);
            Assert.Contains("Subject: Błąd w WSerwis:1234567890:2406:", raporty[0]);
            Assert.EndsWith("BŁĄD:x", raporty[0].TrimEnd());
        }

        // nagłówki rozwinięte i słowa =?utf-8?Q?...?=, treść base64
        static string Odkoduj(string plik)
        {
            // The text is split at blank lines; the first part holds the headers, and all other
            // parts are joined and decoded as base64 UTF-8.
            string[] czesci = Regex.Split(File.ReadAllText(plik), "\r?\n\r?\n");
            // Encoded words separated only by whitespace are merged first, so a multibyte
            // character split across two words decodes whole; then "=XX" becomes a byte, '_' a
            // space, and any other character is kept as its own byte.
            string naglowki = Regex.Replace(Regex.Replace(czesci[0], @"\?=\s+=\?", "?==?"), @"=\?utf-8\?Q\?(.*?)\?=", m =>
                Encoding.UTF8.GetString(Regex.Matches(m.Groups[1].Value, "=([0-9A-F]{2})|(.)").Cast<Match>()
                    .Select(z => z.Groups[1].Success ? Convert.ToByte(z.Groups[1].Value, 16) : (byte)(z.Value == "_" ? ' ' : z.Value[0])).ToArray()), RegexOptions.IgnoreCase);
            // Folded header lines are unfolded, so a long Subject can be matched as one string.
            return Regex.Replace(naglowki, @"\r?\n\s+", "") + "\n" + Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(czesci.Skip(1))));
        }
    }
}
