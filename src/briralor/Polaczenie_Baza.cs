/*
 * Keeps one SQL Server connection per instance, built from values read off k1, and funnels every
 * read and write through it. Each query method closes and reopens that shared connection, runs the
 * command, and flattens the rows into strings, arrays or bytes. Most of them report failure as a
 * return value rather than an exception. Nearly every step is written through dologuIU to text
 * logs under the application's Logi folder, and messages with an error prefix are also mailed
 * through Wyślij. The constructor must run first: it opens the connection and fills NIP and the
 * version fields that every log line and report subject reuses, and the token checks build on the
 * SQL helpers.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace briralor
{

    /// <summary>
    /// Each instance owns a single SqlConnection that every method closes and reopens in turn. A
    /// call therefore ends any reader an earlier call left open on it, and calls on one instance
    /// run one after another against the same connection object.
    /// </summary>
    public class Polaczenie_Baza
    {

        /// <summary>
        /// Stays null if anything before its assignment in the constructor throws. The query
        /// methods then fail inside their own try blocks and return their error results.
        /// </summary>
        SqlConnection polonczenie;
        /// <summary>
        /// NIP is filled once by the constructor from the setup table. NIPg is overwritten by each
        /// IsTokenOkIUbt call with the part of g before its first dash.
        /// </summary>
        public string NIP = "", NIPg = "";
        /// <summary>
        /// Both start empty and are set by the constructor from the single row of nieruszac.
        /// WersjaMPr is written into every per-user log file name.
        /// </summary>
        public string WersjaPr = "", WersjaMPr = "";
        /// <summary>
        /// A fixed text placed into log headers, log file names and every mail subject built here.
        /// </summary>
        public string WersjaMWS ="2406";

        /// <summary>
        /// The constructor calls Ustaw on it before reading its Server, Baza, Login and Haslo. Its
        /// Debug value later decides how logs are written and whether callers' names are looked up.
        /// Pskr and S_partie are returned as they stand.
        /// </summary>
        public Konfiguracja k1 = new Konfiguracja();

        /// <summary>
        /// Set from the constructor's mod argument. Every log entry is prefixed with it, and
        /// IsTokenOkIU uses it to choose which UZYTKOWNICY column to compare.
        /// </summary>
        public string moduł = "";
        /// <summary>
        /// Only SumaKontrolna uses it, through varlong.
        /// </summary>
        Proste zmr = new Proste();

        /// <summary>
        /// Never throws to the caller. Any failure while connecting or reading is logged, and the
        /// object is left with the placeholder version text and whatever fields were filled before
        /// the failure.
        /// </summary>
        public Polaczenie_Baza( string aaa,string kindOf, string mod)
        {

            moduł = mod;
            string connectionString="";
            try
            {
                // These defaults are set before anything can fail, so logs and mail subjects
                // written after a failed connection still carry recognisable text.
                WersjaPr = "błąd odczytu wersji";
                WersjaMPr = "";
                NIP = "";
               
                // Runs before the connection string is built from k1's Server, Baza, Login and
                // Haslo. If it throws, polonczenie is never assigned and the catch below logs the
                // failure with whatever those members hold.
                k1.Ustaw();
                //połączenie
                connectionString = string.Format("server={0};database={1};User ID={2};Password={3}", k1.Server, k1.Baza, k1.Login, k1.Haslo);

                // Creating the object does not contact the server; Open below is the first network
                // call, and a wrong server or login surfaces there as the caught exception.
                polonczenie = new SqlConnection(connectionString);
                // Closing a connection that is not open does nothing, so this Close is harmless
                // before the first Open.
                polonczenie.Close();
                polonczenie.Open();
                //odczytanie wersji SIP

                SqlCommand myCommand1 = new SqlCommand("select top 1 * from nieruszac", polonczenie);
                // This reader is never closed explicitly; the connection Close further down ends
                // it.
                SqlDataReader reader1;
                
                // Only the first row matters here: the query asks for top 1, and the loop also
                // breaks after one read. If the table is empty, WersjaPr keeps its placeholder.
                reader1 = myCommand1.ExecuteReader();
                while (reader1.Read())
                {
                    // Joins six columns into one display string. For example, the values 1, 2, 3,
                    // 4, 5 and 6 in the order read give "1.MSSQL.2.3 z dnia 4.5.6".
                    WersjaPr = reader1["NumerWersji"].ToString() + ".MSSQL." + reader1["NumerKompilacji"].ToString() + "." + reader1["NumerPodWersji"].ToString() + " z dnia " + reader1["Numer_ZDNIA"].ToString() + "." + reader1["MiesiacProgramu"].ToString() + "." + reader1["NumerPodWersjiDOD"].ToString();
                    // Kept separately because the per-user log file name embeds only this value.
                    WersjaMPr = reader1["MiesiacProgramu"].ToString();
                    break;
                }
                // Closing and reopening here frees the connection from the still-open reader1, so
                // the next command can execute on it.
                polonczenie.Close();
                polonczenie.Open();
                //odczytanie nip-u
                try
                {
                    // Has its own try so that a missing setup table or row cannot lose the version
                    // values already read. On error NIP becomes a marker text; with no matching
                    // row NIP stays empty.
                    SqlCommand myCommand = new SqlCommand("select top 1 wartosc from setup where nazwa='W:NIP'", polonczenie);
                    SqlDataReader reader;
                    

                    reader = myCommand.ExecuteReader();
                   
                    while (reader.Read())
                    {
                        NIP = reader["wartosc"].ToString();
                        break;
                    }
                }
                catch { NIP = "błąd odczytu nip"; }

                // Written with empty user, g and device id. In per-user mode this entry therefore
                // goes to a file whose name starts with "u__" followed by the date stamp.
                dologuIU("", "", "", "Połączenie:"+ moduł + ":" + k1.Server + "." + k1.Baza + "." + k1.Login + ",NIP:" + NIP);
                // The constructor ends with the connection open; the next query method closes and
                // reopens it anyway.
                polonczenie.Close();
                polonczenie.Open();
            }
            catch (Exception e)
            {

                // The full exception text, including the stack trace, goes into the log. The
                // password is left out of the message, while server, database and login are
                // included.
                string str1 = e.ToString();
                // The message starts with "BŁĄD:". dologuIU lowercases it to "błąd:", which
                // matches its error prefix, so a failed connection is also mailed when RaportDo is
                // configured.
                dologuIU("", "", "", "BŁĄD:Polaczenie_Baza:" + str1 + ":" + k1.Server + "." + k1.Baza + "." + k1.Login);
                // The null-conditional call covers failures that happen before polonczenie was
                // assigned.
                polonczenie?.Close();
            }
        }

        /// <summary>
        /// Passes an empty procedure name, which makes the five-argument overload look the name up
        /// from the call stack itself.
        /// </summary>
        public void dologuIU(string user, string g, string idurzadzenia, string s)
        {
            dologuIU(user, g, idurzadzenia, s, "");
        }
        /// <summary>
        /// Appends one entry to a log file and, for messages starting with "błąd:" or "blad:" in
        /// any letter case, also mails the message through Wyślij. It never throws: every failure,
        /// such as a missing Logi folder, is mailed instead, and a mail failure is swallowed.
        /// </summary>
        public void dologuIU(string user, string g, string idurzadzenia, string s,string procedura)
        {
            // Wraps the whole body, so file and name-lookup errors end in the catch at the bottom
            // rather than in the caller.
            try
            {
            //automatyczni pobieranie nazw procedur
            if (procedura.Equals(""))
            {
                // With no name given, frame 1 is whichever method called this overload, and its
                // name becomes the procedure shown in the entry.
                try
                {
                    //pobranie  nazwyprocedury
                    StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                    // If GetMethod yields nothing usable, the exception is caught below and
                    // mailed, and logging continues with an empty procedure name.
                    procedura = frame.GetMethod().Name;

                }
                catch (Exception ex)
                {
                    try
                    {
                        // Only the name lookup failed, so the exception text is mailed and the
                        // entry is still written afterwards.
                        Wyślij(user, g, idurzadzenia, s, "Błąd w !!WSerwis:" + NIP + ":" + WersjaMWS + ":" + WersjaPr + " :" + ex.ToString());
                    }
                    catch { }
                }
      
            }//if
            else
            {
                // A given name is extended with the direct caller's name when the two differ. For
                // example, if "Pobierz" is passed by IsTokenOkIUbt, frame 1 is IsTokenOkIUbt and
                // the entry shows "Pobierz.IsTokenOkIUbt". When SQL_Select passes its own name,
                // nothing is appended.
                try
                {
                    //pobranie  nazwyprocedury
                    StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                    string procedura1 = frame.GetMethod().Name;
                    // An equal name is not appended twice, which keeps entries from methods that
                    // pass their own name readable.
                    if (!procedura1.Equals(procedura))
                    {
                        //pobranie nazwy procedury procedury
                        procedura = procedura + "." + procedura1;
                    }

                }
                catch (Exception ex)
                {
                    try
                    {
                        // Same handling as above: the lookup error is mailed and the entry is
                        // still written.
                        Wyślij(user, g, idurzadzenia, s, "Błąd w !!WSerwis:" + NIP + ":" + WersjaMWS + ":" + WersjaPr + " :" + ex.ToString());
                    }
                    catch { }
                }
   
            }
           //koniecautomatycznego i dopownienia
            //zmienne stałe do pkawlda, czasu i daty
            var path = AppDomain.CurrentDomain.BaseDirectory + "\\Logi\\";

                // Only the exact value "jeden" selects a single shared file per day that carries
                // the identity line inside each entry. Any other value, including an empty one,
                // writes to a per-user file. The empty-Debug check used elsewhere does not stop
                // this method from writing.
                if (k1.Debug.Equals("jeden"))
                {
                // The name is the six-digit yyMMdd stamp of today plus a fixed suffix, so all
                // users and devices share one file per day.
                var log2 = DateTime.Now.ToString("yyMMdd") + "_Taltavio_WS.log";

                    //plik do jednego w dniu
                    using (StreamWriter sww = System.IO.File.AppendText(
                               string.Format("{0}\\{1}", path, log2)))
                    {
                        // Each entry has a time and date header, a line naming the user, versions,
                        // NIP, database and device, the module with the procedure, and then the
                        // message. The embedded "\n" plus WriteLine's own line break leaves a
                        // blank line after each.
                        sww.WriteLine("-----------------" + System.DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToShortDateString() + "---------------\n");
                        // Needed only in the shared file, since the per-user file carries these
                        // values in its name instead.
                        sww.WriteLine("u_" + user + "_WS" + WersjaMWS + "_Pr" + WersjaMPr + "_" + NIP + "_" + k1.Baza + "_idu_" + idurzadzenia + "\n");
                        sww.WriteLine("                 " + moduł + "." + procedura + "\n");
                        sww.WriteLine(s + "\n");
                    }

                }
                else
                {
                //plik indywidualny
                var log2 = ("u_" + user + "_" + DateTime.Now.ToString("yyMMdd") + "_WS" + WersjaMWS + "_Pr" + WersjaMPr + "_" + NIP + "_" + k1.Baza +"_idu_"+idurzadzenia).Replace("-","").Replace(".", "").Replace(" ", "").Trim()  + "_Taltavio_WS.log";
               
                // The name holds the user, today's yyMMdd stamp, versions, NIP, database and
                // device id, with every '-', '.' and ' ' removed. For example, user "ab c", NIP
                // "12-3", Baza "D.1", device "7" and WersjaMPr "5" give
                // "u_abc_<stamp>_WS2406_Pr5_123_D1_idu_7" plus the suffix.
                using (StreamWriter sw = System.IO.File.AppendText(
                               string.Format("{0}\\{1}", path, log2)))
                {
                    sw.WriteLine("-----------------" + System.DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToShortDateString() + "---------------\n");
                    
                    // The identity line is left out here because the file name already carries it.
                    sw.WriteLine("                 " + moduł + "." + procedura + "\n");
                    sw.WriteLine(s+ "\n");
                }
                //koniec jednego pliku
               }

                //raport wiadomości na mala
                if (s.ToLower().StartsWith("błąd:") || s.ToLower().StartsWith("blad:"))
                {
                    //wysyłanie do APKI podanej wiadomości
                    Wyślij(user, g, idurzadzenia, s, "Błąd w WSerwis:" + NIP + ":" + WersjaMWS + ":" + WersjaPr);
                }



            }
            catch (Exception ex)
            { try
                {
                    // Reached when the file could not be written or the report send failed. The
                    // exception text is mailed, and a second failure is ignored so that logging
                    // never interrupts the caller.
                    Wyślij(user, g, idurzadzenia, s, "Błąd w !!WSerwis:" + NIP + ":" + WersjaMWS + ":" + WersjaPr + " :" + ex.ToString());
                }
                catch { }
            }
        }
        /// <summary>
        /// With an empty k1.Debug, this method returns at once and nothing is logged or mailed.
        /// Otherwise it logs under the caller's name and always mails, whatever the prefix. A
        /// message starting with "Błąd:" is therefore mailed twice, once by dologuIU and once here,
        /// while "Bład:" matches neither prefix in dologuIU and is mailed only once.
        /// </summary>
        public void dologuBłądIU(string user, string g, string idurzadzenia, string s)
        {
            try
            {
                if (k1.Debug.Equals(""))
                {//czyszcze logi z błędu
                    return;
                }
                //pobranie  nazwyprocedury
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                // Frame 1 here is the caller of this method. dologuIU then sees this method as its
                // own caller, so the entry shows, for example, "Czy_sie_zgadza.dologuBłądIU".
                string procedura = frame.GetMethod().Name;
                //logowanie do logu errorów
                dologuIU(user, g, idurzadzenia, s, procedura);
                //wysyłanie do APKI podanej wiadomości
                Wyślij(user, g, idurzadzenia, DateTime.Now.ToLongTimeString()+" "+ DateTime.Now.ToLongDateString()+":u:" + user + ":o:" + s, "Błąd w WSerwis:" + NIP + ":" + WersjaMWS + ":" + WersjaPr + ":idurzadzenia:" + idurzadzenia);
                
            }
            catch { }
        }
       
       
        /// <summary>
        /// Static and usable without an instance. Exceptions from configuration or sending
        /// propagate, which is why every caller here wraps it in try. The sender and transport come
        /// from the mail settings, and the recipient from the RaportDo app setting.
        /// </summary>
        public static void Wyślij(string user, string g, string idurzadzenia, string wiadomość, string temat)
        {
            //raport pocztą: nadawca i sposób wysyłki w system.net/mailSettings, odbiorca w appSettings RaportDo
            string odbiorca = ConfigurationManager.AppSettings["RaportDo"] ?? "";
            // A missing or empty RaportDo turns reporting off entirely, and no SMTP work is done.
            if (odbiorca.Equals("")) { return; }
            // Read only to detect pickup-directory delivery. Other settings are left to
            // SmtpClient, which reads the same configuration section when constructed.
            SmtpSection ustawienia = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (SmtpClient klient = new SmtpClient())
            using (MailMessage raport = new MailMessage())
            {
                // Pickup mode writes messages as files instead of sending them, so the folder is
                // resolved and created here before Send.
                if (ustawienia.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    //katalog odbioru liczony od folderu aplikacji
                    klient.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    // Path.Combine returns the configured path unchanged if it is absolute; a
                    // relative one such as "Raporty" lands under the application folder.
                    // CreateDirectory does nothing if the folder already exists, and FullName
                    // gives the absolute path SmtpClient needs.
                    klient.PickupDirectoryLocation = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ustawienia.SpecifiedPickupDirectory.PickupDirectoryLocation)).FullName;
                }
                // MailAddressCollection.Add accepts a comma-separated list, so RaportDo may name
                // several recipients.
                raport.To.Add(odbiorca);
                raport.Subject = temat;
                raport.Body = wiadomość;
                // The using blocks dispose of the client and the message even when Send throws.
                klient.Send(raport);
            }
        }

      /// <summary>
      /// Returns "ok" only when a UZYTKOWNICY row has this nazwisko_uzytkownika and its column pole
      /// plus "_z" equals g. With no matching row, SQL_Select yields [""] and "" is returned. If
      /// SQL_Select reports failure, the result is "Błąd". Any other exception is logged and also
      /// returns "Błąd".
      /// </summary>
      private string Czy_sie_zgadza(string user, string g, string idurzadzenia, string pole)
        {
            // Single quotes in user and g are doubled, so "a'b" becomes 'a''b'. pole is inserted
            // as given to form a column name, for example "ActEWydawka" becomes ActEWydawka_z.
            string q1 = string.Format("Select top 1 'ok' as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}' and {2}_z='{1}' ", (user ?? "").Replace("'", "''"), (g ?? "").Replace("'", "''"), pole);
            try
            {
                string[] wiersze = SQL_Select(user, g, idurzadzenia, q1, new string[] { "ok" });

                // SQL_Select never returns an empty array for a single column, so index 0 exists
                // whether or not a row matched.
                return wiersze[0];
            }
            catch (Exception ex)
            {
                dologuBłądIU(user, g, idurzadzenia, "Błąd:Csz" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// True only when s_wagi has a row whose IDwagi equals the given number. An empty id is
        /// logged and returns false; a non-numeric id returns false silently.
        /// </summary>
        private bool Jest_w_S_WAGI(string user, string g, string idurzadzenia)
      {
            // The caller's name is taken here so the empty-id log entry names the method that
            // asked, not this helper.
            StackFrame frame = new System.Diagnostics.StackFrame(1, true);
            var procedura = frame.GetMethod().Name;
            if (idurzadzenia.Trim().Equals(""))
            {
                dologuIU(user, g, idurzadzenia, "Jest_w_S_WAGI:brak podanego idurządzenia", procedura);
                return false;
            }
            long nrWagi;
            // long.TryParse with default styles accepts surrounding spaces and a leading sign, so
            // the text concatenated below has passed this numeric check. "12" and " 12 " both
            // pass, while "12a" is rejected.
            if (!long.TryParse(idurzadzenia.Trim(), out nrWagi))
            {
                return false;
            }
            //pobranie kasy z s_wagi
            string q1 = "Select top 1 'ok' as jest from s_wagi where IDwagi=" + idurzadzenia;
            try
            {
                // SQL_SelectSilent returns an empty array when no row matches. The index below
                // then throws, and that case lands in the catch, which logs it and returns false.
                string[] wiersze = SQL_SelectSilent(user, g, idurzadzenia, q1, new string[] { "jest" });

                // A failed query returns ["Błąd"], which is not "ok", so database errors also give
                // false here without reaching the catch.
                return wiersze[0].Equals("ok");
            }
            catch (Exception ex)
            {
                // Through dologuBłądIU this is logged and mailed only when k1.Debug is non-empty.
                dologuBłądIU(user, g, idurzadzenia, "Bład:ID_KASY_Z_S_WAGI:" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Checks only the shape of g. It needs at least four dash-separated parts, for example
        /// "123-a-b-c", and on success stores "123" in NIPg. A g such as "123-a-b" is logged with
        /// the marker bt(1) and rejected. A null g throws from Split to the caller.
        /// </summary>
        public bool IsTokenOkIUbt(string user, string g, string idurzadzenia, string procedura)
        {
            // The inner if is the only statement of the outer one, so the caller's name is looked
            // up only when k1.Debug is non-empty and no name was passed.
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                //pobranie  nazwyprocedury
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            // Every call is logged with module, procedure, g and versions, whether or not the
            // check passes.
            dologuIU(user, g, idurzadzenia, "m:" + moduł+":p:"+procedura+ ":g:" + g + ":w:" + WersjaMWS + ":" + WersjaPr, procedura);
            //podzielenie g i pobranie pierwszej cześci=nip
            string[] czesci_g = g.Split('-');
            // Five or more parts also pass; only the count is tested, not the contents of the
            // parts.
            if(czesci_g.Length < 4)
            {
                dologuIU(user, g, idurzadzenia, procedura+":g:" + g + ":w:" + WersjaMWS + ":" + WersjaPr + ":bt(1)",procedura);
                return false;
            }
            NIPg=czesci_g[0];
            return true;
      

        }

        /// <summary>
        /// Both checks must pass. The &amp;&amp; stops before the database query when g has the
        /// wrong shape. The module "eMagWyrobow" compares against the ActEMpMw_z column, and every
        /// other module against ActEWydawka_z.
        /// </summary>
        public bool IsTokenOkIU(string user, string g, string idurzadzenia, string procedura)
        {
            try
            {
                //token g: postać nip-x-x-x i ten sam, który zapisało logowanie do modułu (kolumna <moduł>_z użytkownika)
                return IsTokenOkIUbt(user, g, idurzadzenia, procedura) && Czy_sie_zgadza(user, g, idurzadzenia, moduł.Equals("eMagWyrobow") ? "ActEMpMw" : "ActEWydawka").Equals("ok");
            }
            catch (Exception)
            {
                // Catches exceptions such as a null g, logs the marker bt(11) and denies the
                // token.
                dologuIU(user, g, idurzadzenia, ":w:" + WersjaMWS + ":" + WersjaPr + ":bt(11)", procedura);

                return false;
            }
        }
       
        /// <summary>
        /// Sums a number from user, device id and g without touching the database. Uppercase
        /// letters A to Z add their character codes, digits add zmr.varlong of the digit, and
        /// anything else adds nothing. Any exception returns "". For example, user "ab" with an
        /// empty device id and g "x-y-z-w" gives 65 + 66 = "131".
        /// </summary>
        public string SumaKontrolna(string user, string g, string idurzadzenia)
        {
            try
            {
                //suma stanwi nowe hasło o user
                int suma = 0;
                //Funkcja liczy szybka sume kontrolna,bez dekodowania podstawa do określenia nowego hasła
                user = user.ToUpper();
                
                // user has already been uppercased, so lowercase letters count as their uppercase
                // codes. Characters outside A to Z and 0 to 9, for example 'Ł', are skipped.
                for (int u = 0; u < user.Length; u++)
                {
                    if ("0123456789".Contains(user.Substring(u, 1)))
                    {
                        suma = suma + zmr.varlong(user.Substring(u, 1));

                    }
                    else
                    if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(user.Substring(u, 1)))
                    {
                        // The implicit char-to-int conversion gives the UTF-16 code, so 'A' adds
                        // 65 and 'Z' adds 90.
                        int tw = user.Substring(u, 1).ToCharArray()[0];
                        suma = suma + tw;
                           
                    }
                }
                //wdrożnie nr unurzadzenia
                if (!idurzadzenia.Equals(""))
                {
                    // The device id is read by zmr.varlong as a whole, and the result is weighted
                    // by 4.
                    suma = suma + (zmr.varlong(idurzadzenia) * 4);
                }


                //pobranie tylko 3xczzesci g
                string[] NSg = g.Split('-');
                // g needs at least three dash-separated parts, otherwise the indexing throws and
                // the method returns "". The user variable is reused here to hold these parts; the
                // dashes add nothing because only digits count.
                user = NSg[0] + "-" + NSg[1] + "-" + NSg[2];
                for (int u = 0; u < user.Length; u++)
                {
                    if ("0123456789".Contains(user.Substring(u, 1)))
                    {
                        // Digits from g are weighted by 2. Letters in g, unlike letters in user,
                        // add nothing.
                        suma = suma + (zmr.varlong(user.Substring(u, 1)) * 2);

                    }
                }
                // The total is returned as decimal text.
                return suma.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }


        /// <summary>
        /// procedura is always empty at the check, so with a non-empty k1.Debug the caller's name
        /// is passed on. With an empty Debug, the name is left for dologuIU to look up from its own
        /// stack frame.
        /// </summary>
        public bool IsTokenOkIU(string user, string g, string idurzadzenia)
        {
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
                {
                    StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                    procedura = frame.GetMethod().Name;
                }
            return IsTokenOkIU(user, g, idurzadzenia, procedura);
        }
    #region SQL Metody lacznie z baza danych

    

        /// <summary>
        /// Funkcja do zapisywania w bazie danych
        /// </summary>
        /// <param name="user">user</param>
        /// <param name="g">token</param>
        /// <param name="idurzadzenia">id urządzenia</param>
        /// <param name="komenda">Komenda SQL:np("UPDATE PARAGON SET NUMERYK_PARAGONU=NUMERYK_PARAGONU + 1")</param>
        /// <param name="nazwa_kolumny">Nazwa kolumny która będzie zwracana może być tylko jedna np:("numerzestawu")</param>
        /// <returns>Zwraca wartość kolumny z ostatniego wiersza, "Brak" lub opis błędu</returns>
        public string Sql_Update_PZ(string user, string g, string idurzadzenia, string komenda, string nazwa_kolumny)
        {
            // Returns the named column from the last row the command produced, "Brak" when it
            // produced none, or the full exception text on failure. The text is prefixed with
            // "Błąd:" only when error handling itself fails.
            string odp = "Brak";
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            // procedura has just been set to "", so the inner test always holds. The stack lookup
            // therefore depends only on k1.Debug being non-empty, and the same pattern recurs in
            // the methods below.
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                //logowanie  userawex zdkQ podaniem procedury
                dologuIU(user, g, idurzadzenia, "Sql_Update_PZ:" + komenda, procedura);
                // Closing first resets the shared connection whatever state an earlier call left
                // it in, including an unclosed reader.
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
                SqlDataReader reader;
                
                reader = myCommand.ExecuteReader();
               
                // Each row overwrites odp, so rows returning 5, 6 and 7 give "7". A missing column
                // name throws here and is returned as exception text.
                while (reader.Read())
                {
                    odp = reader[nazwa_kolumny].ToString();
                }
                // Closing the connection also ends the reader, which is not closed separately in
                // this method.
                polonczenie.Close();
                dologuIU(user, g, idurzadzenia, "Sql_Update_PZ:odp:" + odp, procedura);
                return odp;
            }
            
            catch (Exception e)
            {
                
                try
                {
                    // If polonczenie is null, this Close throws and the inner catch returns only
                    // the message with the "Błąd:" prefix.
                    polonczenie.Close();
                    
                    odp = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:Sql_Update_PZ" + odp, procedura);
                    return odp;
                }
                catch (Exception e1)
                {
                    return "Błąd:" + e1.Message;
                }
            }
        }//Sql_Update_PZ
        /// <summary>
        /// Funkcja do odczytu z bazy danych
        /// </summary>
        /// <param name="user">user</param>
        /// <param name="g">token</param>
        /// <param name="idurzadzenia">id urządzenia</param>
        /// <param name="komenda">Komenda SQL:np("Select * from waluty")</param>
        /// <returns>Zwraca wartości kolumn oddzielone znakiem # lub "!pusta!" gdy brak wyniku</returns>
        public string SQL_Select_ciag_PZ_pusta(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny)
        {
            // Turns an empty result into "!pusta!". That covers no rows, and also a single row
            // whose only requested column is empty or NULL, because both produce "".
            string odp = SQL_Select_ciag_PZ(user, g, idurzadzenia, komenda, nazwa_kolumny);
            if (odp.Equals(""))
            {
                odp = "!pusta!";
            }
            return odp;
        }
       
        /// <summary>
        /// Funkcja do odczytu z bazy danych
        /// </summary>
        /// <param name="user">user</param>
        /// <param name="g">token</param>
        /// <param name="idurzadzenia">id urządzenia</param>
        /// <param name="komenda">Komenda SQL:np("Select * from waluty")</param>
        /// <returns>Zwraca wartości kolumn oddzielone znakiem #</returns>
        public string SQL_Select_ciag_PZ(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny, params SqlParameter[] parametry)
        {
            // Joins every requested column of every row with '#', without a leading separator.
            // Columns a and b over rows (1,2) and (3,4) give "1#2#3#4". No rows give "", and a
            // failure gives the exception text.
            string odp = "";
            // This flag belongs to the whole call, not to each row, so '#' also separates the last
            // value of one row from the first value of the next.
            bool pierwsza = true;
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                polonczenie.Close();
                polonczenie.Open();
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_PZ:" + komenda, procedura);
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
                // With no parameters passed, the params array is empty and nothing is added. A
                // SqlParameter already held by another command's collection cannot be added again,
                // so each call needs fresh parameter objects.
                myCommand.Parameters.AddRange(parametry);
                SqlDataReader reader;
                reader = myCommand.ExecuteReader();
              
                while (reader.Read())
                {
                        for (int i = 0; i < nazwa_kolumny.Length; i++)
                        {
                        if (pierwsza)
                            {
                            pierwsza = false;
                            // A database NULL comes back as DBNull, whose ToString is "". A NULL
                            // column therefore adds an empty field: (1, NULL) gives "1#".
                            if (reader[nazwa_kolumny[i]].ToString() != null)
                            {
                                odp = reader[nazwa_kolumny[i]].ToString();
                            }
                        }
                            else    
                             if (reader[nazwa_kolumny[i]].ToString() == null)
                            {
                                odp = odp + "#" ?? "";
                            }
                            else
                            { odp = odp + "#" + reader[nazwa_kolumny[i]].ToString(); }
                        }
                    

                }
                // Closing the connection also ends the reader, so no separate reader Close is
                // needed.
                polonczenie.Close();
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_PZ:odp:" + odp, procedura);
                return odp;
            }
            catch (Exception e)
            {
              
                try
                {
                    polonczenie.Close();
                    
                    // The caller receives the exception text in place of data and can tell it
                    // apart only by its content.
                    odp = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_ciag_PZ" + odp, procedura);
                    return odp;
                }
                catch (Exception e1)
                {
                    return "Błąd:" + e1.Message;
                }
            }
        }
        /// <summary>
        /// Funkcja do odczytu z bazy danych bez logowania zapytania
        /// </summary>
        /// <param name="user">user</param>
        /// <param name="g">token</param>
        /// <param name="idurzadzenia">id urządzenia</param>
        /// <param name="komenda">Komenda SQL:np("Select * from waluty")</param>
        /// <param name="nazwa_kolumny">Nazwa kolumny która będzie zwracana np:("nazwa_waluty","kurs_sprzedazy")</param>
        /// <returns>Zwraca wartości kolumn ze wszystkich wierszy kolejno w tablicy</returns>
        public string[] SQL_SelectSilent(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny)
    {

        // Same row flattening as SQL_Select but without logging the query or result, and without
        // parameters. Columns a and b over rows (1,2) and (3,4) give ["1","2","3","4"]. No rows
        // give an empty array. A read failure gives one "" per requested column. An open or
        // execute failure gives ["Błąd"] and is logged.
        string[] str;
        //pobranie nazwy procedury dla dologuIU
        string procedura = "";
        if (!k1.Debug.Equals(""))
            if (procedura.Equals(""))
        {
            StackFrame frame = new System.Diagnostics.StackFrame(1, true);
            procedura = frame.GetMethod().Name;
        }
        try
        {
           // Close then Open resets the shared connection before the command runs.
           polonczenie.Close();
            
            polonczenie.Open();
            List<string> wiersze = new List<string>();
            SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
            SqlDataReader reader;
            
            reader = myCommand.ExecuteReader();
           
            // Errors while reading, such as an unknown column name, land in the inner catch and
            // produce blanks rather than ["Błąd"].
            try
            {
                while (reader.Read())
                {
                    for (int i = 0; i < nazwa_kolumny.Length; i++)
                    {
                        // Values are stored row after row, so the value of column i in row r sits
                        // at index r × column count + i.
                        wiersze.Add(reader[nazwa_kolumny[i]].ToString());
                    }
                }

                str = wiersze.ToArray();
                // The reader is closed before the connection so this call leaves nothing open.
                reader.Close();
               
                polonczenie.Close();
                
            }
            catch
            {
                polonczenie.Close();

                // The blank array has one entry per requested column, whatever number of rows had
                // already been read.
                str = new string[nazwa_kolumny.Length];
                for (int i = 0; i < nazwa_kolumny.Length; i++)
                {
                    str[i] = "";
                }
            }
            return str;
        }
        catch (Exception e)
        {
            
            try
            {
                
                // Only this failure path writes to the log. If Close itself throws, the inner
                // catch still returns ["Błąd"] without logging.
                polonczenie.Close();
                
                str = new string[1];
                str[0] = "Błąd";

                string str1 = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select:(" + komenda + "):" + str1, procedura);
                return str;
            }
            catch (Exception e1)
            {
                str = new string[1];
                str[0] = "Błąd";
                string str1 = e1.ToString();
                return str;
            }
        }
    }// public string[] SQL_SelectSilent(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny)
    /// <summary>
    /// Funkcja do odczytu z bazy danych
    /// </summary>
    /// <param name="user">user</param>
    /// <param name="g">token</param>
    /// <param name="idurzadzenia">id urządzenia</param>
    /// <param name="komenda">Komenda SQL:np("Select * from waluty")</param>
    /// <param name="nazwa_kolumny">Nazwa kolumny która będzie zwracana np:("nazwa_waluty","kurs_sprzedazy")</param>
    /// <returns>Zwraca wartości kolumn ze wszystkich wierszy kolejno w tablicy</returns>
    public string[] SQL_Select(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny, params SqlParameter[] parametry)
        {
            
            // Like SQL_SelectSilent, but it logs the query and the first value and binds optional
            // parameters. Because the first-value log reads str[0], zero rows raise an exception
            // inside the inner try. That case therefore returns one "" per requested column, not
            // an empty array.
            string[] str;
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                polonczenie.Close();
                
                polonczenie.Open();
                List<string> wiersze = new List<string>();
                // The query is logged after the connection opens, so a failed Open is logged only
                // through the outer catch below.
                dologuIU(user, g, idurzadzenia, "SQL_Select:" + komenda, procedura);
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
                // The same single-ownership rule for SqlParameter objects applies as in
                // SQL_Select_ciag_PZ.
                myCommand.Parameters.AddRange(parametry);
                SqlDataReader reader;
                reader = myCommand.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        for (int i = 0; i < nazwa_kolumny.Length; i++)
                        {
                            wiersze.Add(reader[nazwa_kolumny[i]].ToString());
                        }
                    }

                    str = wiersze.ToArray();
                    reader.Close();
                    polonczenie.Close();
                    // With zero rows, str is empty and str[0] throws IndexOutOfRangeException,
                    // which sends control into the catch below.
                    dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:" + str[0], procedura);
                }
                catch 
                {
                    polonczenie.Close();
                    
                        // One blank per requested column: with two column names, the result for no
                        // rows is ["",""].
                        str = new string[nazwa_kolumny.Length];
                        for (int i = 0; i < nazwa_kolumny.Length; i++)
                        {
                            str[i] = "";
                        }
                    // With an empty column list, str[0] throws again here. That exception reaches
                    // the outer catch, which returns ["Błąd"].
                    dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:(brak)" + str[0], procedura);
                }
                return str;
            }
            catch (Exception e)
            {
              
                try
                {
                    
                    polonczenie.Close();
                    
                    str = new string[1];
                    str[0] = "Błąd";

                    string str1 = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select:(" + komenda + "):" + str1, procedura);
                    return str;
                }
                catch (Exception e1)
                {
                    // Reached when closing or logging in the first handler failed. It still
                    // returns ["Błąd"], and the log entry is marked (2).
                    str = new string[1];
                    str[0] = "Błąd";
                    string str1 = e1.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select(2):(" + komenda + "):" + str1, procedura);
                    return str;
                }
            }
           
         }
        /// <summary>
        /// Funkcja do odczytu z bazy danych
        /// </summary>
        /// <param name="user">user</param>
        /// <param name="g">token</param>
        /// <param name="idurzadzenia">id urządzenia</param>
        /// <param name="komenda">Komenda SQL:np("Select * from waluty")</param>
        /// <param name="nazwa_kolumny">Nazwa kolumny która będzie zwracana np:("nazwa_waluty","kurs_sprzedazy")</param>
        /// <returns>Zwraca wartości kolumn ze wszystkich wierszy w tablicy lub "!pusta!" gdy brak wierszy</returns>
        public string[] SQL_Selectpusta(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny)
        {

            // Returns the row values flattened as in SQL_Select, ["!pusta!"] when the query
            // returns no rows, ["błąd"] in lowercase for a read failure, and ["Błąd"] for an open
            // or execute failure. Callers comparing against these markers must match the exact
            // spelling.
            string[] str;
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                polonczenie.Close();

                polonczenie.Open();
                List<string> wiersze = new List<string>();
                dologuIU(user, g, idurzadzenia, "SQL_Select:" + komenda, procedura);
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
                SqlDataReader reader;
                reader = myCommand.ExecuteReader();
                try
                {
                    // Set after each row's values are added, so a single row, even one with empty
                    // values, is enough to avoid the "!pusta!" result.
                    bool jest = false;
                    while (reader.Read())
                    {
                        for (int i = 0; i < nazwa_kolumny.Length; i++)
                        {
                            wiersze.Add(reader[nazwa_kolumny[i]].ToString());
                        }
                        jest = true;
                    }

                    reader.Close();
                    polonczenie.Close();
                    // Decided after the reader and connection are closed, so both outcomes leave
                    // the connection shut.
                    if (jest)
                    {
                        str = wiersze.ToArray();
                    }
                    else
                    {
                        str = new string[1];
                        str[0] = "!pusta!";
                    }
                    dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:" + str[0], procedura);
                }
                catch
                {
                    // This handler does not close the connection; the Close at the start of the
                    // next call on this instance resets it.
                    str = new string[1];
                    str[0] = "błąd";
                    dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:(brak)" + str[0], procedura);
                }
                return str;
            }
            catch (Exception e)
            {

                try
                {

                    polonczenie.Close();

                    str = new string[1];
                    str[0] = "Błąd";

                    string str1 = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select:(" + komenda + "):" + str1, procedura);
                    return str;
                }
                catch (Exception e1)
                {
                    str = new string[1];
                    str[0] = "Błąd";
                    string str1 = e1.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select(2):(" + komenda + "):" + str1, procedura);
                    return str;
                }
            }

        }//SQL_Selectpusta
        /// <summary>
        /// Funkcja do odczytu z bazy danych
        /// </summary>
        /// <param name="user">user</param>
        /// <param name="g">token</param>
        /// <param name="idurzadzenia">id urządzenia</param>
        /// <param name="komenda">Komenda SQL:np("Select * from waluty")</param>
        /// <param name="nazwa_kolumny">Nazwa kolumny która będzie zwracana np:("nazwa_waluty","kurs_sprzedazy")</param>
        /// <param name="DelemiterCol">Delemiter kolumn:np("|")</param>
        /// <param name="DelemiterRow">Delemiter wierszy:np("@")</param>
        /// <returns>Zwraca wiersze z bazy z kolumnami oddzielonymi DelemiterCol i wierszami DelemiterRow lub "!pusta!"</returns>
        public string SQL_SelectStr_pusta(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny, string DelemiterCol, string DelemiterRow)
        {
            // SQL_SelectStr adds a row delimiter after each row, so with non-empty delimiters ""
            // occurs only when there were no rows, and that case becomes "!pusta!".
            string odp = SQL_SelectStr(user, g, idurzadzenia, komenda, nazwa_kolumny, DelemiterCol, DelemiterRow);
            if (odp.Equals(""))
            {
                odp = "!pusta!";
            }
            return odp;
        }
        public string SQL_SelectStr(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny, string DelemiterCol, string DelemiterRow)
        {
            string odp = "";
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                polonczenie.Close();
                polonczenie.Open();
                dologuIU(user, g, idurzadzenia, "SQL_SelectStr:" + komenda, procedura);
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
                SqlDataReader reader;
                reader = myCommand.ExecuteReader();
              
                while (reader.Read())
                {
                    for (int i = 0; i < nazwa_kolumny.Length; i++)
                    {
                        // A NULL column becomes "", so it shows only as two adjacent column
                        // delimiters.
                        odp += reader[nazwa_kolumny[i]].ToString();
                        odp += DelemiterCol;

                    }
                    odp += DelemiterRow;

                }

                reader.Close();
                polonczenie.Close();
                dologuIU(user, g, idurzadzenia, "SQL_SelectStr:odp:" + odp, procedura);

                return odp;
            }
            catch (Exception e)
            {
              
                try
                {
                    // Unlike the other string readers, this method returns a fixed marker instead
                    // of the exception text, which goes only to the log.
                    odp = "Błąd";

                    string str1 = e.ToString();
                    polonczenie.Close();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_SelectStr:" + str1, procedura);
                    return odp;
                }
                catch (Exception e1)
                {
                    return "Błąd:" + e1.Message;
                }
            }
        }

        //MSSQL - koduje tekst w utfbitowe zapisanie znaków 
        public string CodeToUtf8(string utf8String)
        {
            // Treats each char as one byte and decodes the bytes as UTF-8. The two chars U+00C5
            // U+0082 become bytes C5 82, which decode to "ł". The cast keeps only the low 8 bits,
            // so chars above U+00FF lose their high byte. Invalid sequences decode to U+FFFD, and
            // a null argument throws.
            byte[] bytes = new byte[utf8String.Length];
            for (int i = 0; i < utf8String.Length; ++i)
            {
                bytes[i] = (byte)utf8String[i];
            }

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }//CodeToUtf8
        //MSSQL - odkoduje tekst z utf
        public string DecodeFromUtf8(string utf8_String)
        {
            // Encoding.Default depends on the runtime and machine, so the bytes it produces differ
            // between systems. When Default is UTF-8, a well-formed string comes back unchanged.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(utf8_String);

            return Encoding.UTF8.GetString(bytes);
        }//DecodeFromUtf8

    /// <summary>
    /// Funkcja do zapisywania w bazie danych
    /// </summary>
    /// <param name="user">user</param>
    /// <param name="g">token</param>
    /// <param name="idurzadzenia">id urządzenia</param>
    /// <param name="komenda">Komenda SQL:np("UPDATE PARAGON SET NUMERYK_PARAGONU=NUMERYK_PARAGONU + 1")</param>
    /// <param name="nazwa_kolumny">Nazwa kolumny która będzie zwracana może być tylko jedna np:("numerzestawu")</param>
    /// <returns>Zwraca wartość kolumny z ostatniego wiersza, "Brak" lub opis błędu</returns>
    public string Sql_Update(string user, string g, string idurzadzenia, string komenda, string nazwa_kolumny, params SqlParameter[] parametry)
    {
        //pobranie nazwy procedury dla dologuIU
        string procedura = "";
        // Same behaviour as Sql_Update_PZ, plus optional parameters and an explicit reader Close.
        // For example, if an OUTPUT clause returns a single column value of 12, the result is
        // "12", and with no returned row it is "Brak".
        if (!k1.Debug.Equals(""))
            if (procedura.Equals(""))
        {
            StackFrame frame = new System.Diagnostics.StackFrame(1, true);
            procedura = frame.GetMethod().Name;
        }
        string odp = "Brak";
        try
        {
                //logowanie  userawex zdkQ podaniem procedury
                dologuIU(user, g, idurzadzenia, "Sql_Update:" + komenda, procedura);
                polonczenie.Close();
            
            polonczenie.Open();
            SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
            myCommand.Parameters.AddRange(parametry);
            SqlDataReader reader;
           
            reader = myCommand.ExecuteReader();
      
            while (reader.Read())
            {
                // As in Sql_Update_PZ, the last row wins, so only a single-row result gives a
                // predictable value.
                odp = reader[nazwa_kolumny].ToString();
            }
            reader.Close();
          
            polonczenie.Close();
                dologuIU(user, g, idurzadzenia, "Sql_Update:odp:" + odp, procedura);
                return odp;
        }
        catch (Exception e)
        {
                {
                    try
                    {
                        odp = e.ToString();
                        dologuIU(user, g, idurzadzenia, "BŁĄD:Sql_Update" + odp, procedura);
                        // Here the error is logged before the connection is closed; a Close
                        // failure then yields the "Błąd:" message.
                        polonczenie.Close();
                        return odp;
                    }
                    catch (Exception e1)
                    {
                        return "Błąd:" + e1.Message;
                    }

                }
            }

    }
    /// <summary>
    /// Funkcja do zamknięcia polączenia z bazą
    /// </summary>
    /// <param name="user">user</param>
    /// <param name="g">token</param>
    /// <param name="idurzadzenia">id urządzenia</param>
    /// <param name="komenda">To nie wykorzystiwany parametr</param>
    /// <returns></returns>
    public string Closedb(string user, string g, string idurzadzenia, string komenda)
    {
        //pobranie nazwy procedury dla dologuIU
        string procedura = "";
        // komenda is only written to the log. The result is "wykonano", or the exception text if
        // closing or logging fails.
        if (!k1.Debug.Equals(""))
            if (procedura.Equals(""))
        {
            StackFrame frame = new System.Diagnostics.StackFrame(1, true);
            procedura = frame.GetMethod().Name;
        }
        try
        {
                //logowanie  userawex zdkQ podaniem procedury
                dologuIU(user, g,idurzadzenia, "closedb:" + komenda, procedura);
            polonczenie.Close();
            return "wykonano";

        }
        catch (Exception e)
        {
            {
                string str1;
                str1 = e.ToString();

                dologuIU(user, g, idurzadzenia, "BŁĄD:closedb" + str1, procedura);
                return str1;
            }
        }
    }
    /// <summary>
    /// Funkcja do wykonania polecenia SQL DELETE
    /// </summary>
    /// <param name="user">user</param>
    /// <param name="g">token</param>
    /// <param name="idurzadzenia">id urządzenia</param>
    /// <param name="komenda">np ("DELETE TAKS_NAZWISKA where nazwisko_takszowki='"+user+"'; ")</param>
    /// <returns>Zwraca wykonano lub error</returns>
    public string WykonajDEL_pusta(string user, string g, string idurzadzenia, string komenda)
    {
        // Passes WykonajDEL's result through unchanged, except that "" becomes "!pusta!".
        string odp = WykonajDEL(user, g, idurzadzenia, komenda);
        if (odp.Equals(""))
        {
            odp = "!pusta!";
        }
        return odp;
    }
        public string WykonajDEL(string user, string g, string idurzadzenia, string komenda)
        {
            // Returns "wykonano" when at least one row was affected. It returns "Brak" when none
            // were, or when ExecuteNonQuery gives -1 for a statement that reports no count. On
            // failure it returns the exception text. The log label "Wykonajdb" is shared with
            // WykonajUPD, so the log alone does not tell the two apart.
            string odp = "Brak";
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                //logowanie  userawex zdkQ podaniem procedury
                dologuIU(user, g, idurzadzenia, "Wykonajdb:" + komenda, procedura);
                polonczenie.Close();
                
                polonczenie.Open();
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
               
                // A DELETE that matches no rows returns 0 here and leaves "Brak", which is not an
                // error.
                if (myCommand.ExecuteNonQuery() > 0) { odp = "wykonano"; }
                dologuIU(user, g, idurzadzenia, "Wykonajdb:odp:" + odp, procedura);
            }
            catch (Exception e)
            {
                {

                    odp = e.ToString();

                    dologuIU(user, g, idurzadzenia, "BŁĄD:Wykonajdb" + odp, procedura);

                }
            }
            // This Close sits outside any handler, so an exception from it, such as with a null
            // connection, reaches the caller instead of becoming a return value.
            polonczenie.Close();
            return odp;
        }
    /// <summary>
    /// Funkcja do wykonania polecenia SQL UPDATE
    /// </summary>
    /// <param name="user">user</param>
    /// <param name="g">token</param>
    /// <param name="idurzadzenia">id urządzenia</param>
    /// <param name="komenda">np ("update kasy set CZY_AKTYWOWANA='T' where IDKASY="+idurzadzenia+"" )</param>
    /// <returns>Zwraca wykonano lub error</returns>
    public string WykonajUPD_pusta(string user, string g, string idurzadzenia, string komenda)
    {
        // Passes WykonajUPD's result through unchanged, except that "" becomes "!pusta!".
        string odp = WykonajUPD(user, g, idurzadzenia, komenda);
        if (odp.Equals(""))
        {
            odp = "!pusta!";
        }
        return odp;
    }
        public string WykonajUPD(string user, string g, string idurzadzenia, string komenda)
        {
            // Same results as WykonajDEL: "wykonano" for at least one affected row, "Brak"
            // otherwise, and the exception text on failure.
            string odp = "Brak";
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                //logowanie  userawex zdkQ podaniem procedury
                dologuIU(user, g, idurzadzenia, "Wykonajdb:" + komenda, procedura);
                polonczenie.Close();
               
                polonczenie.Open();
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
                

                // An UPDATE whose WHERE clause matches nothing gives 0 affected rows and leaves
                // "Brak".
                if (myCommand.ExecuteNonQuery() > 0) { odp = "wykonano"; }
                dologuIU(user, g, idurzadzenia, "Wykonajdb:odp:" + odp, procedura);
            }
            catch (Exception e)
            {
                {

                    odp = e.ToString();

                    dologuIU(user, g, idurzadzenia, "BŁĄD:Wykonajdb" + odp, procedura);

                }
            }
            // As in WykonajDEL, this Close is not inside the try and can throw to the caller.
            polonczenie.Close();
            return odp;
        }
    /// <summary>
    /// Funkcja do wykonania polecenia SQL UPDATE bez logowania
    /// </summary>
    /// <param name="user">user</param>
    /// <param name="g">token</param>
    /// <param name="idurzadzenia">id urządzenia</param>
    /// <param name="komenda">np ("update kasy set CZY_AKTYWOWANA='T' where IDKASY="+idurzadzenia+"" )</param>
    /// <returns>Zwraca ile było zmiennych lub -1,-2,-3</returns>
    public int WykonajUPDLngSilent(string user, string g, string idurzadzenia, string komenda)
        {
            // Returns the number of affected rows when it is positive, -2 when the count is 0 or
            // negative, and -3 when anything in the try throws. Nothing is logged.
            int odp = -1;
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
              
                polonczenie.Close();
              
                polonczenie.Open();
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
                int ii = myCommand.ExecuteNonQuery();
                // The early return closes the connection itself because it skips the Close at the
                // end.
                if (ii > 0) { polonczenie.Close(); return ii; }

                // ExecuteNonQuery gives -1 for statements that report no count, and that case also
                // ends here as -2.
                odp = -2;
            
            }
            catch (Exception )
            {
                {
                   // The exception itself is discarded; only the code -3 tells the caller that
                   // something failed.
                   odp = -3;

                }
            }
            polonczenie.Close();
            return odp;
        }
    /// <summary>
    /// Funkcja do wykonania polecenia SQL UPDATE z komunikatem
    /// </summary>
    /// <param name="user">user</param>
    /// <param name="g">token</param>
    /// <param name="idurzadzenia">id urządzenia</param>
    /// <param name="komenda">np ("update kasy set CZY_AKTYWOWANA='T' where IDKASY="+idurzadzenia+"" )</param>
    /// <returns>Zwraca ile było zmiennych lub -1,-2,-3</returns>
    public int WykonajUPDLng(string user, string g, string idurzadzenia, string komenda)
        {
            // Same codes as WykonajUPDLngSilent, with the command, the -2 result and the -3
            // failure logged. The exception text is not kept: the error entry records only the
            // code.
            int odp = -1;
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                //logowanie  userawex zdkQ podaniem procedury
                dologuIU(user, g, idurzadzenia, "Wykonajdb:" + komenda, procedura);
                polonczenie.Close();
               
                polonczenie.Open();
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
               
                int ii = myCommand.ExecuteNonQuery();
                // A positive count returns here without the result being logged.
                if (ii > 0) { polonczenie.Close(); return ii; }

                odp = -2;
                dologuIU(user, g, idurzadzenia, "Wykonajdb:odp:" + odp.ToString(), procedura);
            }
            catch (Exception)
            {
                {
                    odp = -3;

                    dologuIU(user, g, idurzadzenia, "BŁĄD:Wykonajdb" + odp.ToString(), procedura);

                }
            }
            polonczenie.Close();
            return odp;
        }
    /// <summary>
    /// Funkcja do wykonania polecenia SQL INSER INTO z komunikatem
    /// </summary>
    /// <param name="user">user</param>
    /// <param name="g">token</param>
    /// <param name="idurzadzenia">id urządzenia</param>
    /// <param name="komenda">np("insert klienci (nazwisko_klienta,adres_klienta,telefon_klienta) values('"+nazwa+"','"+adres+"','"+telefon+"')" )</param>
    /// <returns>Zwraca wykonano lub error</returns>
    public string WykonajIIN_pusta(string user, string g, string idurzadzenia, string komenda)
    {
        // Passes WykonajIIN's result through unchanged, except that "" becomes "!pusta!".
        string odp = WykonajIIN(user, g, idurzadzenia, komenda);
        if (odp.Equals(""))
        {
            odp = "!pusta!";
        }
        return odp;
    }
        public string WykonajIIN(string user, string g, string idurzadzenia, string komenda, params SqlParameter[] parametry)
        {
            // Same results as WykonajDEL, with optional parameters bound to the command:
            // "wykonano" for at least one inserted row, "Brak" otherwise, and the exception text
            // on failure.
            string odp = "Brak";
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                //logowanie  userawex zdkQ podaniem procedury
                dologuIU(user, g, idurzadzenia, "WykonajIIN:" + komenda, procedura);
                polonczenie.Close();
               
                polonczenie.Open();
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
                // Each SqlParameter object can be added to only one command, so a retry needs new
                // parameter instances.
                myCommand.Parameters.AddRange(parametry);
             

                if (myCommand.ExecuteNonQuery() > 0) { odp = "wykonano"; }
                dologuIU(user, g, idurzadzenia, "WykonajIIN:odp:" + odp, procedura);
            }
            catch (Exception e)
            {
                {

                    odp = e.ToString();

                    dologuIU(user, g, idurzadzenia, "BŁĄD:WykonajIIN" + odp, procedura);

                }
            }
            polonczenie.Close();
            return odp;
        }
        /// <summary>
        /// Funkcja do wykonania polecenia SQL INSER INTO bez logowania
        /// </summary>
        /// <param name="user">user</param>
        /// <param name="g">token</param>
        /// <param name="idurzadzenia">id urządzenia</param>
        /// <param name="komenda">np("insert klienci (nazwisko_klienta,adres_klienta,telefon_klienta) values('"+nazwa+"','"+adres+"','"+telefon+"')" )</param>
        /// <returns>Zwraca wykonano lub error</returns>
        public string WykonajIINsilent(string user, string g, string idurzadzenia, string komenda)
        {
            // Same results as WykonajIIN without logging and without parameters. The exception
            // text is the only trace of a failure.
            string odp = "Brak";
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                polonczenie.Close();
               
                polonczenie.Open();
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
           
                if (myCommand.ExecuteNonQuery() > 0) { odp = "wykonano"; }
            }
            catch (Exception e)
            {
                {

                    odp = e.ToString();

                }
            }
            polonczenie.Close();
            return odp;
        }
        /// <summary>
        /// Funkcja do odczytu z bazy danych
        /// </summary>
        /// <param name="user">user</param>
        /// <param name="g">token</param>
        /// <param name="idurzadzenia">id urządzenia</param>
        /// <param name="komenda">Komenda SQL:np("Select * from waluty")</param>
        /// <param name="nazwa_kolumny">Nazwa kolumny która będzie zwracana np:("nazwa_waluty","kurs_sprzedazy")</param>
        /// <returns>Zwraca wartości kolumn ze wszystkich wierszy połączone w jeden ciąg</returns>
        public string SQL_Select_ciag(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny)
        {
            // Concatenates every requested value of every row with no separator, so rows (1,2) and
            // (3,4) give "1234". No rows give "", and a failure gives the exception text.
            string odp = "";
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                //logowanie  userawex zdkQ podaniem procedury
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag:" + komenda, procedura);
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
               
                SqlDataReader reader = myCommand.ExecuteReader();
               
                while (reader.Read())
                {
                    for (int i = 0; i < nazwa_kolumny.Length; i++)
                    {
                        // Both branches concatenate, so an empty first value simply leaves odp
                        // empty until a non-empty value arrives.
                        if (odp.Equals(""))
                        {
                            odp = reader[nazwa_kolumny[i]].ToString();
                        }
                        else
                        { odp = odp + reader[nazwa_kolumny[i]].ToString(); }
                    }
                    
                }
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag:odp:" + odp, procedura);
            }
            catch (Exception e)
            {
               
                odp = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_ciag" + odp, procedura);

            }
            // Closing here also ends the reader, which is never closed separately.
            polonczenie.Close();
            return odp;
        }
        /// <summary>
        /// Funkcja do odczytu z bazy danych
        /// </summary>
        /// <param name="user">user</param>
        /// <param name="g">token</param>
        /// <param name="idurzadzenia">id urządzenia</param>
        /// <param name="komenda">Komenda SQL:np("Select * from waluty")</param>
        /// <param name="nazwa_kolumny">Nazwa kolumny która będzie zwracana, używana jest tylko pierwsza</param>
        /// <returns>Zwraca zawartość pierwszej kolumny pierwszego wiersza jako tablicę bajtów</returns>
        public byte[] SQL_Select_byte(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny)
    {
        // Returns the first named column of the first row as a byte array. With no rows it returns
        // one zero byte; on failure it returns two zero bytes. A NULL value cannot be cast to
        // byte[], so it also ends in the two-byte result.
        string odp = "";
        //pobranie nazwy procedury dla dologuIU
        string procedura = "";
        if (!k1.Debug.Equals(""))
            if (procedura.Equals(""))
        {
            StackFrame frame = new System.Diagnostics.StackFrame(1, true);
            procedura = frame.GetMethod().Name;
        }
        try
        {
            //logowanie  userawex zdkQ podaniem procedury
               dologuIU(user, g, idurzadzenia, "SQL_Select_byte:" + komenda, procedura);

            polonczenie.Close();
            polonczenie.Open();
            SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
       

            SqlDataReader reader = myCommand.ExecuteReader();
            
            while (reader.Read())
            {

                // Only nazwa_kolumny[0] is read; the cast throws unless the column holds binary
                // data.
                byte[] ordinalBlob = (byte[])reader[nazwa_kolumny[0]];
                // Returns on the first row, so later rows are never read.
                polonczenie.Close();
                return ordinalBlob;

            }
            dologuIU(user, g, idurzadzenia, "SQL_Select_byte:odp:tablica", procedura);
        }
        catch (Exception e)
        {
             {
                try
                    {
                        odp = e.ToString();
                        dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_byte" + odp, procedura);
                        // The length of two is what lets a caller tell this failure apart from the
                        // one-byte no-row result.
                        byte[] by = new byte[2];
                    polonczenie.Close();
                    return by;
                    }
                    catch { }

                }
            }
            polonczenie.Close();
            return new byte[1] { 0x00 };
        }
    /// <summary>
    /// Funkcja do odczytu z bazy danych
    /// </summary>
    /// <param name="user">user</param>
    /// <param name="g">token</param>
    /// <param name="idurzadzenia">id urządzenia</param>
    /// <param name="komenda">Komenda SQL:np("Select * from waluty")</param>
    /// <param name="nazwa_kolumny">Nazwa kolumny która będzie zwracana np:("nazwa_waluty","kurs_sprzedazy")</param>
    /// <param name="liczba_znakow_out">Może być dowolna string a w by nie jest zwracana</param>
    /// <returns>Zwraca wartości kolumn ze wszystkich wierszy połączone w jeden ciąg</returns>
    public string SQL_Select_ciag_Pocket(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny, string liczba_znakow_out)
        {
            // Concatenates values like SQL_Select_ciag and also builds a comma-separated list of
            // their lengths in liczba_znakow_out. The parameter is passed by value, so the
            // caller's string does not change and the list stays local. Values "abc" and "de" give
            // "abcde" and the list "3,2".
            string odp = "";
            //pobranie nazwy procedury dla dologuIU
            string procedura = "";
            if (!k1.Debug.Equals(""))
                if (procedura.Equals(""))
            {
                StackFrame frame = new System.Diagnostics.StackFrame(1, true);
                procedura = frame.GetMethod().Name;
            }
            try
            {
                //logowanie  userawex zdkQ podaniem procedury
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_Pocket:" + komenda, procedura);
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand myCommand = new SqlCommand(komenda, polonczenie);
               
                SqlDataReader reader = myCommand.ExecuteReader();
               
                while (reader.Read())
                {
                    for (int i = 0; i < nazwa_kolumny.Length; i++)
                    {
                        // The test looks at odp, not at the list, so leading empty values restart
                        // the list. Values "" and "ab" leave the list as "2", not "0,2".
                        if (odp.Equals(""))
                        {
                            odp = reader[nazwa_kolumny[i]].ToString();
                            liczba_znakow_out = reader[nazwa_kolumny[i]].ToString().Length.ToString();
                        }
                        else
                        {
                            odp = odp + reader[nazwa_kolumny[i]].ToString();
                            liczba_znakow_out = liczba_znakow_out + "," + reader[nazwa_kolumny[i]].ToString().Length.ToString();
                        }
                    }
                    
                }
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_Pocket:odp:" + odp, procedura);
            }
            catch (Exception e)
            {
              
                odp = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_ciag_Pocket" + odp, procedura);

            }
            // Closing the connection ends the reader, which is not closed separately here.
            polonczenie.Close();
            return odp;
        }

    #endregion


    #region Odczyt bazowych danych

    /// <summary>
    /// Zwraca wartość Pskr z konfiguracji
    /// </summary>
    /// <returns>Zwraca wartość Pskr z konfiguracji</returns>
    public string Pskr()
    {
        // Reads k1 directly, with no database access and no logging.
        return k1.Pskr;
    }
    /// <summary>
    /// Zwraca numer seryjny P-S z konfiguracji
    /// </summary>
    /// <returns>Zwraca numer seryjny P-S z konfiguracji</returns>
    public string Spartie()
    {
        // Like Pskr, it returns the value held in k1 as is, with no database access.
        return k1.S_partie;
    }

    #endregion
}
}
