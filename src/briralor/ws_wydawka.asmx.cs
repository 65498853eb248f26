/*
 * Exposes an ASMX web service for issuing goods against customer orders. One group of methods
 * lists delivery days, run numbers, routes, products and customers that have orders; another three
 * methods write an issue document header and one position into it. Every listing and writing
 * method first passes user, g and idurzadzenia to pb1.IsTokenOkIU, then builds T-SQL by
 * concatenation and string.Format and returns the string produced by pb1, or the literal "Błąd" on
 * failure. The listings compare ordered quantities in dok_zam_zawart.ilosc{kurs} with sums of the
 * polewydanie1 column over the issue tables, filtered by program settings read through zms and by
 * the calling device's scale record. The SYS_ methods hand their arguments straight to zms, and no
 * field is reassigned after construction.
 */
using System;
using System.Text;
using System.Web.Services;

namespace briralor
{
    /// <summary>
    /// Standard ASMX attributes: SOAP namespace, Basic Profile 1.1 conformance, and hidden from the
    /// designer toolbox.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_wydawka : System.Web.Services.WebService 
    {
        /// <summary>
        /// Every instance of the service builds its own pb1 from these three fixed strings. All
        /// SQL, token checks and logging in this class go through pb1.
        /// </summary>
        private Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ewydawka");
        /// <summary>
        /// zmr supplies ReplaceAmrykany, applied to every quoted text value spliced into SQL here,
        /// plus Dat, which builds the date condition, and varlong, which turns a setting into a
        /// number.
        /// </summary>
        private Proste zmr = new Proste();
        /// <summary>
        /// zms reads program settings such as the act_Ewydawka switch, pma176 and pma177, resolves
        /// a group id, and backs the SYS_ login methods.
        /// </summary>
        private ws_sys_procs zms = new ws_sys_procs();
        /// <summary>
        /// zmm does the actual writing: it creates the document header and adds positions to it.
        /// Its methods are used only by the three adding methods.
        /// </summary>
        private ws_emag_procs zmm = new ws_emag_procs();
        /// <summary>
        /// Hour of the server clock from which Wypisz_Dzien starts its day list at tomorrow instead
        /// of today. With 12, a call at 11:59 starts today and a call at 12:00 starts tomorrow.
        /// </summary>
        private int hourgraniczna = 12;

        /// <summary>
        /// Name of the issue-line column summed as the issued quantity in every issue-table
        /// subquery below. It is concatenated into the SQL text, so changing it changes all
        /// "issued" sums at once, and the column must exist in every *_zawart issue table used.
        /// </summary>
        private string polewydanie1 = "ilosc_zwazonaszt";


        /// <summary>
        /// Adds one position, chosen by product short name, to a new issue document for the given
        /// contractor. The target table comes from the contractor's kartotekakh. Only the exact
        /// lower-case string "true" in drukowano counts as printed, so "True" is false. It returns
        /// "ok" when both zmm calls finish without an exception, and "Błąd" when the token is
        /// rejected or anything throws.
        /// </summary>
        [WebMethod]
        public string Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia
            , string konh_naz_skrot, string prod_naz_skrot, string Ilosc, string kurs, string trasa, string dzienYYYYMMDD
            , string IloscSzt, string drukowano)
        {
            // The token is checked before the try block, so a rejection returns "Błąd" without
            // writing an error log entry.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot")) { return "Błąd"; }
            try
            {
                //wyszukanie trybu
                string ciag = "Select top 1 kartotekakh from KOntrahenci where Konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                string[] opis = new string[] { "kartotekakh" };
                // pb1 runs the query and returns the kartotekakh column of the single row as text.
                // The contractor name is passed through ReplaceAmrykany before it is put between
                // the quotes.
                string kartkh = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, ciag, opis);


                // The table mode is chosen here: dok_dd by default and dok_rw for KS. Any other
                // kartotekakh value, including an empty result when the contractor is not found,
                // ends up in dok_dd.
                string tabl = "dok_dd";
                // ToUpper makes the test case-insensitive, so "ks" and "Ks" both select dok_rw.
                if (kartkh.ToUpper().Equals("KS")) { tabl = "dok_rw"; }

                // dzienYYYYMMDD must match exactly four digits, dash, two, dash, two (invariant
                // culture). Any other shape throws FormatException, which the catch turns into
                // "Błąd" before anything is written.
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // Creates the header first, because the position call below needs the id returned
                // here. Warehouse "główny" is fixed, and the empty strings fill optional header
                // fields. The last argument, an order id, is empty because this variant is not
                // tied to an order.
                string ZwrotId = zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, tabl
                    , konh_naz_skrot, "główny", "", "", "", "", "", "", "", "", dzien, kurs, trasa, drukowano.Equals("true"), "");

