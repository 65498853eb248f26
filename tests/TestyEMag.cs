/*
 * Tests the warehouse service against data from dane.sql. Each call uses a fresh service from S(),
 * logged in with fixed user, token, station, password and module. Results are compared as text
 * ('#' lists, "~~" fields, "Błąd" prefixes), and tables are checked directly through Dane.Sql.
 */
using System.Linq;
using Xunit;

namespace briralor.Testy
{
    // zadania magazynu serwisu ws_emagwyrobow, na danych z dane.sql
    [Collection("Baza")]
    public class TestyEMag
    {
        /// <summary>
        /// Tests that pass "1234567890-1-2-9" instead of G use a token other than the logged-in one
        /// and expect exactly "Błąd".
        /// </summary>
        const string U = "Nowak", G = "1234567890-1-2-3";
        // serwis po zalogowaniu użytkownika tokenem G, jak telefon
        static ws_emagwyrobow S() { var s = new ws_emagwyrobow(); s.SYS_CzyLogowanieOk(U, G, "2", "K2", "nowe"); return s; }

        [Fact]
        public void Kursy_magazynu()
        {
            Assert.Equal("1#2#3#", S().Magazyn_Wypisz_Kursy(U, G, "2"));
        }

        [Fact]
        public void Trasy_z_zamowieniami_na_dzien_magazynu()
        {
            // The route order is not fixed, so routes are sorted before comparing.
            Assert.Equal(new[] { "TRASA A", "TRASA B" }, S().Wypisz_kierowcy_konh_skrot(U, G, "2", "1").Split('#').OrderBy(t => t));
            Assert.Equal("TRASA B", S().Wypisz_kierowcy_konh_skrot(U, G, "2", "2"));
        }

        [Fact]
        public void Odbiorcy_trasy()
        {
            Assert.Equal("SKLEP1", S().Wypisz_odbiorcy_konh_skrot(U, G, "2", "1", "TRASA A"));
            Assert.Equal("SKLEP3", S().Wypisz_odbiorcy_konh_skrot(U, G, "2", "1", "TRASA B"));
        }

        [Fact]
        public void Naglowek_dokumentu_w_kazdej_tablicy()
        {
            foreach (string tablica in new[] { "DOK_PZ", "DOK_MMZ", "DOK_PRS", "DOK_PZS", "dok_fak" })
            {
                // substring from position 3 skips the "1/" of each table's first number, leaving
                // month/year/warehouse. Contractor "Sklep Pierwszy" is expected to be id 1.
                string id = S().Dodaj_DOK(U, G, "2", tablica, "Sklep Pierwszy", "główny", "główny", "", "", "", "", "");
                Assert.Equal(new[] { "1|" + System.DateTime.Now.Month + "/" + System.DateTime.Now.Year + "/główny" },
                    Dane.Sql("select konh_id, substring(ddout_numer, 3, 30) from " + tablica + " where ddout_id=" + id));
            }
            // A second DOK_PZ document gets number 2, even without a contractor.
            Assert.StartsWith("2/", Dane.Sql("select ddout_numer from dok_pz where ddout_id=" + S().Dodaj_DOK(U, G, "2", "DOK_PZ", "", "główny", "", "", "", "", "", ""))[0]);
            // urządzenia naraz: każde dostaje id swojego dokumentu, numery się nie powtarzają
            var ids = Enumerable.Range(0, 16).AsParallel().WithDegreeOfParallelism(16)
                .Select(i => S().Dodaj_DOK(U, G, "2", "DOK_ZAK", "Sklep Pierwszy", "główny", "", "", "", "", "", "")).ToList();
            Assert.Equal(16, ids.Distinct().Count());
            Assert.Equal(16, Dane.Sql("select distinct num_ndok from dok_zak").Count);
        }

        [Fact]
        public void Dokument_trasy_pozycja_i_kosze()
        {
            string id = S().Dodaj_DOK_trasa(U, G, "2", "dok_mw", "TRASA A", "główny", "", "Piekarnia", "", "1", "1", "");
            Assert.True(int.Parse(id) > 1);
            // An identical second call returns the same id instead of adding a header.
            Assert.Equal(id, S().Dodaj_DOK_trasa(U, G, "2", "dok_mw", "TRASA A", "główny", "", "Piekarnia", "", "1", "1", ""));
            Assert.EndsWith("/główny/Piekarnia/MW", Dane.Sql("select ddout_numer from dok_mw where ddout_id=" + id)[0]);
            // A known product gives "wykonano", an unknown one a text starting with "Błąd", and a
            // foreign token exactly "Błąd".
            Assert.Equal("wykonano", S().Dodaj_Pozycje_naz_skrot(U, G, "2", "dok_mw", id, "CHLEB", "5", "Piekarnia", "", ""));
            Assert.StartsWith("Błąd", S().Dodaj_Pozycje_naz_skrot(U, G, "2", "dok_mw", id, "NIEMA", "5", "Piekarnia", "", ""));
            Assert.Equal("Błąd", S().Dodaj_Pozycje_naz_skrot(U, "1234567890-1-2-9", "2", "dok_mw", id, "CHLEB", "5", "Piekarnia", "", ""));
            Assert.Equal("CHLEB ~~ Chleb wiejski~~bo:~~ 5.000~~wyd:~~ 5.000~~przyj:~~ ",
                S().WydaiaPrzyjeciaMWMPKosze(U, G, "2", "TRASA A", "P", "główny", "", "Piekarnia", "1", ""));
        }

        [Fact]
        public void Wydania_przyjecia_i_ilosc_kierowcy()
        {
            Assert.Equal("CHLEB ~~ Chleb wiejski~~wyd:~~ 10.000~~przyj:~~ 3.000~~kier:~~ 5.000~~grupa:~~ Pieczywo~~modyfikowano:~~ 1",
                S().WydaiaPrzyjeciaMWMP(U, G, "2", "TRASA B", "P", "główny", "", "Piekarnia", "2", "1", "Piekarnia", "", ""));
        }

        [Fact]
        public void Wydruk_dokumentow_mw_trasy()
        {
            string id = S().Dodaj_DOK_trasa(U, G, "2", "dok_mw", "TRASA B", "główny", "", "Piekarnia", "", "3", "1", "");
            Assert.Equal("Błąd", S().Drukuj(U, "1234567890-1-2-9", "2", "EMAG:KIER:WYDRUK", "główny", "TRASA B", "Piekarnia", "3", "1", ""));
            // A successful print adds one queue row with the user, device 2 and the document id;
            // an unknown printout name gives Drukuj-BrakWydruku.
            Assert.Equal("Drukuj-OK:'EMAG:KIER:WYDRUK'", S().Drukuj(U, G, "2", "EMAG:KIER:WYDRUK", "główny", "TRASA B", "Piekarnia", "3", "1", ""));
            Assert.Equal(new[] { "Nowak|2|" + id }, Dane.Sql("select user_name, idwagi, ddout_id from Wydruki_Kolejka"));
            Assert.Equal("Drukuj-BrakWydruku:'INNY'", S().Drukuj(U, G, "2", "INNY", "główny", "TRASA B", "Piekarnia", "3", "1", ""));
        }
    }
}
