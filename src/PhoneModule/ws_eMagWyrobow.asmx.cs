/*
 * Serves warehouse handheld devices with web methods for route documents: listing routes,
 * customers and products, creating document headers, reporting issued, received and ordered
 * quantities, and queueing printouts. Each call carries user, g and a device id, and most methods
 * pass these to pb1.IsTokenOkIU before doing anything else. The methods then build T-SQL text, run
 * it through the pb1 helpers and return plain strings: '#'-separated lists, '~~'-separated fields,
 * a new document id, or "Błąd" on failure. Several methods work on a working date that moves to
 * the next day after the hour in hourgraniczna. Drukuj and Dodaj_DOK_trasa instead filter on the
 * database server's calendar day.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Services;
using System.Web.Script.Serialization;
using System.Data.SqlClient;

namespace briralor
{
    /// <summary>
    /// Script-enabled ASMX service. ASP.NET creates a new instance for every request, so the helper
    /// fields below are built fresh on each call and carry no state from one call to the next.
    /// Every web method returns a string rather than an object. Most of them report a failure as
    /// the bare word "Błąd" after logging the exception text through pb1.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class ws_emagwyrobow : System.Web.Services.WebService
    {

        /// <summary>
        /// Database helper used by this class for every query, insert, token check and log write.
        /// Its constructor arguments are fixed, so every method works against the same connection
        /// settings.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "eMagWyrobow");
        /// <summary>
        /// zmr supplies the string helpers applied to values spliced into SQL text
        /// (ReplaceAmrykany, ReplaceNawias). It also provides varlong, which turns text into a
        /// number, Magazyn2 for the number suffix, and Dat, which builds date conditions.
        /// </summary>
        Proste zmr = new Proste();
        /// <summary>
        /// zms handles login, logout and user lists. It also provides the name-to-id lookups
        /// SYS_KID, SYS_GrProdID and SYS_MagID, whose results are appended unquoted to WHERE
        /// clauses and so must come back as numeric text.
        /// </summary>
        ws_sys_procs zms = new ws_sys_procs();
        /// <summary>
        /// zmm performs the actual insertion of document lines for Dodaj_Pozycje_naz_skrot.
        /// </summary>
        ws_emag_procs zmm = new ws_emag_procs();

        /// <summary>
        /// Cut-off hour for the working date dmwp. From 20:00 onward, dmwp is tomorrow: a call at
        /// 21:15 works on the next day's orders and movements, while one at 19:59 works on today's.
        /// Dodaj_Pozycje_naz_skrot, Wypisz_kierowcy_konh_skrot, Wypisz_odbiorcy_konh_skrot and
        /// WydaiaPrzyjeciaMWMP use it. Drukuj, Dodaj_DOK_trasa and WydaiaPrzyjeciaMWMPKosze do not;
        /// they compare with the server's current day.
        /// </summary>
        int hourgraniczna = 20;

        //Odczyt nazwy (eMag) na podstawie ID urzadzenia
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            // Straight delegation to zms with the caller's values; this method makes no token
            // check of its own before the call.
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }

        #region Eletmagazynmwmp
        /// <summary>
        /// Queues one print request for each issue document that matches the route, warehouse,
        /// production group, shift, mwp_id and optional contractor. Only the print code
        /// EMAG:KIER:WYDRUK leads to database work. Any other code returns
        /// "Drukuj-BrakWydruku:'&lt;code&gt;'" straight away. A successful run answers
        /// "Drukuj-OK:'&lt;code&gt;'".
        /// </summary>
        [WebMethod]
        public string Drukuj(string user, string g, string idurzadzenia, string wydruk, string Magazyn, string trasa, string GrupaProd, string kurs, string mwp_id,string konh_naz_skrot)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Drukuj"))
            {
                return "Błąd";
            }

            // Every print request is recorded before the code is checked, including requests that
            // are then answered with Drukuj-BrakWydruku.
            pb1.dologuBłądIU(user, g, idurzadzenia, "Drukuj:wydruk" + wydruk);

            if (wydruk.Equals("EMAG:KIER:WYDRUK"))
            {
                try
                {

                    // An empty shift defaults to shift 1, so a device that omits it prints the
                    // documents of the first shift.
                    if (kurs.Equals(""))
                    {
                        kurs = "1";
                    }

                    // The shop filter below uses this fixed short name, not a caller value. If no
                    // contractor carries it, the isnull turns the lookup into id 0, and only
                    // documents whose id_sklepu is 0 can match.
                    string sub_odb_skrot = "!!!!!!";
                    string odb_where = "";

                    // Each name is resolved to its id with a top-1 subquery wrapped in
                    // isnull(...,0). An unknown route, warehouse or group therefore filters on id
                    // 0 instead of raising an error, and the print simply finds fewer or no
                    // documents.
                    odb_where += " and id_trasy=isnull((select top 1 ID_KierTr from [S_trasyzam] as kie where [NAZWA_TRASY]='" + zmr.ReplaceAmrykany(trasa) + "'),0)";
                    // The date filter compares the year, month and day of ddout_data_wyst with
                    // getdate(). Only documents issued on the server's current calendar day are
                    // printed, even after the hourgraniczna cut-off.
                    odb_where += " and Year(ddout_data_wyst) = Year(getdate()) And Month(ddout_data_wyst) = Month(getdate()) And Day(ddout_data_wyst) = Day(getdate())";
                    odb_where += " and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='" + zmr.ReplaceAmrykany(Magazyn) + "'),0)";
                    odb_where += " and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '" + zmr.ReplaceAmrykany(sub_odb_skrot) + "'),0)";
                    odb_where += " and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='" + zmr.ReplaceAmrykany(GrupaProd) + "'),0)";
                    odb_where += " and zmiany_nr='" + zmr.ReplaceAmrykany(kurs) + "'";
                    // mwp_id is the only filter value bound as a SQL parameter; the matching
                    // SqlParameter is handed to the select call below.
                    odb_where += " and mwp_id=@mwp_id";

                    // The contractor condition is added only for a non-empty short name. An empty
                    // one leaves documents of every contractor on that route eligible for
                    // printing.
                    if (!konh_naz_skrot.Equals(""))
                    {
                        odb_where += " and konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'),0)";
                    }

                    string id_w_dokumencie = "";

                    try
                    {
                        string sql_s = "select ddout_id from dok_mw where 1=1 " + odb_where + "";
                        string[] kol_s = { "ddout_id" };
                        // The result is treated as ddout_id values separated by '#'. For example,
                        // two matching documents give "15#16", which the loop turns into two queue
                        // rows.
                        id_w_dokumencie = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql_s, kol_s, new SqlParameter("@mwp_id", mwp_id));

                    }
                    catch(Exception exd)
                    {
                        // A failed lookup returns at once with the full exception text appended
                        // for the device, and no queue row is written.
                        return "Błąd zapisu wydruku (3b) " + exd.ToString();
                    }

                    // String.Split always returns at least one element, so the loop below runs at
                    // least once even when the lookup found nothing.
                    string[] idl = id_w_dokumencie.Split(("#").ToCharArray());

                    string wynikw = "";

                    // The ids are queued one by one. The first insert that does not answer
                    // "wykonano" stops the loop and returns its message. Ids queued before it stay
                    // in Wydruki_Kolejka, and later ones are not queued.
                    for (int i = 0; i < idl.Count(); i++)
                    {
                        try
                        {
                            // The queue row stores the user, the device id in idwagi (bound as
                            // @idurzadzenia), the print code and the document id; mac and ip are
                            // written empty. The document id is placed without quotes, so it has
                            // to be numeric text.
                            string sql = @"Insert into [Wydruki_Kolejka] 
                                            (
	                                            user_name
	                                            ,mac
	                                            ,ip
	                                            ,idwagi
	                                            ,wydruk
	                                            ,ddout_id
                                            )
                                            values
                                            (
	                                             '" + zmr.ReplaceAmrykany(user) + @"'
	                                            ,''
	                                            ,''
	                                            ,@idurzadzenia
	                                            ,'" + zmr.ReplaceAmrykany(wydruk) + @"'
	                                            ," + idl[i] + @"
                                            )
                                            ";

                            // WykonajIIN returns a status text, and the literal "wykonano" is
                            // treated as success both here and after the loop.
                            wynikw = this.pb1.WykonajIIN(user, g,idurzadzenia, sql, new SqlParameter("@idurzadzenia", idurzadzenia));
                            if(!wynikw.Equals("wykonano"))
                            {
                                return "Błąd:" + wynikw;
                            }
                        }
                        catch
                        {
                            return "Błąd zapisu wydruku (1)";
                        }

                    }

                    // The reply is decided by the outcome of the last insert made in the loop.
                    if(wynikw.Equals("wykonano"))
                    {
                        return "Drukuj-OK:'" + wydruk + "'";
                    }
                    else
                    {
                        return "Błąd:" + wynikw;
                    }
                }
                catch (Exception ec)
                {
                    // Unexpected errors anywhere in the print branch are logged with the full
                    // exception and reported to the device only as "Błąd".
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Drukuj" + ec.ToString());
                    return "Błąd";
                }
            }
            else
            {
                return "Drukuj-BrakWydruku:'" + wydruk + "'";
            }


        }

        /// <summary>
        /// Returns a fixed '#'-separated list of three document kinds after the token check. No
        /// database query is made apart from the token check and the log entry.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            string rodzaje = "WYDANIA/ZWROTY PRODUKTÓW#WYDANIA/PRZYJĘCIA KOSZY#WYDRUK";

            try
            {
                if(!pb1.IsTokenOkIU(user,g,idurzadzenia, "Wypisz_rodzaje_dokumentow"))
                {
                    return "Błąd";
                }

                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + rodzaje);

                return rodzaje;
            }
            catch(Exception eri)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rodzaje_dokumentow:" + eri.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Creates one document header in the table named by Tablica and returns the new DDOUT_ID,
        /// the helper's result text, or "Błąd". The table name is only bracketed and passed through
        /// zmr.ReplaceNawias. Tablica must therefore name a table with every column that the chosen
        /// branch inserts. The contractor is matched with LIKE against the full name KONH_NAZWA;
        /// the first match is used, or 0 when none is found.
        /// </summary>
        [WebMethod]
        public string Dodaj_DOK(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string NaMagazyn, string Sklep, string GrupaProd, string Status,string LiniaNazwa,string id_dok_zalezny)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK"))
            {
                return "Błąd";
            }

            try
            {

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK:" + kon_naz_skrot);

                if (Status.Equals(""))
                {
                    Status = "1";
                }

                Status = "0";

                // Number suffix: the Magazyn2 form of the warehouse name, followed by "/" and the
                // line name when one is given. A line "L2" therefore yields "<Magazyn2
                // result>/L2".
                string koniec_numeru = zmr.Magazyn2(Magazyn);

                if(LiniaNazwa != "")
                {
                    koniec_numeru = koniec_numeru + "/" + LiniaNazwa;
                }

                pb1.dologuIU(user, g, idurzadzenia, koniec_numeru);

                string sqlmain = "";
                // The table name is compared in upper case, so "dok_pz" selects the same shape as
                // "DOK_PZ". DOK_PZ and DOK_ZAK share one statement that additionally stamps
                // data_mag with the current time.
                if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK")
                {
                    // The short log entries "1", "1a", "1b", "1c" and "1d" record which statement
                    // shape was chosen. "2" is written after the text is built and before it runs.
                    pb1.dologuIU(user, g, idurzadzenia, "1");
                    // The sequence number is the highest num_ndok in the same table for this
                    // calendar year and warehouse with smz_id 0, plus 1. Without any rows it
                    // starts at 1. The updlock and holdlock hints keep the scanned range locked
                    // until the transaction ends, so concurrent inserts wait instead of reading
                    // the same maximum. DDOUT_NUMER is "<n>/<month>/<year>" with the suffix
                    // appended directly. For example, a maximum of 41 in month 3 gives
                    // "42/3/<year><suffix>".
                    sqlmain = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,data_mag,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST) 
                                        Values(
                                         getdate()
                                        ,getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from [{3}] with (updlock, holdlock) where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from [{3}] with (updlock, holdlock) where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,'{8}'
                                        )", zmr.ReplaceAmrykany(kon_naz_skrot), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(), zmr.ReplaceNawias(Tablica), zmr.ReplaceAmrykany(koniec_numeru), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), user);

                }
                else if (Tablica.ToUpper() == "DOK_MMZ")
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1a");
                    // DOK_MMZ also stores na_id_Magazynu, the id of the NaMagazyn warehouse (0
                    // when the name is unknown). Only this branch and the two that follow use
                    // NaMagazyn.
                    sqlmain = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from [{3}] with (updlock, holdlock) where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from [{3}] with (updlock, holdlock) where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,'{8}'
                                        )", zmr.ReplaceAmrykany(kon_naz_skrot), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(), zmr.ReplaceNawias(Tablica), zmr.ReplaceAmrykany(koniec_numeru), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), user);

                }
                else if (Tablica.ToUpper() == "DOK_PRS")
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1b");

                    // An empty linked-document id becomes 0 because it is bound as
                    // @id_dok_zalezny. Only the DOK_PRS and DOK_PZS statements reference that
                    // parameter, though it is supplied with every shape.
                    if(id_dok_zalezny.Equals(""))
                    {
                        id_dok_zalezny = "0";
                    }

                    // DOK_PRS additionally stores the production line id looked up from
                    // LiniaNazwa, and the linked document in id_dok_pzs. DOK_PZS below has the
                    // same shape but writes the link to id_dok_prs, so each kind keeps the link in
                    // the column named after the other kind.
                    sqlmain = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_pzs,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from [{3}] with (updlock, holdlock) where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from [{3}] with (updlock, holdlock) where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,@id_dok_zalezny
                                        ,'{9}'
                                        )", zmr.ReplaceAmrykany(kon_naz_skrot), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(), zmr.ReplaceNawias(Tablica), zmr.ReplaceAmrykany(koniec_numeru), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(LiniaNazwa), user);

                }
                else if (Tablica.ToUpper() == "DOK_PZS")
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1c");

                    if (id_dok_zalezny.Equals(""))
                    {
                        id_dok_zalezny = "0";
                    }

                    sqlmain = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_prs,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        , getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from [{3}] with (updlock, holdlock) where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from [{3}] with (updlock, holdlock) where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,@id_dok_zalezny
                                        ,'{9}'
                                        )", zmr.ReplaceAmrykany(kon_naz_skrot), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(), zmr.ReplaceNawias(Tablica), zmr.ReplaceAmrykany(koniec_numeru), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(LiniaNazwa), user);

                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1d");
                    // Any other table name falls back to the base shape, without data_mag, target
                    // warehouse, line or linked document.
                    sqlmain = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from [{3}] with (updlock, holdlock) where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from [{3}] with (updlock, holdlock) where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,'{8}'
                                        )", zmr.ReplaceAmrykany(kon_naz_skrot), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(), zmr.ReplaceNawias(Tablica), zmr.ReplaceAmrykany(koniec_numeru), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), user);

                }

                pb1.dologuIU(user, g, idurzadzenia, "2");

                //DDOUT_ID dodanego dokumentu z tej samej paczki co insert (ostatni w tabeli może być dokumentem innego urządzenia)
                string wynik = this.pb1.Sql_Update(user, g, idurzadzenia, sqlmain + "; select SCOPE_IDENTITY() as DDOUT_ID", "DDOUT_ID", new SqlParameter("@id_dok_zalezny", id_dok_zalezny));

                // A positive varlong of the result is treated as a new id and written to the log.
                // The result is returned unchanged either way, so the device gets either the id or
                // the helper's message.
                if (zmr.varlong(wynik) > 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, wynik);
                }
                return wynik;
            }
            catch (Exception exw)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK:" + exw.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Adds a line to a document through zmm.wew_Dodaj_Pozycje_naz_skrot, using the working
        /// date that hourgraniczna decides. Ilosc is passed in two argument slots. The six empty
        /// strings fill arguments of that routine that this entry point leaves blank.
        /// </summary>
        [WebMethod]
        public string Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc, string GrupaProd,string konh_naz_skrot, string konh_naz_skrot_pozycji)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot"))
            {
                return "Błąd";
            }

            DateTime dmwp = DateTime.Today;
            // After 20:00 the line is dated to the next day, the same date that the report methods
            // below filter on.
            if (DateTime.Now.Hour >= hourgraniczna) { dmwp = dmwp.AddDays(1); }

            return zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, Tablica, ZwrotId, naz_skrot, Ilosc,  "", "", "", "", "", "", dmwp, GrupaProd, Ilosc, konh_naz_skrot_pozycji);

        }

        
        //Logowanie magazynowe
        //Czy zalogowano poprawnie.
        [WebMethod]
        public string SYS_CzyLogowanieOkaxMag(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            // Checks a login for a workstation and password through the shared zms routine,
            // passing the same fixed literal as the other SYS_ methods in this class.
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEMpMw");
        }

        /// <summary>
        /// Lists route names that have work on the working date for one shift. A route qualifies
        /// when its ID_KierTr is negative, active is -1, and at least one order line has a positive
        /// quantity for that shift with the route set as that shift's driver. The names come back
        /// joined by SQL_Select_ciag_PZ_pusta.
        /// </summary>
        [WebMethod]
        public string Wypisz_kierowcy_konh_skrot(string user, string g, string idurzadzenia, string kurs)
        {

            string wynik = "";
            string kier;

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }

                DateTime dmwp = DateTime.Today;
                if (DateTime.Now.Hour >= hourgraniczna) { dmwp = dmwp.AddDays(1); }

                kier = "Select t.[nazwa_trasy] from S_trasyzam as t WHERE t.ID_KierTr<0 and t.active=-1 ";
                // The shift number picks the column pair: kurs "2" reads dzz.ilosc2 and
                // dzk.kier_id2. varlong turns kurs into a number before it becomes part of a
                // column name.
                kier = kier + " and  isnull((select sum(dzz.ilosc"+zmr.varlong(kurs)+")";
                kier += " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id";
                kier += " left join [dok_zam_kierowcy] as dzk on dz.zam_id = dzk.zam_id";
                // The left join to dok_zam_kierowcy acts as a match here, because the WHERE clause
                // requires its shift driver column to equal the route id.
                kier = kier + " where dzk.kier_id"+zmr.varlong(kurs)+"= t.ID_KierTr";
                kier = kier + " and dzz.ilosc" + zmr.varlong(kurs) + ">0";
                // zmr.Dat supplies the condition that limits Dz.DATA to the working date dmwp.
                kier = kier + " and " + zmr.Dat(user, g, idurzadzenia, dmwp.Date, "Dz.DATA", dmwp.Date);
                // The sum is wrapped in isnull(...,0) > 0, so a route with no matching order lines
                // (a NULL sum) drops out rather than making the comparison unknown.
                kier += " ),0)>0";

                string[] kol = { "nazwa_trasy" };

                wynik = this.pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, kier, kol);
                return wynik;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_kierowcy_konh_skrot:" + e.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Lists, in name order, the short names of customers whose orders on the working date have
        /// a positive quantity for the given shift and belong to the given route as that shift's
        /// driver. Only the konh_naz_skrot column is read back into the reply.
        /// </summary>
        [WebMethod]
        public string Wypisz_odbiorcy_konh_skrot(string user, string g, string idurzadzenia, string kurs, string trasa)
        {

            string wynik = "";
            string kier;

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }

                DateTime dmwp = DateTime.Today;
                if (DateTime.Now.Hour >= hourgraniczna) { dmwp = dmwp.AddDays(1); }

                // DISTINCT removes the repeats caused by joining every order line. The first
                // column combines the short name, " ~~ " and the number of one dok_mp document for
                // that customer, issued on the order's day for the same shift, or an empty string
                // when none exists.
                kier = @"Select DISTINCT t.konh_naz_skrot 
                    +' ~~ ' + 
                    isnull((
                select top 1 ddout_numer from dok_mp as mp where mp.konh_id=dz.konh_id and year(mp.ddout_data_wyst)=year(dz.data) and month(mp.ddout_data_wyst)=month(dz.data) and day(mp.ddout_data_wyst)=day(dz.data)
                    and mp.zmiany_nr=" + zmr.varlong(kurs) + @"
                ),'') as  kkkkk,t.konh_naz_skrot ";

                kier += " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id inner join kontrahenci as  t on dz.konh_id=t.konh_id";
                kier += " left join [dok_zam_kierowcy] as dzk on dz.zam_id = dzk.zam_id";
                kier = kier + " where dzz.ilosc"+zmr.varlong(kurs)+">0";
                // The route condition is a correlated check on the shift driver column. The driver
                // must be a route with a negative id and the given name. With no such route the
                // subquery yields NULL, the "=1" comparison fails, and the order is excluded.
                kier = kier + " and (Select top 1 1 from S_trasyzam as t WHERE t.ID_KierTr<0 and t.ID_KierTr=dzk.kier_id" + zmr.varlong(kurs) + " and t.[nazwa_trasy]='" + zmr.ReplaceAmrykany(trasa) + "')=1";
                kier = kier + " and " + zmr.Dat(user, g, idurzadzenia, dmwp.Date, "Dz.DATA", dmwp.Date);
                kier += " order by t.konh_naz_skrot";

                string[] kol = { "konh_naz_skrot" };

                wynik = this.pb1.SQL_Select_ciag_PZ_pusta(user,g,idurzadzenia,kier, kol);
                return wynik;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_odbiorcy_konh_skrot:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Builds a per-product report for one route, shift, shop, warehouse and production group
        /// on the working date. Each product comes back as one opis string such as "&lt;short&gt;
        /// ~~ &lt;name&gt;~~wyd:~~ 5.000~~przyj:~~ 3.000~~kier:~~ 11.000~~grupa:~~
        /// &lt;group&gt;~~modyfikowano:~~ 0". Any failure is answered with "Błąd".
        /// </summary>
        [WebMethod]
        public string WydaiaPrzyjeciaMWMP(string user, string g, string idurzadzenia, string kier_skrot, string rodzaj, string Magazyn, string Sklep,string GrupaProd, string kurs, string tryb, string GrupaProdDZ, string Konh_naz_skrot, string konh_naz_skrot_pozycji)
        {
            string towar;

            // The working date is computed before the token check and is used for every date
            // condition in the query below.
            DateTime dmwp = DateTime.Today;
            if (DateTime.Now.Hour >= hourgraniczna) { dmwp = dmwp.AddDays(1); }

            try
            {

                if (!pb1.IsTokenOkIU(user,g,idurzadzenia, "WydaiaPrzyjeciaMWMP"))
                {
                    return "Błąd";
                }

                // The numbered WydaiaPrzyjeciaMWMP entries trace the steps of building the query
                // and are written on every call, together with the contractor values used.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:1");

                string warunek;

                // warunek filters issue and receipt documents (dok_mw and dok_mp) by route name
                // and shift. It also appends the shop, production group and warehouse ids from the
                // zms lookups unquoted.
                warunek = string.Format(@"and k.nazwa_trasy= '" + zmr.ReplaceAmrykany(kier_skrot) + "' and d.zmiany_nr ='" + zmr.ReplaceAmrykany(kurs) + "'", user);
                warunek = warunek + " and d.id_sklepu=" + zms.SYS_KID(user,g,idurzadzenia, zmr.ReplaceAmrykany(Sklep));
                warunek = warunek + " and d.ID_GRPROD=" + zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(GrupaProd));
                warunek = warunek + " and d.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));
                
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:2");

                string warunek_dz;
                string konh; string pkonh;

                // warunek_dz is the same filter but uses GrupaProdDZ as the production group. It
                // is applied to the ordered quantities from dok_dz and dok_pw, so orders may come
                // from a different group than the one whose movements are counted.
                warunek_dz = string.Format(@"and k.nazwa_trasy= '" + zmr.ReplaceAmrykany(kier_skrot) + "' and d.zmiany_nr ='" + zmr.ReplaceAmrykany(kurs) + "'", user);
                warunek_dz = warunek_dz + " and d.id_sklepu=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Sklep));
                warunek_dz = warunek_dz + " and d.ID_GRPROD=" + zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(GrupaProdDZ));
                warunek_dz = warunek_dz + " and d.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));

                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:" + Konh_naz_skrot);

                // konh limits the order sources by the contractor on the document header
                // (d.konh_id). pkonh limits issue and receipt lines by the contractor stored on
                // each line (dz.zkonh_id).
                konh = "konh_id=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Konh_naz_skrot));
                pkonh = "zkonh_id=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(konh_naz_skrot_pozycji));

                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:" + pkonh);

                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:3");

                // The inner query gives one row per product. wyd is the total of issue lines and
                // prz the total of receipt lines, each an empty string when there are none. przmod
                // counts receipt lines whose operation date differs from their creation date; any
                // such line shows modyfikowano 1. kie is ordered quantity minus shortages from
                // dok_dz plus dok_pw. For example, 10 ordered with 1 short plus 2 gives "11.000".
                // Casting to decimal(19,3) fixes three decimal places.
                towar = @"
                    Select prod_naz_skrot +' ~~ ' +prod_nazwa_id + '~~wyd:~~ ' + wyd + '~~przyj:~~ ' + prz + '~~kier:~~ ' + kie + '~~grupa:~~ ' + grupa + '~~modyfikowano:~~ ' + (case when przmod=0 then '0' else '1' end)   as opis                      
                From

                (Select top 99999 
                p.prod_naz_skrot 
                ,p.prod_nazwa_id
                ,p.prod_numer_id
                ,isnull(
                (select replace(CAST(sum(dz.zddout_ilosc) AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                  " + warunek + @"
                  and " + zmr.Dat(user, g, idurzadzenia, dmwp.Date, "D.ddout_data_wyst", dmwp.Date) + @"
                  and dz." + pkonh + @"
                )
                ,'') as wyd
                ,isnull(
                (select replace(CAST(sum(dz.zddout_ilosc) AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id  
                  " + warunek + @"
                  and " + zmr.Dat(user, g, idurzadzenia, dmwp.Date, "D.ddout_data_wyst", dmwp.Date) + @"
                  and dz." + pkonh + @"
                  )
                ,'') as prz
                ,isnull(
                (select sum(1) FROM [dok_mp_zawart] as dz inner join dok_mp as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where           dz.prod_id=p.Prod_id 
                    " + warunek + @"
                    and " + zmr.Dat(user, g, idurzadzenia, dmwp.Date, "D.ddout_data_wyst", dmwp.Date) + @"
                    and dz.zdata_operacji<>dz.zdata_utworzenia
                    and dz." + pkonh + @"
                )
                ,0) as przmod
                ,replace(CAST(

                    isnull(
                    (select sum(dz.zddout_ilosc-dz.zddout_ilosc_braki) as Ilosc FROM [dok_dz_zawart] as dz inner join dok_dz as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                    " + warunek_dz + @"
                    and " + zmr.Dat(user, g, idurzadzenia, dmwp.Date, "D.ddout_data_wyst", dmwp.Date) + @"
                    and d." + konh + @"
                    )
                   ,0)
                    +isnull(
                    (select sum(dz.zddout_ilosc-dz.zddout_ilosc_braki)  as Ilosc FROM [dok_pw_zawart] as dz inner join dok_pw as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                    " + warunek_dz + @"
                    and " + zmr.Dat(user, g, idurzadzenia, dmwp.Date, "D.ddout_data_wyst", dmwp.Date) + @"
                    and d." + konh + @"
                    )
                    ,0)
                AS decimal(19,3)),'.','.')
                as kie 
                ,p.grupa
                from Produkty as P ";

                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:4");

                // Only format slot {1}, rodzaj, appears in this fragment. Products must be
                // switched on (prod_on<>0) and of the requested kind.
                towar = towar + String.Format(@" Where p.prod_on<>0 
                                            and p.Rodzaj='{1}'"
                    , zmr.ReplaceAmrykany(kier_skrot)
                    , zmr.ReplaceAmrykany(rodzaj)
                    , zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(Sklep)
                    , zmr.ReplaceAmrykany(GrupaProd)
                    , zmr.ReplaceAmrykany(kurs)
                    );

                // The product list is limited to the group of GrupaProd, not GrupaProdDZ.
                towar = towar + " and ID_GRPROD=" + zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(GrupaProd));

                // Mode "1" keeps only products with a non-zero receipt, issue or ilosc_na_magazyn
                // total on the working date. Any other mode lists every matching product,
                // including ones with empty wyd and prz.
                if (tryb.Equals("1"))
                {
                    towar = towar + String.Format(@" and (
                      isnull((select sum(dz.zddout_ilosc) FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                      " + warunek + @"
                      and " + zmr.Dat(user, g, idurzadzenia, dmwp.Date, "D.ddout_data_wyst", dmwp.Date) + @"
                      and dz." + pkonh + @"
                      ),0)<>0
                      or 
                      isnull((select sum(dz.zddout_ilosc) FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id  
                      " + warunek + @"
                      and " + zmr.Dat(user, g, idurzadzenia, dmwp.Date, "D.ddout_data_wyst", dmwp.Date) + @"
                      and dz." + pkonh + @"
                       ),0)<>0
                      or 
                      isnull((select sum(dz.ilosc_na_magazyn) FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                      " + warunek + @"
                        and " + zmr.Dat(user, g, idurzadzenia, dmwp.Date, "D.ddout_data_wyst", dmwp.Date) + @"
                        and dz." + pkonh + @"
                        ),0)<>0
                      )");
                }

                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:5");

                // Closes the derived table ttt. The outer query sorts by product number, so the
                // device gets the products in catalogue order.
                towar = towar + @" group by p.prod_numer_id,p.prod_naz_skrot,p.prod_id,p.prod_nazwa_id,p.grupa) as ttt
                        order by prod_numer_id";

                string[] kol = { "opis" };
                // A failure of the final query returns "Błąd" without a log entry. Failures while
                // building the text reach the outer catch, which does log them.
                try
                {
                    towar = this.pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, towar, kol);
                    return towar;
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception et)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:" + et.ToString());
                return "Błąd";
            }


        }

        /// <summary>
        /// Basket report for one route, shift, warehouse, shop and production group. For each
        /// product, bo is this calendar year's issues minus receipts, and wyd and prz are today's
        /// issues and receipts. For example, 30 issued and 25 received this year gives "~~bo:~~
        /// 5.000". All date conditions use getdate(), not dmwp.
        /// </summary>
        [WebMethod]
        public string WydaiaPrzyjeciaMWMPKosze(string user, string g, string idurzadzenia, string kier_skrot, string rodzaj, string Magazyn, string Sklep, string GrupaProd, string kurs, string tryb)
        {

            string towar;

            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP"))
                {
                    return "Błąd";
                }

                // Names are resolved inline with top-1 subqueries that yield 0 when unknown,
                // rather than through the zms lookups. Format slots: {0} route name, {2}
                // warehouse, {3} shop short name, {4} group, {5} shift. {1} is used by the WHERE
                // fragment below.
                towar = string.Format(@"Select prod_naz_skrot +' ~~ ' +prod_nazwa_id + '~~bo:~~ ' + bo + '~~wyd:~~ ' + wyd + '~~przyj:~~ ' + prz  as opis 
                        From
                        (Select top 99999 p.prod_naz_skrot ,p.prod_nazwa_id,p.prod_numer_id
                        ,replace(CAST(   (isnull((select sum(dz.zddout_ilosc)  FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) 
                         and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                         and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) 
                         and year(ddout_data_wyst)=year(getdate())),0)
                                         -isnull((select sum(dz.zddout_ilosc)  FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) and year(ddout_data_wyst)=year(getdate())),0)
                                          ) AS decimal(19,3)),'.','.') as bo
                        ,isnull((select replace(CAST(sum(dz.zddout_ilosc)  AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())),'') as wyd
                        ,isnull((select replace(CAST(sum(dz.zddout_ilosc)  AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())),'') as prz
                        from Produkty as P "
                , zmr.ReplaceAmrykany(kier_skrot)
                , zmr.ReplaceAmrykany(rodzaj)
                , zmr.ReplaceAmrykany(Magazyn)
                , zmr.ReplaceAmrykany(Sklep)
                , zmr.ReplaceAmrykany(GrupaProd)
                , zmr.ReplaceAmrykany(kurs)
                );

                towar = towar + String.Format(@"Where p.prod_on<>0 
                            and p.Rodzaj='{1}' 
                            "
                    , zmr.ReplaceAmrykany(kier_skrot)
                    , zmr.ReplaceAmrykany(rodzaj)
                    , zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(Sklep)
                    , zmr.ReplaceAmrykany(GrupaProd)
                    , zmr.ReplaceAmrykany(kurs)
                    );

                // Here an empty tryb is the filtering mode: only products with non-zero issues or
                // receipts this year are listed. Any other value lists every enabled product of
                // the kind. This is the reverse of the "1" switch in WydaiaPrzyjeciaMWMP.
                if (tryb.Equals(""))
                {
                    towar = towar + String.Format(@" and (
                                 isnull((select sum(dz.zddout_ilosc) FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) and year(ddout_data_wyst)=year(getdate()) ),0)<>0
                                 or isnull((select sum(dz.zddout_ilosc) FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) and year(ddout_data_wyst)=year(getdate()) ),0)<>0
                                )"
                    , zmr.ReplaceAmrykany(kier_skrot)
                    , zmr.ReplaceAmrykany(rodzaj)
                    , zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(Sklep)
                    , zmr.ReplaceAmrykany(GrupaProd)
                    , zmr.ReplaceAmrykany(kurs)
                    );
                }

                // Groups by the product columns, closes the derived table and orders the rows by
                // product number.
                towar = towar + @"group by p.prod_numer_id,p.prod_naz_skrot,p.prod_id,p.prod_nazwa_id) as ttt
                        order by ttt.prod_numer_id";

                string[] kol = { "opis" };
                try
                {
                    towar = this.pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, towar, kol);
                    return towar;
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch(Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMPKosze:" + e.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Returns the id of today's route document that matches route, warehouse, shop, production
        /// group, shift, mwp_id and an optional contractor. If no such document exists, it inserts
        /// one and returns the new id. Repeated calls for the same keys on the same server day
        /// therefore reuse one header instead of creating duplicates.
        /// </summary>
        [WebMethod]
        public string Dodaj_DOK_trasa(string user, string g, string idurzadzenia, string Tablica, string trasa, string Magazyn, string Sklep, string GrupaProd, string Status, string kurs, string mwp_id,string konh_naz_skrot)
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK_trasa"))
            {
                return "Błąd";
            }

            try
            {

                pb1.dologuIU(user, g, idurzadzenia, trasa);


                if (Status.Equals(""))
                {
                    Status = "1";
                }

                Status = "0";

                pb1.dologuIU(user, g, idurzadzenia, Magazyn);

                string szukaj_wzor;

                string kier_id = "0";


                // With a route name, the driver is read from the newest trasy_dni row for that
                // route and group, from column kier_id<shift>. Without a route, kier_id stays "0".
                if (!trasa.Equals(""))
                {
                    string szukaj_kier = string.Format(" select top 1 [kier_id{2}] as kier FROM [trasy_dni]  where id_trasy=isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '{0}'),0) and  ID_GRPROD=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{1}'),0) ", zmr.ReplaceAmrykany(trasa), zmr.ReplaceAmrykany(GrupaProd), zmr.varlong(kurs));

                    szukaj_kier += @"order by data desc";

                    string[] kol2 = { "kier" };
                    string[] kier_dane = pb1.SQL_Select(user, g, idurzadzenia, szukaj_kier, kol2);
                    try
                    {

                        // SQL_Select signals a failed query by putting "Błąd" in the first
                        // element. An empty result array raises an index error instead, which the
                        // catch below logs and answers with "Błąd".
                        if (kier_dane[0].Equals("Błąd"))
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:eMAG_Dodaj_DOK_konh_naz_skrot - Bład w zapytaniu odczyt kier_id");
                            return "Błąd";
                        }

                        kier_id = kier_dane[0];

                        // An empty driver value is normalised to "0" so that the fallback below
                        // and the later insert always get a number.
                        if (kier_id.Equals(""))
                        {
                            kier_id = "0";
                        }

                        // When the group has no driver set, the lookup is repeated for rows with
                        // ID_GRPROD 0, which are not tied to any group. If that also finds
                        // nothing, kier_id stays "0".
                        if (kier_id.Equals("0"))
                        {

                            string szukaj_kier_b = string.Format(" select top 1 [kier_id{2}] as kier FROM [trasy_dni]  where id_trasy=isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '{0}'),0) and  ID_GRPROD=0 order by data desc", zmr.ReplaceAmrykany(trasa), zmr.ReplaceAmrykany(GrupaProd), zmr.varlong(kurs));

                            string[] kol2b = { "kier" };
                            string[] kier_dane_b = pb1.SQL_Select(user, g, idurzadzenia, szukaj_kier_b, kol2b);
                            try
                            {

                                if (kier_dane_b[0].Equals("Błąd"))
                                {
                                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:eMAG_Dodaj_DOK_konh_naz_skrot - Bład w zapytaniu odczyt kier_id");
                                    return "Błąd";
                                }

                                kier_id = kier_dane_b[0];

                                if (kier_id.Equals(""))
                                {
                                    kier_id = "0";
                                }
                            }
                            catch(Exception exc)
                            {
                                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:eMAG_Dodaj_DOK_konh_naz_skrot - Bład w zapytaniu odczyt kier_id:" + exc.ToString());
                                return "Błąd";
                            }
                    

                        }

                    }
                    catch(Exception exb)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:eMAG_Dodaj_DOK_konh_naz_skrot - Bład w zapytaniu odczyt kier_id:" + exb.ToString());
                        return "Błąd";
                    }

                }


                 // Pattern for finding an existing header issued today on the server's clock.
                 // String.Format places only slots 0, 3, 6, 7, 9 and 10 in it. @mwp_id is bound as
                 // a parameter.
                 szukaj_wzor = "SELECT top 1 DDOUT_ID FROM [{3}] where id_trasy=isnull((select top 1 ID_KierTr from [S_trasyzam] as kie where [NAZWA_TRASY]='{0}'),0) and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())" +
                        " and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)" +
                        " and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0)" +
                        " and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0)" +
                        " and mwp_id=@mwp_id" +
                        " and  zmiany_nr='{9}'" +
                        "";

                string szukaj = String.Format(
                    szukaj_wzor
                        , zmr.ReplaceAmrykany(trasa)
                        , System.DateTime.Now.Month.ToString()
                        , System.DateTime.Now.Year.ToString()
                        , zmr.ReplaceNawias(Tablica)
                        , zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn))
                        , zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(GrupaProd)
                        , zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(user)
                        , zmr.ReplaceAmrykany(kurs)
                        , zmr.ReplaceAmrykany(Sklep)
                        , zmr.ReplaceAmrykany(mwp_id)
                        );

                // The contractor condition is added only when a short name is given, mirroring the
                // filter Drukuj uses.
                if (!konh_naz_skrot.Equals(""))
                {
                    szukaj = szukaj + String.Format("and konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(konh_naz_skrot));
                }

                // With several matches the newest header wins, because results are ordered by
                // descending DDOUT_ID.
                szukaj = szukaj + "order by DDOUT_ID desc";

                

                string[] kol1o = { "DDOUT_ID" };
                string[] znalezione =pb1.SQL_Select(user, g, idurzadzenia, szukaj, kol1o, new SqlParameter("@mwp_id", mwp_id));
   
                // A positive id found here is returned at once and nothing is inserted. Any
                // exception while reading the result is swallowed, and the code goes on to create
                // a new header.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, znalezione[0]);
                    if (zmr.varlong(znalezione[0]) > 0)
                    {
                        return znalezione[0];
                    }
                }
                catch
                {
                }

                string sql_mainq = "";

                // konhdodaj is the SQL value written into konh_id and Kier_ID. It is the driver id
                // found above, or a contractor lookup expression when konh_naz_skrot is given (0
                // for an unknown name).
                string konhdodaj = kier_id;

                if (!konh_naz_skrot.Equals(""))
                {
                    konhdodaj = String.Format("isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(konh_naz_skrot));
                }

                // num_ndok is the year's highest number plus 1 within the same warehouse,
                // production group and numbering kind. smz_id is the sm_id of the S_RODZAJ_MWP row
                // for mwp_id, locked as in Dodaj_DOK. DDOUT_NUMER adds "/<group>" when a group is
                // given and "/<nag_mp>" when the numbering settings have one. For example, n 7,
                // month 5, group A and nag_mp K give "7/5/<year><suffix>/A/K".
                sql_mainq = String.Format(@"
                                    Insert into [{3}](konh_id,DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,id_trasy,Kier_ID,STATUS_ID,MAGAZYN_ID,ID_GRPROD,DDOUT_NUMER,num_ndok,FAKOUT_WYST,zmiany_nr,id_sklepu,mwp_id,smz_id) 
                                    Values(
                                    {12}
                                    ,getdate()
                                    ,getdate()
                                    ,isnull((select top 1 ID_KierTr from [S_trasyzam] as kie where [NAZWA_TRASY]='{0}'),0) 
                                    ,{12}
                                    ,'{5}'
                                    ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                    ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0)
                                    ,CONVERT(varchar(30),(isnull((select max(num_ndok) from [{3}] with (updlock, holdlock) where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0) and  smz_id=isnull((Select top 1 sm_id from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{11}'),0)),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'+(case when '{6}'='' then '' else '/'+'{6}' end)+isnull((select top 1 '/'+nag_mp from S_SPOSOB_NUMERACJI as sm inner join S_RODZAJ_MWP as rm on sm.sm_id=rm.sm_id and rm.ID_MWP='{11}'),'')
                                    ,isnull((select max(num_ndok) from [{3}] as d with (updlock, holdlock) where year(d.ddout_data_wyst)={2} and d.magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)  and d.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0) and  d.smz_id=isnull((Select top 1 sm_id from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{11}'),0)),0)+1
                                    ,'{8}'
                                    ,'{9}'
                                    ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0) 
                                    ,@mwp_id
                                    ,isnull((Select top 1 sm_id from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{11}'),0) 
                                    )"
                    , zmr.ReplaceAmrykany(trasa)
                    , System.DateTime.Now.Month.ToString()
                    , System.DateTime.Now.Year.ToString()
                    , zmr.ReplaceNawias(Tablica)
                    , zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn))
                    , zmr.ReplaceAmrykany(Status)
                    , zmr.ReplaceAmrykany(GrupaProd)
                    , zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(user)
                    , zmr.ReplaceAmrykany(kurs)
                    , zmr.ReplaceAmrykany(Sklep)
                    , zmr.ReplaceAmrykany(mwp_id)
                    , konhdodaj
                    );



                //DDOUT_ID dodanego dokumentu z tej samej paczki co insert (ostatni w tabeli może być dokumentem innego urządzenia)
                string wynik = this.pb1.Sql_Update(user, g, idurzadzenia, sql_mainq + "; select SCOPE_IDENTITY() as DDOUT_ID", "DDOUT_ID", new SqlParameter("@mwp_id", mwp_id));

                // As in Dodaj_DOK, only a positive id is logged, and the raw result goes back to
                // the device.
                if (zmr.varlong(wynik) > 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, wynik);
                }
                return wynik;
            }
            catch (Exception exw)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK:" + exw.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the fixed shift list 1, 2, 3 with a trailing '#' after the token check. The
        /// queries above build column names such as ilosc1 from a shift number, so a shift outside
        /// this list would refer to a column like ilosc4.
        /// </summary>
        [WebMethod]
        public string Magazyn_Wypisz_Kursy(string user, string g, string idurzadzenia)
        {
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Magazyn_Wypisz_Kursy"))
                {
                    return "Błąd";
                }

                return "1#2#3#";
            }
            catch(Exception eri)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądMagazyn_Wypisz_Kursy:" + eri.ToString());
                return "Błąd";
            }
        }

        //Logowanie dla stanowisk
        //Czy zalogowano poprawnie.
        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            // Same login check as SYS_CzyLogowanieOkaxMag, reached under a second method name with
            // the same fixed literal.
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEMpMw");
        }

        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia)
        {
            try
            {
                // An empty reply from the logout routine is replaced by "!pusta!", and any
                // exception becomes "Błąd", so the device never receives empty text.
                string errorw = zms.SYS_Wyloguj_prv(user, g, idurzadzenia,"ActEMpMw");

                if (errorw.Equals(""))
                {
                    errorw = "!pusta!";
                }

                return errorw;
            }
            catch (Exception eli)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_Wyloguj" + eli.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja, string token)
        {
            // Delegates the user list for a workstation and location to zms with the same fixed
            // literal. This method makes no token check before the call.
            return zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActEMpMw");
        }
        #endregion
    }
}
