/*
 * Exercises the issuing tasks of ws_wydawka on the seeded test data: days with orders, courses,
 * routes, products and contractors per route, ordered against issued quantities, and adding issued
 * items. Every call goes through S(), which logs the user in with token G first, because the tasks
 * answer "Błąd" for a token other than the stored one. W and W2 are two order dates formatted by
 * Dane.Data. Dane.Ustaw changes a setting only for the span of a using block, and rows written by
 * the adding tests are read back with Dane.Sql.
 */
using Xunit;

namespace briralor.Testy
{
    // zadania wydawki serwisu ws_wydawka, na danych z dane.sql
    [Collection("Baza")]
    public class TestyWydawka
    {
        const string U = "Kowalski", G = "1234567890-1-2-3";
        static readonly string W = Dane.Data(Dane.W), W2 = Dane.Data(Dane.W2);
        // serwis po zalogowaniu użytkownika tokenem G, jak telefon
        static ws_wydawka S() { var s = new ws_wydawka(); s.SYS_CzyLogowanieOk(U, G, "1", "", "tajne"); return s; }

        [Fact]
        public void Dni_z_zamowieniami_w_30_dniach()
        {
            // W and W2 must appear next to each other in that order, and a date 40 days ahead must
            // be outside the list.
            string dni = S().Wypisz_Dzien(U, G, "1", "");
            Assert.Contains(W + "#" + W2, dni);
            Assert.DoesNotContain(Dane.Data(System.DateTime.Today.AddDays(40)), dni);
        }

        [Fact]
        public void Kursy_dnia_i_tryby_oraz_filtr_urzadzenia()
        {
            // The mode widens the list: empty gives courses 1 and 2 with a trailing '#', "całość"
            // gives 1 to 8 without it, and "dopisywania" gives 1 to 3.
            Assert.Equal("1#2#", S().Wypisz_Kursy(U, G, "1", W, ""));
            Assert.Equal("1#2#3#4#5#6#7#8", S().Wypisz_Kursy(U, G, "1", W, "całość"));
            Assert.Equal("1#2#3#", S().Wypisz_Kursy(U, G, "1", W, "dopisywania"));
            // urządzenie 2 wydaje tylko grupę Chleby: w kursie 2 jest tylko bułka
            Assert.Equal("1#", S().Wypisz_Kursy(U, G, "2", W, ""));
        }

        [Fact]
        public void Trasy_dnia_i_kursu()
        {
            // "Bez Trasy" closes each route list; course 2 alone has only TRASA B, while "całość"
            // lists routes of every course.
            Assert.Equal("TRASA A#TRASA B#Bez Trasy", S().Wypisz_trasy_nazwa(U, G, "1", "1", W, ""));
            Assert.Equal("TRASA B#Bez Trasy", S().Wypisz_trasy_nazwa(U, G, "1", "2", W, ""));
            Assert.Equal("TRASA A#TRASA B#Bez Trasy", S().Wypisz_trasy_nazwa(U, G, "1", "2", W, "całość"));
        }

        [Fact]
        public void Produkty_trasy_i_filtry_ustawien()
        {
            // Empty route and mode give the same three products as TRASA A with "zamówione".
            Assert.Equal("CHLEB#BULKA#SERNIK", S().Wypisz_Produkty_dla_kier(U, G, "1", "1", "TRASA A", "zamówione", W));
            Assert.Equal("BULKA", S().Wypisz_Produkty_dla_kier(U, G, "1", "2", "TRASA B", "zamówione", W));
            Assert.Equal("CHLEB#BULKA#SERNIK", S().Wypisz_Produkty_dla_kier(U, G, "1", "1", "", "", W));
            // With this setting at "1", BULKA drops out of the route's products.
            using (Dane.Ustaw("Pokażopcjęaktywnywydawkiandroidprzyasortymencie", "1"))
            {
                Assert.Equal("CHLEB#SERNIK", S().Wypisz_Produkty_dla_kier(U, G, "1", "1", "TRASA A", "zamówione", W));
            }
            using (Dane.Ustaw("pma176", "Cukiernia"))
            {
                // With this setting only SERNIK is left.
                Assert.Equal("SERNIK", S().Wypisz_Produkty_dla_kier(U, G, "1", "1", "TRASA A", "zamówione", W));
            }
        }

        [Fact]
        public void Kontrahenci_i_zamowienia_trasy()
        {
            // Fields are joined with '#' and each contractor record ends with "!@$!".
            Assert.Equal("SKLEP1#1#dd#!@$!SKLEP3#3#fak#!@$!", S().Wypisz_zam_Kontrahenci_dla_kier(U, G, "1", "1", "TRASA A", "", W));
        }