                      // Adds the product line to the header just created, in the same table chosen
                      // above. Ilosc and IloscSzt are passed on as text, without parsing.
                      zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, tabl, ZwrotId
                   , prod_naz_skrot, Ilosc, "", "", "", "", "", konh_naz_skrot, dzien, "", IloscSzt, "");

                // Reached only if both zmm calls completed without throwing.
                return "ok";
            }
            catch (Exception ee)
            {
                // The full exception text, with the method name, goes to pb1's error log. The
                // caller only sees "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_Pozycje_naz_skrot:" + ee.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Same flow as Dodaj_Pozycje_naz_skrot, with two additions. A non-empty dokum names the
        /// document table directly and skips the kartotekakh lookup, and zamid is handed to the
        /// header so the issue document is linked to that order. Each intermediate value (table,
        /// raw and parsed day, new id) is written to pb1's normal log.
        /// </summary>
        [WebMethod]
        public string zam_Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia
            , string konh_naz_skrot, string prod_naz_skrot, string Ilosc, string kurs, string trasa, string dzienYYYYMMDD
            , string zamid, string dokum, string IloscSzt, string drukowano)
        {
            // The token check comes first, before any lookup or logging inside the try block.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot")) { return "Błąd"; }
            try
            {
                string tabl = "";
                // The caller's choice wins. An empty dokum falls back to the contractor's
                // kartotekakh, just as in Dodaj_Pozycje_naz_skrot.
                if (!dokum.Equals(""))
                {
                    // For example, dokum "rw" gives table "dok_rw" and "dd" gives "dok_dd". The
                    // value is prefixed but not otherwise checked.
                    tabl = "dok_" + dokum;
                }
                else
                {
                    //wyszukanie trybu
                    string ciag = "Select top 1 kartotekakh from Kontrahenci where Konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string[] opis = new string[] { "kartotekakh" };
                    string kartkh = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, ciag, opis);


                    tabl = "dok_dd";
                    if (kartkh.ToUpper().Equals("KS")) { tabl = "dok_rw"; }
                }
                // These log lines trace the chosen table and the raw day text, so a later parse or
                // insert failure can be matched to its input.
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:tabl:" + tabl);

                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:dzienYYYYMMDD:" + dzienYYYYMMDD);


                // Same strict yyyy-MM-dd parse as elsewhere. A mismatch throws, and the catch
                // returns "Błąd" before any header is created.
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:data:" + dzien.ToString());

                 // Unlike Dodaj_Pozycje_naz_skrot, zamid is passed as the last argument, so the
                 // header is created against that order.
                 string ZwrotId = zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, tabl
                      , konh_naz_skrot, "główny", "", "", "", "", "", "", "", "", dzien, kurs, trasa, drukowano.Equals("true"), zamid);

                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:idZwrotId:" + ZwrotId);

                // The position goes into the header whose id was just logged. The product is
                // identified by short name, not by EAN.
                zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, tabl, ZwrotId
                  , prod_naz_skrot, Ilosc, "", "", "", "", "", konh_naz_skrot, dzien, "", IloscSzt, "");

                // "ok" means only that no exception was raised along the way.
                return "ok" ;
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_Pozycje_naz_skrot:" + ee.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Variant of zam_Dodaj_Pozycje_naz_skrot that identifies the product by EAN. It hands
        /// iloscdowyd, zamid and IloscSzt to zmm.Dodaj_Pozycje_ean. The result of that call is
        /// returned to the device, with "wykonano" rewritten to "ok".
        /// </summary>
        [WebMethod]
        public string zam_Dodaj_Pozycje_ean(string user, string g, string idurzadzenia
            , string konh_naz_skrot, string ean, string kurs, string trasa, string dzienYYYYMMDD
            , string iloscdowyd, string zamid, string dokum, string IloscSzt, string drukowano)
        {
            // Every parameter is logged before the token check, so a call that is rejected still
            // leaves a trace of what it asked for. drukowano is not logged.
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(konh_naz_skrot):" + konh_naz_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(ean):" + ean);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(kurs):" + kurs);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(trasa):" + trasa);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(dzienYYYYMMDD):" + dzienYYYYMMDD);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(iloscdowyd):" + iloscdowyd);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(zamid):" + zamid);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(dokum):" + dokum);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(IloscSzt):" + IloscSzt);
            // Here the token check comes after the logging, unlike the other adding methods.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean")) { return "Błąd"; }
            try
            {
                string tabl = "";
                // A non-empty dokum selects "dok_" + dokum directly. An empty one looks up
                // kartotekakh, and KS (any case) gives dok_rw, anything else dok_dd.
                if (!dokum.Equals(""))
                {
                    tabl = "dok_" + dokum;
                }
                else
                {
                    //wyszukanie trybu
                    string ciag = "Select top 1 kartotekakh from KOntrahenci where Konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string[] opis = new string[] { "kartotekakh" };
                    string kartkh = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, ciag, opis);


                    tabl = "dok_dd";
                    if (kartkh.ToUpper().Equals("KS")) { tabl = "dok_rw"; }
                }
                  DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                 string ZwrotId = zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, tabl
                    , konh_naz_skrot, "główny", "", "", "", "", "", "", "", "", dzien, kurs, trasa
                    , drukowano.Equals("true"), zamid);

                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(ZwrotId):" + ZwrotId);

                // zmm.Dodaj_Pozycje_ean receives the table, the new header id, the EAN, the
                // contractor, the day, iloscdowyd, zamid and IloscSzt, and returns its own status
                // text.
                string result1 = zmm.Dodaj_Pozycje_ean(user, g, idurzadzenia
                    , tabl, ZwrotId, ean, konh_naz_skrot, dzien, iloscdowyd, zamid, IloscSzt);
              // Only "wykonano" is mapped. Any other status string from zmm reaches the device
              // unchanged, so the device may receive text other than "ok" or "Błąd".
              if(result1.Equals("wykonano")){result1="ok";}
              return result1;
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_Pozycje_ean:" + ee.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Returns the fixed list of two issuing modes, joined by "#" in one string. No query is
        /// run, but the token is still checked and the returned text is logged.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                // Here the token check sits inside the try, so an exception raised by the check
                // itself is logged and answered with "Błąd".
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow")) { return "Błąd"; }
                // The two modes differ only in order: customers first then products, or products
                // first then customers. The device splits the string on "#".
                string result1 = "WYDANIANIE ODBIORCY/ASORTYMENT#WYDANIANIE ASORTYMENT/ODBIORCY";
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + result1);
                return result1;
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Wypisz_rodzaje_dokumentow:" + ee.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// For one product (prod_skrot), lists every active contractor with a non-zero ordered
        /// quantity on day dzien in run kurs. Each row holds the short name, the code, the ordered
        /// sum zam, the remaining quantity wyd, the document type dok from the order's tryb, and a
        /// constant 0 as wagawydania. Any tryb other than "całość" (case-insensitive) keeps only
        /// contractors whose ordered sum differs from the issued sum. Rows are sorted by
        /// konh_numer.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_szczegoly(string user, string g, string idurzadzenia, string kurs, string kier_skrot, string prod_skrot
            , string tryb, string dzienYYYYMMDD)
        {

            try
            {
                // The token check runs before the day is parsed, so a rejected call never touches
                // the database.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_szczegoly")) { return "Błąd"; }
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                // fil1 is spliced into subqueries over orders (aliases dz, dzk, p), and fil2 into
                // subqueries over issue documents (dz with id_trasy, p). Each filter is built
                // twice because the route column lives in a different place on each side.
                string fil1 = "";
                string fil2 = "";
                //filtr po dostępności produktu do wydania
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    // When the setting is "1", only products with a Produkty_parametry row where
                    // act_Ewydawka is non-zero count, on both the order side and the issue side.
                    fil1 = fil1 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    fil2 = fil2 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                }

                //filtr po grupie 
                string fil_idgrprod1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                // pma177 matters only when pma176 names a group. With "1", products of rodzaj 'T'
                // pass the group filter in addition to the group's own products.
                string actewydawka_opcja = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                // An empty pma176 means no group filter at all.
                if (!fil_idgrprod1.Equals(""))
                {
                    // zms translates the pma176 setting into the numeric group id, which is
                    // spliced into the SQL without quotes.
                    string idgrprod1_1 = zms.SYS_GrProdID(user, g, idurzadzenia, fil_idgrprod1);
                    if (actewydawka_opcja.Equals("1"))
                    {
                        // For example, with group id 7 and pma177 "1", this adds " and
                        // (p.id_grprod=7 or p.rodzaj='T')" to both filter strings.
                        fil1 = fil1 + " and (p.id_grprod=" + idgrprod1_1 + " or p.rodzaj='T')";
                        fil2 = fil2 + " and (p.id_grprod=" + idgrprod1_1 + " or p.rodzaj='T')";
                    }
                    else
                    {
                        // Without pma177 "1", only the group's own products pass, and the trailing
                        // spaces inside the parentheses have no effect.
                        fil1 = fil1 + " and (p.id_grprod=" + idgrprod1_1 + "   )";
                        fil2 = fil2 + " and (p.id_grprod=" + idgrprod1_1 + "   )";
                    }
                }

                // An empty kier_skrot means all routes. A non-empty one keeps orders and issues
                // whose route id matches the S_trasyzam row with that NAZWA_TRASY.
                if (!kier_skrot.Equals(""))
                {
                    // On the order side the route is taken from dok_zam_kierowcy.kier_id{kurs}.
                    // For example, kurs "2" compares dzk.kier_id2 with the route id.
                    fil1 = fil1 + " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id"+TylkoCyfry(kurs)+"= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    // On the issue side the route is the document's own id_trasy, so this filter
                    // does not depend on kurs.
                    fil2 = fil2 + " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                }

                // In the Format call, {1} is the digits of kurs, used both as the ilosc/kier_id
                // column suffix and as zmiany_nr. {2} is the product short name, {3} and {4} are
                // the day conditions on the order DATA and the issue ddout_data_wyst, and {5} and
                // {6} are fil1 and fil2. wyd is the ordered sum minus the issued sums from dok_dd,
                // dok_rw, dok_dar, dok_fwe and dok_par, each rounded to 3 places with NULL read as
                // 0. The dok column maps the first matching order's tryb: 0 to 'fak', 1 to 'dd', 2
                // to 'par', 3 to 'rw', 4 to 'fwe', 5 to 'dar', and anything else to '???'.
                string sql = string.Format(
                    @"Select 
                             konh_naz_skrot
                            ,konh_kod
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ),'-')  as zam
                            ,replace(cast(
                            isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}'
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                             as nvarchar),'.000000','.0') as wyd
                            ,(select  top 1 
                                (case when tryb=0 then 'fak' else (case when tryb=1 then 'dd' else (case when tryb=2 then 'par' else (case when tryb=3 then 'rw' else (case when tryb=4 then 'fwe' else (case when tryb=5 then 'dar' else '???' end) end) end) end) end) end) 
                                  from  [dok_zam] as dz 
                                  left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id inner join Produkty as P on dzz.prod_id=p.prod_id
                                  where dz.konh_id=k.konh_id
                            {3}
                            {5}
                            )  as dok
                            ,0 as wagawydania
                        from Kontrahenci as k
                        Where k.konh_activ<>0 
                            and isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>0
                        "
                    , zmr.ReplaceAmrykany(kier_skrot), TylkoCyfry(kurs), zmr.ReplaceAmrykany(prod_skrot)
                    , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)
                    , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)
                    , fil1, fil2);
                // The comparison is lower-cased, so "Całość" also skips this extra condition and
                // lists contractors that are already fully issued.
                if (!tryb.ToLower().Equals("całość"))
                {
                    // Keeps a contractor only while the ordered sum differs from the issued sum
                    // over the same five tables. For example, ordered 10 with issued 4 + 6 = 10 is
                    // dropped, while issued 4 stays listed with wyd 6. The placeholders carry the
                    // same values as in the main query.
                    sql = sql + string.Format(@"
                            and isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>
                        isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)  
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        ", zmr.ReplaceAmrykany(kier_skrot), TylkoCyfry(kurs), zmr.ReplaceAmrykany(prod_skrot)
                        , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)
                         , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)
                        , fil1, fil2);
                }
                // The ORDER BY must be appended last, after every optional WHERE condition.
                sql = sql + @"
                        order by konh_numer";

                // The column names handed to pb1, in the order the device expects the fields of
                // each row.
                string[] opos = { "konh_naz_skrot", "konh_kod", "zam", "wyd", "dok", "wagawydania" };
                // This inner try returns "Błąd" without logging when the query itself fails.
                // Errors while building the SQL reach the outer catch, which logs them.
                try
                {
                    // "#" and "!@$!" are passed to pb1 as the two separators for the result
                    // string.
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, opos, "#", "!@$!");
                }
                catch { return "Błąd"; }
            }
            catch (Exception ee)
            {
                // Logs the exception with the method name and answers "Błąd", like the other
                // listing methods.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Wypisz_Produkty_szczegoly" + ee.ToString()); return "Błąd";
            }

        }


        /// <summary>
        /// For one contractor (konh_skrot), lists active products that have a non-zero ordered or
        /// issued quantity on the day. Each row holds the short name, prod_nazwa_id, the ordered
        /// sum zam, the remaining wyd, an EAN field and a wagawydania value. A non-empty zamid
        /// narrows everything to that single order. The issued side sums dok_dd, dok_rw, dok_dar
        /// and dok_fwe.
        /// </summary>
        [WebMethod]
        public string Wypisz_Zam_Kontrahenci_szczegoly(string user, string g, string idurzadzenia, string kurs, string kier_skrot, string konh_skrot, string tryb
            , string dzienYYYYMMDD, string zamid)
        {
            try
            {
                // The token is checked first, then the day, contractor and order id are logged
                // before any SQL is built.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Zam_Kontrahenci_szczegoly")) { return "Błąd"; }
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Kontrahenci_szczegoly" + dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Kontrahenci_szczegoly" + konh_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Kontrahenci_szczegoly" + zamid);
                // A strict yyyy-MM-dd parse. A failure is logged by the outer catch and answered
                // with "Błąd".
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                string fil1 = "";
                string fil2 = "";
                //filtr po dostępności produktu do wydania
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie") == "1")
                {
                    fil1 = fil1 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    fil2 = fil2 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                }

                if (!kier_skrot.Equals(""))
                {
                    fil1 = fil1 + " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id" + TylkoCyfry(kurs) + "= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    fil2 = fil2 + " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                }
                // zamid is reduced to digits and compared without quotes. A zamid like "12a"
                // becomes 12, and both the order and issue sides are restricted to dz.zam_id 12.
                if (!zamid.Equals(""))
                {
                    fil1 = fil1 + " and dz.zam_id=" + TylkoCyfry(zamid);
                    fil2 = fil2 + " and dz.zam_id=" + TylkoCyfry(zamid);
                }


                // This first part stops in the middle of the wyd expression, inside the opened
                // replace(cast(, because the second Format below supplies the closing "as
                // nvarchar)...as wyd" and the rest of the statement. The two parts must stay in
                // this order and be appended without changes. Placeholder {2} here is the
                // contractor short name, and the other placeholders mean the same as in
                // Wypisz_Produkty_szczegoly.
                string sql = string.Format(
                    @"Select 
                             p.prod_naz_skrot
                            ,p.prod_nazwa_id
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ),'-')  as zam
                            ,replace(cast(
                            isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)
                        ",
                        zmr.ReplaceAmrykany(kier_skrot), TylkoCyfry(kurs), zmr.ReplaceAmrykany(konh_skrot)
                    , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)
                         , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)
                    , fil1, fil2);

                // Closes the wyd expression and adds two columns. If Produkty_parametry2 has
                // parameter 26 with a non-zero wartoscl for the product, prod_kod_ean becomes
                // '!!!!!!' and wagawydania carries that wartoscl. Otherwise they hold the product
                // EAN and 0. The WHERE clause then opens "and (" with one OR branch per sum, so a
                // product that was issued without being ordered still appears.
                sql = sql + string.Format(@"
                             as nvarchar),'.000000','.0') as wyd
                            ,isnull((select top 1 '!!!!!!' from Produkty_parametry2 as pp where pp.prod_id=p.prod_id and pp.id_parametru=26 and wartoscl!=0),p.prod_kod_ean) as prod_kod_ean
                            ,isnull((select top 1 wartoscl from Produkty_parametry2 as pp where pp.prod_id=p.prod_id and pp.id_parametru=26 and wartoscl!=0),0) as wagawydania
                        from Produkty as p 
                        Where p.prod_on<>0 
                            and (
                                isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>0
                                    or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)<>0  
                                or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)<>0
                                or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)<>0  
                                or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)<>0  
                        ",
                        zmr.ReplaceAmrykany(kier_skrot), TylkoCyfry(kurs), zmr.ReplaceAmrykany(konh_skrot)
                    , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)
                        , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)
                        , fil1, fil2);
                // Closes the parenthesis opened for the OR group in the second part. It has to
                // come before the rodzaj, group and availability conditions below, or those would
                // become part of the OR.
                sql = sql + ")";

                //filtr grupa6
                string rodzaj1 = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                // The rodzaj comes from the device's s_wagi row. An empty value, including the
                // empty string returned when the lookup fails, falls back to rodzaj 'P' here,
                // whereas the other listings add no rodzaj filter in that case.
                if (!rodzaj1.Equals(""))
                {
                    sql = sql + " and p.rodzaj='" + rodzaj1 + "'";
                }
                else
                {
                    sql = sql + " and (p.rodzaj='P' )";
                }

                //filtr grupa 
                string filgr1 = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                // An empty grupa6 value from the device's scale row adds no condition.
                if (!filgr1.Equals(""))
                {
                    sql = sql + " and p.grupa6='" + filgr1 + "'";
                }


                //filtr po dostępności produktu do wydania
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    // This is applied at the outer level on p. Unlike in the product listing, fil1
                    // and fil2 also carry it inside the subqueries, so the outer condition is what
                    // actually hides products.
                    sql = sql + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                }


                //filtr po grupie 
                string fil_idgrprod1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                // The pma176/pma177 group filter is applied only here, on the outer product rows,
                // because fil1 and fil2 in this method do not include it.
                string actewydawka_opcja = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                if (!fil_idgrprod1.Equals(""))
                {
                    string idgrprod1_1 = zms.SYS_GrProdID(user, g, idurzadzenia, fil_idgrprod1);
                    if (actewydawka_opcja.Equals("1"))
                    {
                        sql = sql + " and (p.id_grprod=" + idgrprod1_1 + "   or p.rodzaj='T')";
                    }
                    else
                    {
                        sql = sql + " and (p.id_grprod=" + idgrprod1_1 + "   )";
                    }
                }

                // With any tryb other than "całość" (case-insensitive), a product stays only while
                // its ordered sum differs from its issued sum. Here the issued sum covers dd, rw,
                // dar and fwe, the same four tables as the wyd column.
                if (!tryb.ToLower().Equals("całość"))
                {
                    sql = sql + string.Format(@"
                            and isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>
                        isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)  
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 

                        ", zmr.ReplaceAmrykany(kier_skrot), TylkoCyfry(kurs), zmr.ReplaceAmrykany(konh_skrot)
                        , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)
                        , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)
                        , fil1, fil2);
                }
                // Sorting by prod_numer_id has to be the final clause, so it is appended after all
                // filters.
                sql = sql + @"
                        order by prod_numer_id";

                // Field order of each returned row. prod_kod_ean may carry '!!!!!!' instead of an
                // EAN, as explained above.
                string[] opos = { "prod_naz_skrot", "prod_nazwa_id", "zam", "wyd", "prod_kod_ean", "wagawydania" };
                try
                {
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, opos, "#", "!@$!");
                }
                catch { return "Błąd"; }
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Wypisz_Kontrahenci_szczegoly" + ee.ToString()); return "Błąd";
            }

        }



        /// <summary>
        /// Returns the run numbers to offer for a day, joined by "#". "całość" gives a fixed
        /// "1#2#3#4#5#6#7#8". "dopisywania" gives 1 up to the Set_Ilość_Kursów setting. Any other
        /// tryb runs a query that returns only the runs with a non-zero ordered quantity on that
        /// day, after the device and setting filters.
        /// </summary>
        [WebMethod]
        public string Wypisz_Kursy(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string tryb)
        {

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Kursy")) { return "Błąd"; }
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                // The query starts from an empty literal, and each run adds "+isnull(...,'')". The
                // single result column polle is therefore the concatenation of "n#" for every run
                // that has orders.
                string sql = "select ''";
                // An exact, case-sensitive match. It returns before the setting is read or any
                // query is run.
                if (tryb.Equals("całość"))
                {
                    return "1#2#3#4#5#6#7#8";
                }

                // This mode lists every configured run, whether or not it has orders.
                if (tryb.Equals("dopisywania"))
                {
                    string ilkur = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów");
                    // For example, a setting of 3 gives "1#2#3#", and 0 or negative is raised to
                    // 1, giving "1#". The trailing "#" stays in the result.
                    int ilk = zmr.varlong(ilkur);
                    if (ilk < 1) { ilk = 1; }
                    string ret_ok1 = "";
                    for (int iwx = 1; iwx <= ilk; iwx++)
                    {
                        ret_ok1 = ret_ok1 + iwx.ToString() + "#";
                    }
                    return ret_ok1;
                }

                // The same Set_Ilość_Kursów setting bounds the query loop, with the same minimum
                // of 1.
                string ilkurs = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów");
                int ilu = zmr.varlong(ilkurs);
                if (ilu < 1) { ilu = 1; }
                // One subquery per run. Each yields 'n#' when at least one order line for the day
                // has a non-zero ilosc{n} and passes the filters, or '' through isnull otherwise.
                for (int ikur = 1; ikur <= ilu; ikur++)
                {
                    sql = sql + "+isnull(";
                    sql = sql + "(Select top 1 '" + ikur.ToString() + "#' ";
                    sql = sql + " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id";
                    // The day condition is attached to the join's ON clause with "and", since this
                    // fragment has no WHERE of its own.
                    sql = sql + " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date);

                    //filtr grupa6
                    string rodzaj1 = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!rodzaj1.Equals(""))
                    {
                        sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='" + rodzaj1 + "')=1";
                    }

                    //filtr grupa 
                    string filgr1 = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!filgr1.Equals(""))
                    {
                        sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.grupa6='" + filgr1 + "')=1";
                    }


                    //filtr po dostępności produktu do wydania
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        sql = sql + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                    }

                    //filtr po grupie 
                    string fil_idgrprod1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    string actewydawka_opcja = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                    if (!fil_idgrprod1.Equals(""))
                    {
                        string idgrprod1_1 = zms.SYS_GrProdID(user, g, idurzadzenia, fil_idgrprod1);
                        if (actewydawka_opcja.Equals("1"))
                        {
                            sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + idgrprod1_1 + "   or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + idgrprod1_1 + "    ))=1";
                        }
                    }

                    // Closes the subquery on ilosc{n}<>0 and replaces a missing row with ''. For
                    // example, with 3 runs where only run 2 has orders, polle becomes "2#".
                    sql = sql + " and ilosc" + ikur.ToString() + "<>0),'')";
                }
                // With three runs the statement reads "select
                // ''+isnull((...),'')+isnull(...)+isnull(...) as polle".
                sql = sql + " as polle";
                string[] opos = { "polle" };
                // The single polle value is the whole answer. The _pusta variant of the pb1 call
                // is used here.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, opos);
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Kursy:" + ee.ToString()); return "Błąd";
            }
        }


        /// <summary>
        /// Lists the distinct order days, as yyyy-mm-dd text, from the starting day over the next
        /// 30 days. The device can use each value as dzienYYYYMMDD in the other methods. With any
        /// tryb other than the exact "całość", only days with at least one order line that has a
        /// non-zero quantity in runs 1 to 8 and passes the device and setting filters are listed.
        /// </summary>
        [WebMethod]
        public string Wypisz_Dzien(string user, string g, string idurzadzenia, string tryb)
        {

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Dzien")) { return "Błąd"; }
                // The start day depends on the server's local clock, not on anything the device
                // sends.
                DateTime dzien = DateTime.Today;
                // From hourgraniczna (12) onward the list begins tomorrow. For example, a call at
                // 15:00 starts one day later than a call at 09:00.
                if (DateTime.Now.Hour >= hourgraniczna) { dzien = dzien.AddDays(1); }

                string sql = "select ";
                // Style 120 of SQL Server's convert gives "yyyy-mm-dd hh:mi:ss", so the first 10
                // characters are just the date. That is the same shape the other methods parse.
                sql = sql + " DISTINCT substring(convert(nvarchar,data,120),1,10) as dzien from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id";
                // Unlike the other callers, which pass the same day twice, this passes the start
                // day and the day 30 days later as the two date arguments to zmr.Dat.
                sql = sql + " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.AddDays(30));

                // "całość" lists every order day in the window, with no product filters and no
                // quantity test.
                if (!tryb.Equals("całość"))
                {
                    //filtr grupa6
                    string rodzaj1 = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!rodzaj1.Equals(""))
                    {
                        sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='" + rodzaj1 + "')=1";
                    }

                    //filtr grupa 
                    string filgr1 = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!filgr1.Equals(""))
                    {
                        sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.grupa6='" + filgr1 + "')=1";
                    }


                    //filtr po dostępności produktu do wydania
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        sql = sql + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                    }

                    //filtr po grupie 
                    string fil_idgrprod1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    string actewydawka_opcja = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                    if (!fil_idgrprod1.Equals(""))
                    {
                        string idgrprod1_1 = zms.SYS_GrProdID(user, g, idurzadzenia, fil_idgrprod1);
                        if (actewydawka_opcja.Equals("1"))
                        {
                            sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + idgrprod1_1 + "   or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + idgrprod1_1 + "    ))=1";
                        }
                    }

                    // Only the eight quantity columns ilosc1 to ilosc8 are tested, independent of
                    // the Set_Ilość_Kursów setting.
                    sql = sql + " and (ilosc1<>0 or ilosc2<>0 or ilosc3<>0 or ilosc4<>0 or ilosc5<>0 or ilosc6<>0 or ilosc7<>0 or ilosc8<>0)";
                }
                // Sorting on the same yyyy-mm-dd text orders the days chronologically.
                sql = sql + " order by substring(convert(nvarchar,data,120),1,10)";
                string[] opos = { "dzien" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, opos);
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Kursy:" + ee.ToString()); return "Błąd";
            }
        }


        /// <summary>
        /// Lists the names of active routes (ID_KierTr below 0, active equal to -1), sorted by
        /// name, and always appends "Bez Trasy" as the last entry. Any tryb other than "całość"
        /// keeps only routes with positive ordered quantity in run kurs on the day. "niewydane"
        /// also requires the ordered sum to differ from the issued sum on that route.
        /// </summary>
        [WebMethod]
        public string Wypisz_trasy_nazwa(string user, string g, string idurzadzenia
            , string kurs, string dzienYYYYMMDD, string tryb)
        {
            try
            {
                // This call uses the three-argument overload of IsTokenOkIU, without a method
                // name.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }

                 DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                string sql = @"Select t.[nazwa_trasy] from S_trasyzam as t WHERE t.ID_KierTr<0 and t.active=-1 ";

                // The test is case-sensitive, so only the exact "całość" skips the quantity
                // filter.
                if (!tryb.Equals("całość"))
                {
                    // Sums ilosc{kurs} for order lines of this route. For example, kurs "3" sums
                    // dzz.ilosc3, where the route is matched through dzk.kier_id3.
                    sql = sql + " and  isnull((select sum(dzz.ilosc" + TylkoCyfry(kurs) + ")";
                    sql = sql + " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id";
                    sql = sql + " left join [dok_zam_kierowcy] as dzk on dz.zam_id = dzk.zam_id";
                    sql = sql + " where dzk.kier_id" + TylkoCyfry(kurs) + "= t.ID_KierTr";
                    // Only lines with a positive quantity in this run are counted, and the day
                    // condition and device filters follow inside the same subquery.
                    sql = sql + " and dzz.ilosc" + TylkoCyfry(kurs) + ">0";
                    sql = sql + " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date);

                    //filtr grupa6
                    string rodzaj1 = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!rodzaj1.Equals(""))
                    {
                        sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='" + rodzaj1 + "')=1";
                    }

                    //filtr grupa 
                    string filgr1 = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!filgr1.Equals(""))
                    {
                        sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.grupa6='" + filgr1 + "')=1";
                    }


                    //filtr po dostępności produktu do wydania
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        sql = sql + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                    }

                    //filtr po grupie 
                    string fil_idgrprod1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    string actewydawka_opcja = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                    if (!fil_idgrprod1.Equals(""))
                    {
                        string idgrprod1_1 = zms.SYS_GrProdID(user, g, idurzadzenia, fil_idgrprod1);
                        if (actewydawka_opcja.Equals("1"))
                        {
                            sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + idgrprod1_1 + "    or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            sql = sql + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + idgrprod1_1 + "    ))=1";
                        }
                    }

                    // Closes the sum subquery. A route whose filtered sum is 0, or that has no
                    // lines at all (isnull to 0), is dropped.
                    sql = sql + " ),0)<> 0";

                    // The case-sensitive value "niewydane" adds the ordered-versus-issued test on
                    // top of the non-zero test.
                    if (tryb.Equals("niewydane"))
                    {
                        // In this Format call, {1} is the run digits, {4} is the day condition on
                        // the order date and {5} the one on ddout_data_wyst, while {0}, {2} and
                        // {3} are empty strings. Issue documents are tied to the route by
                        // dz.id_trasy. The ordered side here applies no product filters, unlike
                        // the non-zero test above.
                        sql = sql + string.Format(@"
                  and isnull((select sum(dzz.ilosc{1})
                          from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                          left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                              where dzk.kier_id{1}= t.ID_KierTr
                                {4}
                              ) ,0)<>
                  isnull((select sum(dzz." + polewydanie1 + @")
                              from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)  
                  +isnull((select sum(dzz." + polewydanie1 + @")
                              from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  +isnull((select sum(dzz." + polewydanie1 + @")
                              from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  +isnull((select sum(dzz." + polewydanie1 + @")
                              from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  +isnull((select sum(dzz." + polewydanie1 + @")
                              from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  ", "", TylkoCyfry(kurs), "", ""
                    , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)
                         , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)
                                 );

                    }
                }
                sql = sql + " order by t.nazwa_trasy";
                string[] opis = new string[] { "nazwa_trasy" };
                // pb1 returns the nazwa_trasy values as one string, which may be empty when no
                // route qualifies.
                string kartkh = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql, opis);

                // The separator is added only when there is at least one route name, so an empty
                // result gives just "Bez Trasy" with no leading "#".
                if (!kartkh.Equals("")) { kartkh = kartkh + "#"; }
                // "Bez Trasy" is appended in every mode, after the sorted route names.
                kartkh = kartkh + "Bez Trasy";
                return kartkh;



            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_kierowcy_konh_skrot:" + ee.ToString()); return "Błąd";
            }
        }



        /// <summary>
        /// Returns the product short names for run kurs on day dzien, sorted by prod_numer_id.
        /// "zamówione" lists products with a non-zero ordered sum. "niewydane" lists products whose
        /// ordered sum differs from the issued sum over dd, rw, dar, fwe and par. Any other tryb
        /// lists all products with prod_on and act_sale set. The device rodzaj/grupa6, act_Ewydawka
        /// and pma176 filters are then added in every mode.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_dla_kier(string user, string g, string idurzadzenia, string kurs, string kier_skrot
            , string tryb, string dzienYYYYMMDD)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_kier")) { return "Błąd"; }
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                string fil1 = "";
                string fil2 = "";
                //filtr po dostępności produktu do wydania
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    fil1 = fil1 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    fil2 = fil2 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                }

                //filtr po grupie 
                string fil_idgrprod1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                string actewydawka_opcja = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                if (!fil_idgrprod1.Equals(""))
                {
                    string idgrprod1_1 = zms.SYS_GrProdID(user, g, idurzadzenia, fil_idgrprod1);
                    if (actewydawka_opcja.Equals("1"))
                    {
                        fil1 = fil1 + " and (p.id_grprod=" + idgrprod1_1 + "   or p.rodzaj='T')";
                        fil2 = fil2 + " and (p.id_grprod=" + idgrprod1_1 + "   or p.rodzaj='T')";
                    }
                    else
                    {
                        fil1 = fil1 + " and (p.id_grprod=" + idgrprod1_1 + "   )";
                        fil2 = fil2 + " and (p.id_grprod=" + idgrprod1_1 + "   )";
                    }
                }

                // As in the other listings, fil1 takes the route from dzk.kier_id{kurs} for
                // orders, and fil2 from dz.id_trasy for issue documents.
                if (!kier_skrot.Equals(""))
                {
                    fil1 = fil1 + " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id" + TylkoCyfry(kurs) + "= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    fil2 = fil2 + " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                }

                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_kier:tryb:" + tryb);

                string zapyt = "";
                // tryb is compared case-sensitively, including its Polish letters. Any spelling
                // other than the exact "zamówione" or "niewydane" falls through to the full
                // product list.
                if (tryb == "zamówione")
                {
                    zapyt = string.Format(@"SELECT 
                            p.prod_naz_skrot 
                        FROM produkty as p  
                        where isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                    {2}
                                    {3}
                                    ) ,0)<>0
                        ", zmr.ReplaceAmrykany(kier_skrot), TylkoCyfry(kurs), fil1, " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date));
                } else if (tryb == "niewydane")
                {
                    // Here {2} is fil1 for the order side, {3} is fil2 for the issue side, {4} is
                    // the order date condition, {5} is the issue date condition, and {1} is the
                    // run digits used as the column suffix and as zmiany_nr. fil1 also carries the
                    // group filter, so the ordered sum counts only products in the group.
                    zapyt = string.Format(@"SELECT 
                            p.prod_naz_skrot 
                        FROM produkty as p  
                        where isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                      {2}
                                      {4}
                                    ) ,0)<>
                        isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)  
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        ", zmr.ReplaceAmrykany(kier_skrot), TylkoCyfry(kurs), fil1, fil2
                            , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)
                         , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)
                        );


                }
                else
                {
                    // The fallback ignores kurs, kier_skrot and the day. Its Format call has no
                    // placeholder, so the argument has no effect.
                    zapyt = string.Format(@"SELECT 
                            p.prod_naz_skrot FROM produkty as p  
                        where prod_on<>0 and act_sale<>0 
                     ", zmr.ReplaceAmrykany(kier_skrot));
                }

                //filtr grupa6
                string rodzaj1 = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                // The conditions from here on are appended to whichever of the three queries was
                // chosen, so every mode gets the device rodzaj and grupa6 filters.
                if (!rodzaj1.Equals(""))
                {
                    zapyt = zapyt + " and p.rodzaj='" + rodzaj1 + "'";
                }

                //filtr grupa 
                string filgr1 = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!filgr1.Equals(""))
                {
                    zapyt = zapyt + " and p.grupa6='" + filgr1 + "'";
                }


                //filtr po dostępności produktu do wydania
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    zapyt = zapyt + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                }

                //filtr po grupie 

                if (!fil_idgrprod1.Equals(""))
                {
                    // This reuses the pma176 and pma177 values read at the top of the method, but
                    // calls SYS_GrProdID again to get the id.
                    if (actewydawka_opcja.Equals("1"))
                    {
                        zapyt = zapyt + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + zms.SYS_GrProdID(user, g, idurzadzenia, fil_idgrprod1) + " or pp.rodzaj='T'))=1";
                    }
                    else
                    {
                        zapyt = zapyt + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + zms.SYS_GrProdID(user, g, idurzadzenia, fil_idgrprod1) + " ))=1";
                    }
                }


                // Appended last, after every optional condition, for all three modes.
                zapyt = zapyt + " order by p.prod_numer_id";
                string[] opis = new string[] { "prod_Naz_skrot" };
                // The column name is given as "prod_Naz_skrot". The query selects
                // p.prod_naz_skrot.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapyt, opis);
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_dla_kier:" + ee.ToString()); return "Błąd";
            }
        }

        /// <summary>
        /// Lists one row per contractor and order (zdz.zam_id) for run kurs on day dzien, with the
        /// document type dok taken from the order's tryb. The code maps 0 to 'fak', 1 to 'dd', 2 to
        /// 'par', 3 to 'rw', 4 to 'fwe', 5 to 'dar', and anything else to '???'. "niewydane" keeps
        /// only orders whose ordered sum differs from what has been issued against that same order
        /// id. Rows are sorted by konh_numer.
        /// </summary>
        [WebMethod]
        public string Wypisz_zam_Kontrahenci_dla_kier(string user, string g, string idurzadzenia, string kurs, string kier_skrot
            , string tryb, string dzienYYYYMMDD)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_zam_Kontrahenci_dla_kier")) { return "Błąd"; }
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);


                string fil1 = "";
                string fil2 = "";
                // The route filters use the order-side alias dzk in fil1 and the issue-side
                // dz.id_trasy in fil2, as in the other listings.
                if (!kier_skrot.Equals(""))
                {
                    fil1 = fil1 + " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id" + TylkoCyfry(kurs) + "= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    fil2 = fil2 + " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                }

                //filtr grupa6
                string fil_grup61 = "";
                string fil_grup62 = "";
                string rodzaj1 = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                // Two versions of each product filter are built. fil_grup61 refers to the
                // order-line alias zDZZ, used in the ordered-quantity subqueries over zdzz.
                // fil_grup62 refers to DZZ, used in the issue-table subqueries.
                if (!rodzaj1.Equals(""))
                {
                    fil_grup61 = fil_grup61 + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and pp.rodzaj='" + rodzaj1 + "')=1";
                    fil_grup62 = fil_grup62 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and pp.rodzaj='" + rodzaj1 + "')=1";
                }

                //filtr grupa 
                string filgr1 = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!filgr1.Equals(""))
                {
                    fil_grup61 = fil_grup61 + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and pp.grupa6='" + filgr1 + "')=1";
                    fil_grup62 = fil_grup62 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and pp.grupa6='" + filgr1 + "')=1";
                }


                //filtr po dostępności produktu do wydania
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie") == "1")
                {
                    fil_grup61 = fil_grup61 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=zDZZ.prod_id and pp.act_Ewydawka<>0)=1";
                    fil_grup62 = fil_grup62 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id= DZZ.prod_id and pp.act_Ewydawka<>0)=1";
                }

                //filtr po grupie 
                string fil_idgrprod1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                string actewydawka_opcja = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                if (!fil_idgrprod1.Equals(""))
                {
                    string idgrprod1_1 = zms.SYS_GrProdID(user, g, idurzadzenia, fil_idgrprod1);
                    if (actewydawka_opcja.Equals("1"))
                    {
                        fil_grup61 = fil_grup61 + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and (pp.id_grprod=" + idgrprod1_1 + "    or Pp.rodzaj='T'))=1";
                        fil_grup62 = fil_grup62 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and (pp.id_grprod=" + idgrprod1_1 + "    or Pp.rodzaj='T'))=1";
                    }
                    else
                    {
                        fil_grup61 = fil_grup61 + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and (pp.id_grprod=" + idgrprod1_1 + "    ))=1";
                        fil_grup62 = fil_grup62 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and (pp.id_grprod=" + idgrprod1_1 + "    ))=1";
                    }
                }


                // Placeholders: {1} is the run digits, {2} is fil1 at the outer level, where dzk
                // is joined, {4} is the order day on zDz.DATA, and {5} is fil_grup61 inside the
                // ordered-sum subquery. An order is listed only when the filtered sum of
                // ilosc{kurs} over its own lines is non-zero.
                string kart0 = string.Format(
                @"SELECT 
                    k.konh_naz_skrot ,zdz.zam_id
                    , (case when tryb=0 then 'fak' else (case when tryb=1 then 'dd' else (case when tryb=2 then 'par' else (case when tryb=3 then 'rw' else (case when tryb=4 then 'fwe' else (case when tryb=5 then 'dar' else '???' end) end) end) end) end) end) as dok
                    FROM kontrahenci as k inner join [dok_zam] as zdz on zdz.konh_id=k.konh_id  
                    left join [dok_zam_kierowcy] as dzk on zdz.zam_id=dzk.zam_id  
                    where isnull((select sum(zdzz.ilosc{1}) from [dok_zam_zawart] as zdzz where zdz.zam_id=zdzz.zam_id {5}) ,0)<>0
                        {2} {4}"
                    , zmr.ReplaceAmrykany(kier_skrot), TylkoCyfry(kurs), fil1, fil2, " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "zDz.DATA", dzien.Date), fil_grup61, fil_grup62
                    );
                // A case-sensitive match. Any other tryb lists every order that passes the
                // non-zero test.
                if (tryb == "niewydane")
                {
                    // Issued quantities are matched to both the contractor and the order id, so
                    // each order is compared with its own issues. For example, an order of 5 with
                    // issues of 3 + 2 against that zam_id drops out. Here {3} is fil2, {5} is the
                    // issue day on ddout_data_wyst, {6} is fil_grup61 on the ordered side and {7}
                    // is fil_grup62 on the issue side.
                    kart0 = kart0 + string.Format(
                    @" 
                    and  isnull((select sum(zdzz.ilosc{1}) from [dok_zam_zawart] as zdzz where       zdz.zam_id=zdzz.zam_id  {6}) ,0)<>
                    isnull((select sum(dzz." + polewydanie1 + @") from [dok_dd] as dz inner join [dok_dd_zawart] as dzz on          dz.ddout_id=dzz.ddout_id
                      where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                        and dz.zmiany_nr='{1}' 
                        {3}
                        {5}
                        {7}
                    ) ,0)  
                    +isnull((select sum(dzz." + polewydanie1 + @")
                          from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                          where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                            and dz.zmiany_nr='{1}' 
                            {3}
                            {5}
                            {7}
                          ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    "
                    , zmr.ReplaceAmrykany(kier_skrot), TylkoCyfry(kurs), fil1, fil2, " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "zDz.DATA", dzien.Date)
                        , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)
                        , fil_grup61
                , fil_grup62);
                }
                // Appended after the optional niewydane condition, so it stays the final clause.
                kart0 = kart0 + @" order by k.konh_numer ";
                // Three fields per row: contractor short name, order id and document type.
                string[] opos = { "konh_naz_skrot", "zam_id", "dok" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, kart0, opos, "#", "!@$!");

            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_zam_Kontrahenci_dla_kier:" + ee.ToString()); return "Błąd";
            }
        }






        //--------------------------------------------------------------------------------------------------
        public string SYS_GrupaAso_s_waga(string user, string g, string idurzadzenia)
        {
            // Looks up the grupa6 value (Grupaaso) assigned to the calling device in s_wagi, keyed
            // by the device id reduced to digits. An empty id is replaced by "0" so the query
            // still has a number after IDwagi=. The replacement also changes the id used in this
            // method's log and query calls.
            if (idurzadzenia.Equals("")) { idurzadzenia = "0"; }
            pb1.dologuIU(user, g, idurzadzenia, "SYS_GrupaAso_s_waga:" + idurzadzenia);

            // IDwagi is compared without quotes, so only the digits of idurzadzenia are used. For
            // example, "W12" looks up IDwagi=12.
            string cia = "Select top 1 Grupaaso from s_wagi where IDwagi=" + TylkoCyfry(idurzadzenia);
            try
            {
                string[] opos = { "Grupaaso" };
                // Only the first element of the returned array is used.
                string str1 = pb1.SQL_Select(user, g, idurzadzenia, cia, opos)[0];
                pb1.dologuIU(user, g, idurzadzenia, "Grupaaso:" + str1);
                return str1;
            }
            catch (Exception ee)
            {
                // Every exception is logged and turned into "". Callers treat an empty string as
                // "no grupa6 filter".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_GrupaAso_s_waga:" + ee.ToString()); return "";
            }
        }

        /// <summary>
        /// Same lookup as SYS_GrupaAso_s_waga, but for the RodzajAso column. The result is spliced
        /// into the SQL as p.rodzaj or pp.rodzaj.
        /// </summary>
        public string SYS_RodzajAso_s_waga(string user, string g, string idurzadzenia)
        {

            // An empty device id is turned into "0", as in SYS_GrupaAso_s_waga.
            if (idurzadzenia.Equals("")) { idurzadzenia = "0"; }
            pb1.dologuIU(user, g, idurzadzenia, "SYS_RodzajAso_s_waga:" + idurzadzenia);

            // Only the digits of the device id are used, with no quotes around them.
            string cia = "Select top 1 RodzajAso from s_wagi where IDwagi=" + TylkoCyfry(idurzadzenia);
            try
            {
                string[] opos = { "RodzajAso" };
                string str1 = pb1.SQL_Select(user, g, idurzadzenia, cia, opos)[0];
                pb1.dologuIU(user, g, idurzadzenia, "SYS_RodzajAso_s_waga:" + str1);
                return str1;
            }
            catch (Exception ee)
            {
                // On failure it returns "". Most callers then add no rodzaj filter, while
                // Wypisz_Zam_Kontrahenci_szczegoly falls back to rodzaj 'P'.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_RodzajAso_s_waga:" + ee.ToString()); return "";
            }
        }

        // zostawia w wartości tylko cyfry, bo trafia ona do zapytania bez cudzysłowów
        private string TylkoCyfry(string wartosc)
        {
            // null gives "", and so does a value with no digits. The callers then splice an empty
            // number into their SQL.
            if (wartosc == null) { return ""; }
            StringBuilder sb = new StringBuilder();
            foreach (char ch in wartosc)
            {
                // Keeps only the ASCII digits 0 to 9, in order. For example, "k-2a" gives "2" and
                // "1 2" gives "12". A minus sign is dropped, so "-5" becomes "5".
                if (ch >= '0' && ch <= '9') { sb.Append(ch); }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Delegates to zms and adds the fixed "ActEWydawka" value. No token check is made here.
        /// </summary>
        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            return  zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActEWydawka");
        }

        /// <summary>
        /// Passes the device id straight to zms without a token check.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }

        /// <summary>
        /// Logs the user out through zms with the "ActEWydawka" value. An exception is logged and
        /// answered with "Błąd".
        /// </summary>
        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia)
        {
            try
            {
                string str1 = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActEWydawka");
                // An empty answer from zms is replaced by "!pusta!", so the device never receives
                // an empty string from this method.
                if (str1.Equals("")) { str1 = "!pusta!"; }
                return str1;
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_Wyloguj" + ee.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Login check. It forwards user, g, stanowisko and Password with "ActEWydawka" to zms.
        /// idurzadzenia is accepted but not forwarded.
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEWydawka");
        }

      





    }
}
