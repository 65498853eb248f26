/*
 * Writes warehouse documents: a header row in the table named by Tablica and item rows in the
 * matching "<Tablica>_zawart" table. Dodaj_DOK_konh_naz_skrot first searches for a header with the
 * same contractor, warehouse, route, kurs, order and day and returns its DDOUT_ID; only when none
 * is found does it insert one and then read the id back with the same search. Both public item
 * methods build a product condition and pass it to Dodaj_Pozycje, which inserts one item only when
 * that product and the header both exist. Names are turned into ids inside the SQL text, giving 0
 * when a name is not found.
 */
using System;

namespace briralor
{
    //zapis dokumentów (nagłówek w dok_..., pozycje w dok_..._zawart)
    public class ws_emag_procs
    {
        private Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ws_emag_procs");
        private Proste zmr = new Proste();

        //dokument kontrahenta na dzień, kurs, trasę i zamówienie: istniejący albo dodany; zwraca DDOUT_ID
        public string Dodaj_DOK_konh_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string konh_naz_skrot, string Magazyn
            , string NaMagazyn, string Sklep, string GrupaProd, string Status, string LiniaNazwa, string id_dok_zalezny, string mwp_id, string konh_naz_skrot_pozycji
            , DateTime dzien, string kurs, string trasa, bool drukowano, string zamid)
        {
            try
            {
                // These are SQL subqueries, not ids, so each name is resolved inside both the
                // search and the insert. isnull turns a missing name into 0, which means an
                // unknown contractor is still searched for and stored as 0. A name like O'Hara is
                // sent as 'O''Hara'.
                string konh = "isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'),0)";
                string mag = "isnull((select top 1 mag_id from s_magazyny where nazwa='" + zmr.ReplaceAmrykany(Magazyn) + "'),0)";
                string tras = "isnull((select top 1 ID_KierTr from [S_trasyzam] as kie where [NAZWA_TRASY]='" + zmr.ReplaceAmrykany(trasa) + "'),0)";

                // Passing the same day as both ends to Dat covers the whole day: for the 5th,
                // ddout_data_wyst must be at least the 5th and below the 6th. A kurs or zamid that
                // is not a number compares as 0, and desc picks the newest of several matches.
                string szukaj = string.Format("SELECT top 1 DDOUT_ID FROM [{0}] where konh_id={1} and magazyn_id={2} and id_trasy={3} and zmiany_nr={4} and zam_id={5} and {6} order by DDOUT_ID desc"
                    , zmr.ReplaceNawias(Tablica), konh, mag, tras, zmr.varlong(kurs), zmr.varlong(zamid)
                    , zmr.Dat(user, g, idurzadzenia, dzien.Date, "ddout_data_wyst", dzien.Date));
                string[] kol = { "DDOUT_ID" };
                string id = pb1.SQL_Select(user, g, idurzadzenia, szukaj, kol)[0];
                // Only a value that parses to a positive number counts as found; any other result
                // leads to an insert.
                if (zmr.varlong(id) > 0)
                {
                    return id;
                }

                // The next num_ndok is the highest number in the same year and warehouse plus one,
                // or 1 when there is none. updlock and holdlock keep the rows read until the
                // statement ends, so concurrent inserts do not reuse the same maximum.
                string numer = string.Format("(isnull((select max(num_ndok) from [{0}] with (updlock, holdlock) where year(ddout_data_wyst)={1} and magazyn_id={2}),0)+1)", zmr.ReplaceNawias(Tablica), dzien.Year, mag);
                // The number text is num/month/year followed by "/Magazyn" when Magazyn is not
                // empty, e.g. 7, month 3 and "główny" give "7/3/<year>/główny". kurs is stored in
                // zmiany_nr, the user name in FAKOUT_WYST, and drukowano as 1 or 0.
                string sql = string.Format(@"Insert into [{0}](DDOUT_DATA_WYST,KONH_ID,MAGAZYN_ID,id_trasy,zmiany_nr,zam_id,DDOUT_NUMER,num_ndok,FAKOUT_WYST,drukowano)
                                    Values('{1}',{2},{3},{4},{5},{6},CONVERT(varchar(30),{7}) +'/{8}/{9}{10}',{7},'{11}',{12})"
                    , zmr.ReplaceNawias(Tablica), dzien.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture), konh, mag, tras
                    , zmr.varlong(kurs), zmr.varlong(zamid), numer, dzien.Month, dzien.Year, zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn))
                    , zmr.ReplaceAmrykany(user), drukowano ? 1 : 0);
                string wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                // Failure is signalled by any result other than "wykonano", not by an exception,
                // and callers see only "Błąd".
                if (!wynik.Equals("wykonano"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK_konh_naz_skrot:" + wynik);
                    return "Błąd";
                }
                // The new id is found by repeating the search rather than read from the insert, so
                // the id returned is the newest matching header.
                return pb1.SQL_Select(user, g, idurzadzenia, szukaj, kol)[0];
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK_konh_naz_skrot:" + ee.ToString());
                return "Błąd";
            }
        }

        //pozycja produktu o skrócie naz_skrot na dokumencie ZwrotId
        public string wew_Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc
            , string Cena, string Rabat, string Partia, string DataWaznosci, string Uwagi, string konh_naz_skrot, DateTime dzien, string GrupaProd, string IloscSzt, string konh_naz_skrot_pozycji)
        {
            return Dodaj_Pozycje(user, g, idurzadzenia, Tablica, ZwrotId, "prod_naz_skrot='" + zmr.ReplaceAmrykany(naz_skrot) + "'", Ilosc, IloscSzt, konh_naz_skrot_pozycji);
        }

        //pozycja produktu o kodzie ean na dokumencie ZwrotId
        public string Dodaj_Pozycje_ean(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string ean, string konh_naz_skrot
            , DateTime dzien, string iloscdowyd, string zamid, string IloscSzt)
        {
            return Dodaj_Pozycje(user, g, idurzadzenia, Tablica, ZwrotId, "prod_kod_ean='" + zmr.ReplaceAmrykany(ean) + "'", iloscdowyd, IloscSzt, "");
        }

        /// <summary>
        /// warunek_produktu goes into the SQL as it is, so callers must quote and escape it.
        /// Because the insert copies from a select, no row is added when the product is not found
        /// or ddout_id is not in [Tablica] (the check subquery yields null, not 1). Ilosc "5" is
        /// stored as 5.000, and text that is not a number makes the convert fail. A ZwrotId that is
        /// not a number becomes 0.
        /// </summary>
        private string Dodaj_Pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string warunek_produktu, string Ilosc, string IloscSzt, string konh_naz_skrot_pozycji)
        {
            string sql = string.Format(@"Insert into [{0}_zawart](ddout_id,prod_id,zddout_ilosc,ilosc_zwazonaszt,zkonh_id,zdata_utworzenia,zdata_operacji)
                                Select top 1 {1},prod_id,convert(decimal(19,3),'{2}'),convert(decimal(19,3),'{3}')
                                    ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{4}'),0),getdate(),getdate()
                                from Produkty where {5} and (select top 1 1 from [{0}] where ddout_id={1})=1"
                , zmr.ReplaceNawias(Tablica), zmr.varlong(ZwrotId), zmr.ReplaceAmrykany(Ilosc), zmr.ReplaceAmrykany(IloscSzt)
                , zmr.ReplaceAmrykany(konh_naz_skrot_pozycji), warunek_produktu);
            string wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
            if (!wynik.Equals("wykonano"))
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_Pozycje:" + wynik);
                return "Błąd: nie dodano pozycji (produkt, dokument lub ilość)";
            }
            return wynik;
        }
    }
}