        [Fact]
        public void Zamowione_i_wydane_produktu_u_kontrahentow()
        {
            // Quantities carry three decimal places; the two contractors show different document
            // kinds, dd and rw.
            Assert.Equal("SKLEP1#K1#10.000#10.000#dd#0#!@$!SKLEP2#K2#4.000#4.000#rw#0#!@$!", S().Wypisz_Produkty_szczegoly(U, G, "1", "1", "", "CHLEB", "całość", W));
            using (Dane.Ustaw("Pokażopcjęaktywnywydawkiandroidprzyasortymencie", "1"))
            {
                // The setting that hides BULKA from product lists leaves the CHLEB details
                // unchanged.
                Assert.Equal("SKLEP1#K1#10.000#10.000#dd#0#!@$!SKLEP2#K2#4.000#4.000#rw#0#!@$!", S().Wypisz_Produkty_szczegoly(U, G, "1", "1", "", "CHLEB", "całość", W));
            }
            Assert.Equal("Błąd", S().Wypisz_Produkty_szczegoly(U, "1234567890-1-2-9", "1", "1", "", "CHLEB", "całość", W));
        }

        [Fact]
        public void Zamowione_i_wydane_kontrahenta()
        {
            // BULKA has no code here and shows "!!!!!!" in that field.
            Assert.Equal("CHLEB#Chleb wiejski#10.000#10.000#5900000000011#0#!@$!BULKA#Bułka kajzerka#5.000#5.000#!!!!!!#0.500#!@$!",
                S().Wypisz_Zam_Kontrahenci_szczegoly(U, G, "1", "1", "TRASA A", "SKLEP1", "całość", W, ""));
            Assert.Equal("Błąd", S().Wypisz_Zam_Kontrahenci_szczegoly(U, "1234567890-1-2-9", "1", "1", "TRASA A", "SKLEP1", "całość", W, ""));
        }

        [Fact]
        public void Wydanie_trafia_do_jednego_dokumentu_i_do_wydanych()
        {
            Assert.Equal("ok", S().Dodaj_Pozycje_naz_skrot(U, G, "1", "SKLEP1", "CHLEB", "3", "1", "TRASA A", W2, "3", "false"));
            Assert.Equal("ok", S().Dodaj_Pozycje_naz_skrot(U, G, "1", "SKLEP1", "CHLEB", "2", "1", "TRASA A", W2, "2", "true"));
            // The query counts distinct documents and lines, so "1|2" means both additions went
            // into a single dd document.
            Assert.Equal(new[] { "1|2" }, Dane.Sql("select count(distinct d.ddout_id), count(*) from dok_dd as d inner join dok_dd_zawart as z on d.ddout_id=z.ddout_id where d.konh_id=1"));
            Assert.StartsWith("CHLEB#Chleb wiejski#8.000#3.000#", S().Wypisz_Zam_Kontrahenci_szczegoly(U, G, "1", "1", "TRASA A", "SKLEP1", "całość", W2, ""));
            // kontrahent z kartoteki KS: dokument rw
            Assert.Equal("ok", S().Dodaj_Pozycje_naz_skrot(U, G, "1", "SKLEP2", "CHLEB", "3", "1", "TRASA A", W2, "3", "false"));
            // SKLEP2 gets an rw document, and its line stores the quantity in ilosc_zwazonaszt.
            Assert.Equal(new[] { "3.000" }, Dane.Sql("select z.ilosc_zwazonaszt from dok_rw as d inner join dok_rw_zawart as z on d.ddout_id=z.ddout_id where d.konh_id=2"));
        }

        [Fact]
        public void Wydanie_do_zamowienia_konczy_niewydane()
        {
            Assert.Contains("TRASA B", S().Wypisz_trasy_nazwa(U, G, "1", "1", W2, "niewydane"));
            // Issuing order 9 of SKLEP3 into a "dar" document takes TRASA B out of every
            // "niewydane" list, and dok_dar keeps zam_id 9.
            Assert.Equal("ok", S().zam_Dodaj_Pozycje_naz_skrot(U, G, "1", "SKLEP3", "SERNIK", "5", "1", "TRASA B", W2, "9", "dar", "5", "false"));
            Assert.Equal("TRASA A#Bez Trasy", S().Wypisz_trasy_nazwa(U, G, "1", "1", W2, "niewydane"));
            Assert.Equal("!pusta!", S().Wypisz_zam_Kontrahenci_dla_kier(U, G, "1", "1", "TRASA B", "niewydane", W2));
            Assert.Equal("!pusta!", S().Wypisz_Produkty_dla_kier(U, G, "1", "1", "TRASA B", "niewydane", W2));
            Assert.Equal(new[] { "9" }, Dane.Sql("select zam_id from dok_dar"));
        }

        [Fact]
        public void Wydanie_po_kodzie_ean()
        {
            Assert.Equal("ok", S().zam_Dodaj_Pozycje_ean(U, G, "1", "SKLEP4", "5900000000028", "2", "TRASA B", W2, "4", "10", "", "4", "false"));
            // The item added by EAN shows up under BULKA on TRASA B with quantities 4.000 and
            // 0.000.
            Assert.Equal("SKLEP4#K4#4.000#0.000#dd#0#!@$!", S().Wypisz_Produkty_szczegoly(U, G, "1", "2", "TRASA B", "BULKA", "całość", W2));
            // An unknown EAN gives an answer starting with "Błąd".
            Assert.StartsWith("Błąd", S().zam_Dodaj_Pozycje_ean(U, G, "1", "SKLEP4", "0000", "2", "TRASA B", W2, "4", "10", "", "4", "false"));
        }
    }
}
