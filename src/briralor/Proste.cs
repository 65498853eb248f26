using System;
using System.Globalization;

namespace briralor
{
    //proste przekształcenia wartości do zapytań SQL
    public class Proste
    {
        //liczba z tekstu, 0 gdy to nie liczba
        public int varlong(string wartosc)
        {
            int liczba;
            // Null, blank and text that is not an int (including numbers outside the int range)
            // all give 0, so a failed parse cannot be told apart from a real 0.
            if (int.TryParse((wartosc ?? "").Trim(), out liczba))
            {
                return liczba;
            }
            return 0;
        }

        //wartość bezpieczna wewnątrz '...' w T-SQL
        public string ReplaceAmrykany(string wartosc)
        {
            // Doubling each ' keeps it inside the literal: O'Brien becomes O''Brien.
            return (wartosc ?? "").Replace("'", "''");
        }

        //nazwa (tabeli) bezpieczna wewnątrz [...] w T-SQL
        public string ReplaceNawias(string wartosc)
        {
            return (wartosc ?? "").Replace("]", "]]");
        }

        //warunek: kolumna daty pole wypada w dniach od od do doDnia (oba włącznie)
        public string Dat(string user, string g, string idurzadzenia, DateTime od, string pole, DateTime doDnia)
        {
            // The upper bound is the start of the day after doDnia, so rows at any time on doDnia
            // still match; od equal to doDnia selects that whole day.
            return "(" + pole + ">='" + od.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "' and " + pole + "<'" + doDnia.Date.AddDays(1).ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "')";
        }

        //część numeru dokumentu oznaczająca magazyn
        public string Magazyn2(string Magazyn)
        {
            if (string.IsNullOrEmpty(Magazyn))
            {
                return "";
            }
            return "/" + Magazyn;
        }
    }
}
