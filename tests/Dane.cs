/*
 * An xUnit fixture shared by the "Baza" collection. It loads dane.sql into the test database once,
 * after filling in date placeholders. Sql runs any text and returns each row as fields joined by
 * "|". Ustaw adds a setting and returns an object that deletes it on dispose. Parallel test runs
 * are switched off because all tests use the same data.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace briralor.Testy
{
    // baza testów (świeża, założona przez test.sh) z danymi z dane.sql, raz dla wszystkich klas
    public class Dane
    {
        public static readonly DateTime W = DateTime.Today.AddDays(2), W2 = DateTime.Today.AddDays(3);
        /// <summary>
        /// After 20:00, E is the next day; for example, at 21:15 it is tomorrow.
        /// </summary>
        public static readonly DateTime E = DateTime.Now.Hour >= 20 ? DateTime.Today.AddDays(1) : DateTime.Today;

        public Dane()
        {
            // Placeholders are replaced with yyyyMMdd dates, and DALEKO is 40 days ahead.
            string sql = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dane.sql"))
                .Replace("{W}", Dzien(W)).Replace("{W2}", Dzien(W2)).Replace("{E}", Dzien(E)).Replace("{DALEKO}", Dzien(DateTime.Today.AddDays(40)));
            Sql(sql);
        }

        static string Dzien(DateTime d) { return d.ToString("yyyyMMdd", CultureInfo.InvariantCulture); }

        public static string Data(DateTime d) { return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }

        // wiersze wyniku jako "kolumna|kolumna"
        public static List<string> Sql(string sql)
        {
            var s = ConfigurationManager.AppSettings;
            var wiersze = new List<string>();
            using (var polaczenie = new SqlConnection(string.Format("server={0};database={1};User ID={2};Password={3}", s["Server"], s["Baza"], s["Login"], s["Haslo"])))
            {
                polaczenie.Open();
                using (var czytnik = new SqlCommand(sql, polaczenie).ExecuteReader())
                {
                    while (czytnik.Read())
                    {
                        var pola = new string[czytnik.FieldCount];
                        // A database null becomes "", so a row with values 1 and null reads "1|".
                        for (int i = 0; i < pola.Length; i++) pola[i] = czytnik[i].ToString();
                        wiersze.Add(string.Join("|", pola));
                    }
                }
            }
            return wiersze;
        }

        // ustawienie programu na czas działania testu
        public static IDisposable Ustaw(string nazwa, string wartosc)
        {
            // The returned object removes every row with this name, including any that existed
            // earlier, so it belongs in a using block.
            Sql("insert into setup (nazwa, wartosc) values ('" + nazwa + "','" + wartosc + "')");
            return new Przywroc(nazwa);
        }

        class Przywroc : IDisposable
        {
            readonly string nazwa;
            public Przywroc(string n) { nazwa = n; }
            public void Dispose() { Sql("delete from setup where nazwa='" + nazwa + "'"); }
        }
    }

    [CollectionDefinition("Baza")]
    public class Baza : ICollectionFixture<Dane> { }
}
