/*
 * Shared helpers for the services: reading a setting, turning a name into an id, reading a device
 * name, listing users with access to a module, and logging in or out of a module. Login and logout
 * share state in UZYTKOWNICY: the column "<modul>_z" holds the token g of the session. Login
 * writes that token only after its checks pass, and logout clears it only when the stored token
 * matches. Values are quoted through Proste, and module names become bracketed column names.
 */
using System;

namespace briralor
{
    //procedury systemowe wspólne dla serwisów: ustawienia, identyfikatory, urządzenia, logowanie
    public class ws_sys_procs
    {
        private Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ws_sys_procs");
        private Proste zmr = new Proste();

        //wartość ustawienia programu z tabeli setup, "" gdy brak
        public string SYS_Setup_Progr_READ_bezzm(string user, string g, string idurzadzenia, string nazwa)
        {
            string sql = "Select top 1 wartosc from setup where nazwa='" + zmr.ReplaceAmrykany(nazwa) + "'";
            // The first column of the first row is returned.
            return pb1.SQL_Select(user, g, idurzadzenia, sql, new string[] { "wartosc" })[0];
        }

        /// <summary>
        /// Each of these three lookups only chooses the id column, table and name column for
        /// SYS_ID. For example, SYS_MagID("główny") reads mag_id from s_magazyny where
        /// nazwa='główny'.
        /// </summary>
        public string SYS_GrProdID(string user, string g, string idurzadzenia, string grupa)
        {
            return SYS_ID(user, g, idurzadzenia, "id_grprod", "s_grupy_produkcyjne", "Grupa_w_Zam", grupa);
        }

        public string SYS_KID(string user, string g, string idurzadzenia, string konh_naz_skrot)
        {
            return SYS_ID(user, g, idurzadzenia, "KONH_ID", "KONTRAHENCI", "KONH_NAZ_SKROT", konh_naz_skrot);
        }

        public string SYS_MagID(string user, string g, string idurzadzenia, string nazwa)
        {
            return SYS_ID(user, g, idurzadzenia, "mag_id", "s_magazyny", "nazwa", nazwa);
        }

        //identyfikator z tabeli po nazwie, "0" gdy brak (trafia do zapytań bez cudzysłowów)
        private string SYS_ID(string user, string g, string idurzadzenia, string kolumna, string tabela, string pole, string wartosc)
        {
            // The outer select with isnull always returns one row, so a missing name gives "0".
            // Callers can place that value in SQL unquoted. Only wartosc is escaped; the column
            // and table names are constants from the wrappers.
            string sql = string.Format("Select isnull((select top 1 {0} from [{1}] where {2}='{3}'),0) as id", kolumna, tabela, pole, zmr.ReplaceAmrykany(wartosc));
            return pb1.SQL_Select(user, g, idurzadzenia, sql, new string[] { "id" })[0];
        }

        //nazwa urządzenia z s_wagi
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            // A device id that is not a number is looked up as IDwagi=0.
            string sql = "Select top 1 nazwa from s_wagi where IDwagi=" + zmr.varlong(idurzadzenia);
            return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, new string[] { "nazwa" });
        }

        //użytkownicy z dostępem do modułu (dla stanowiska i lokalizacji, gdy podane)
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja, string modul)
        {
            // The module name is a column of UZYTKOWNICY, and any nonzero value there grants
            // access.
            string sql = "Select nazwisko_uzytkownika from UZYTKOWNICY where [" + zmr.ReplaceNawias(modul) + "]<>0";
            if (!(stanowisko ?? "").Equals(""))
            {
                // Users with no station, whether null or empty, are listed together with those
                // whose station matches.
                sql = sql + " and (isnull(stanowisko,'')='' or stanowisko='" + zmr.ReplaceAmrykany(stanowisko) + "')";
            }
            // An empty or null location adds no filter; otherwise the location must match exactly.
            if (!(Lokalizacja ?? "").Equals(""))
            {
                sql = sql + " and lokalizacja='" + zmr.ReplaceAmrykany(Lokalizacja) + "'";
            }
            sql = sql + " order by nazwisko_uzytkownika";
            return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, new string[] { "nazwisko_uzytkownika" });
        }

        //logowanie do modułu: zapisuje token g w kolumnie <modul>_z
        public string SYS_CzyLogowanieOk_prv(string user, string g, string stanowisko, string Password, string modul)
        {
            try
            {
                // Because of isnull, every user that is found has a non-empty dostep, so an empty
                // value at the check below is treated as a missing user.
                string sql = string.Format("Select top 1 haslo, isnull([{1}],0) as dostep, isnull(stanowisko,'') as stanowisko from UZYTKOWNICY where nazwisko_uzytkownika='{0}'", zmr.ReplaceAmrykany(user), zmr.ReplaceNawias(modul));
                string[] dane = pb1.SQL_Select(user, g, "", sql, new string[] { "haslo", "dostep", "stanowisko" });
                if (dane.Length < 3)
                {
                    return "Błąd";
                }
                if (dane[1].Equals(""))
                {
                    return "Błąd: brak użytkownika " + user;
                }
                // Checks run in a fixed order: user, module access, station, password. The first
                // failing check sets the message. A user with an empty station may log in at any
                // station.
                if (zmr.varlong(dane[1]) == 0)
                {
                    return "Błąd: brak dostępu do modułu " + modul;
                }
                if (!dane[2].Equals("") && !dane[2].Equals(stanowisko))
                {
                    return "Błąd: brak dostępu na stanowisku " + stanowisko;
                }
                if (!dane[0].Equals(Password))
                {
                    return "Błąd: złe hasło";
                }
                // The token g is stored in the module's "_z" column, e.g. modul "nowe" writes
                // [nowe_z]. "ok" is returned only when the update reports "wykonano".
                string upd = string.Format("update UZYTKOWNICY set [{2}_z]='{1}' where nazwisko_uzytkownika='{0}'", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g), zmr.ReplaceNawias(modul));
                if (pb1.WykonajUPD(user, g, "", upd).Equals("wykonano"))
                {
                    return "ok";
                }
                return "Błąd zapisu logowania";
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, "", "Błąd:SYS_CzyLogowanieOk_prv:" + ee.ToString());
                return "Błąd";
            }
        }

        //wylogowanie: czyści token g modułu, "" gdy wykonano
        public string SYS_Wyloguj_prv(string user, string g, string idurzadzenia, string modul)
        {
            // Requiring the stored token to equal g means a call with another session's token does
            // not clear the current login. Success is reported as "", not "ok".
            string upd = string.Format("update UZYTKOWNICY set [{2}_z]='' where nazwisko_uzytkownika='{0}' and [{2}_z]='{1}'", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g), zmr.ReplaceNawias(modul));
            if (pb1.WykonajUPD(user, g, idurzadzenia, upd).Equals("wykonano"))
            {
                return "";
            }
            return "Błąd: użytkownik nie był zalogowany";
        }
    }
}
