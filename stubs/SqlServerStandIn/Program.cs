// ZASTĘPSTWO SQL SERVERA (stand-in), nie część programu.
// SQL Servera nie ma na tej maszynie, więc ten mały serwer udaje go wobec System.Data.SqlClient (Mono):
// słucha na 127.0.0.1:1433, mówi tyle TDS 7.4, ile potrzeba klientowi (PRELOGIN bez szyfrowania, LOGIN7,
// paczki SQL, sp_executesql z parametrami tekstowymi, wyniki jako kolumny NVARCHAR, błędy jako token ERROR), a każdą
// paczkę T-SQL po przełożeniu (Przeklad.cs) wykonuje na lokalnej bazie PostgreSQL o nazwie bazy podanej przy logowaniu.
//   SqlServerStandIn                      - serwer
//   SqlServerStandIn --schemat BAZA PLIK  - zakłada bazę (gdy jej nie ma): funkcje zastępcze i schemat T-SQL z PLIKU
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

static class Program
{
    static readonly string Postgres = Environment.GetEnvironmentVariable("ZASTEPSTWO_PG") ?? "Host=/var/run/postgresql;Username=root;Pooling=false";
    public const int RozmiarPakietu = 4096;

    static async Task Main(string[] args)
    {
        if (args.Length == 3 && args[0] == "--schemat")
        {
            Schemat(args[1], args[2]);
            return;
        }
        var sluchacz = new TcpListener(IPAddress.Loopback, 1433);
        sluchacz.Start();
        Console.WriteLine("zastępstwo SQL Servera: 127.0.0.1:1433 -> PostgreSQL");
        while (true)
        {
            var klient = await sluchacz.AcceptTcpClientAsync();
            _ = Task.Run(() => Obsluz(klient));
        }
    }

    // baza zakładana raz: funkcje, których PostgreSQL nie ma, i schemat T-SQL przełożony jak każda paczka
    static void Schemat(string baza, string plik)
    {
        using (var glowna = new NpgsqlConnection(Postgres + ";Database=postgres"))
        {
            glowna.Open();
            using var jest = new NpgsqlCommand("select count(*) from pg_database where datname=@b", glowna);
            jest.Parameters.AddWithValue("b", baza);
            if ((long)jest.ExecuteScalar() > 0) return;
            new NpgsqlCommand("create database \"" + baza + "\"", glowna).ExecuteNonQuery();
        }
        using var polaczenie = new NpgsqlConnection(Postgres + ";Database=" + baza);
        polaczenie.Open();
        new NpgsqlCommand(Przeklad.Funkcje, polaczenie).ExecuteNonQuery();
        new NpgsqlCommand(Przeklad.NaPostgres(File.ReadAllText(plik)), polaczenie).ExecuteNonQuery();
        Console.WriteLine("założono bazę " + baza);
    }

    static async Task Obsluz(TcpClient klient)
    {
        NpgsqlConnection baza = null;
        using (klient)
        {
            var strumien = klient.GetStream();
            try
            {
                while (true)
                {
                    var (typ, dane) = await Czytaj(strumien);
                    var odp = new Tokeny();
                    switch (typ)
                    {
                        case 0x12: // PRELOGIN
                            await Wyslij(strumien, Prelogin());
                            continue;
                        case 0x10: // LOGIN7
                            // This stub only opens the PostgreSQL database named in LOGIN7 and
                            // never checks user name or password, unlike SQL Server.
                            baza = Zaloguj(dane, odp);
                            break;
                        case 0x01: // paczka SQL: ALL_HEADERS, potem tekst UCS-2
                            int naglowki = BitConverter.ToInt32(dane, 0);
                            Wykonaj(baza, Encoding.Unicode.GetString(dane, naglowki, dane.Length - naglowki), odp);
                            break;
                        case 0x03: // RPC: sp_executesql (SqlCommand z SqlParameter)
                            var (tekst, parametry) = Rpc(dane);
                            Wykonaj(baza, tekst, odp, parametry);
                            break;
                        case 0x06: // ATTENTION
                            odp.Done(0x20, 0);
                            break;
                        default:
                            odp.Blad("nieobsługiwany pakiet TDS " + typ, 16);
                            odp.Done(0x02, 0);
                            break;
                    }
                    await Wyslij(strumien, odp.ToArray());
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
            finally { baza?.Dispose(); }
        }
    }

    static async Task<(byte, byte[])> Czytaj(Stream s)
    {
        var calosc = new MemoryStream();
        byte typ;
        var naglowek = new byte[8];
        do
        {
            await s.ReadExactlyAsync(naglowek);
            typ = naglowek[0];
            var dane = new byte[((naglowek[2] << 8) | naglowek[3]) - 8];
            await s.ReadExactlyAsync(dane);
            calosc.Write(dane);
        } while ((naglowek[1] & 0x01) == 0);
        return (typ, calosc.ToArray());
    }

    static async Task Wyslij(Stream s, byte[] dane)
    {
        byte nr = 1;
        for (int i = 0; i < dane.Length || i == 0; i += RozmiarPakietu - 8)
        {
            int ile = Math.Min(RozmiarPakietu - 8, dane.Length - i);
            bool ostatni = i + ile >= dane.Length;
            var pakiet = new byte[ile + 8];
            pakiet[0] = 0x04;
            pakiet[1] = (byte)(ostatni ? 1 : 0);
            pakiet[2] = (byte)(pakiet.Length >> 8);
            pakiet[3] = (byte)pakiet.Length;
            pakiet[5] = 1;
            pakiet[6] = nr++;
            Array.Copy(dane, i, pakiet, 8, ile);
            await s.WriteAsync(pakiet);
            if (ostatni) break;
        }
    }

    // odpowiedź PRELOGIN: wersja, szyfrowanie nieobsługiwane (2), instancja, wątek, bez MARS
    static byte[] Prelogin()
    {
        byte[] opcje = { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF };
        byte[] wartosci = { 16, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 };
        return opcje.Concat(wartosci).ToArray();
    }

    static NpgsqlConnection Zaloguj(byte[] login, Tokeny odp)
    {
        int przesuniecie = BitConverter.ToUInt16(login, 68), dlugosc = BitConverter.ToUInt16(login, 70);
        string nazwa = Encoding.Unicode.GetString(login, przesuniecie, dlugosc * 2);
        try
        {
            var baza = new NpgsqlConnection(Postgres + ";Database=" + nazwa);
            baza.Open();
            odp.ZmianaBazy(nazwa);
            odp.LoginAck();
            odp.Done(0, 0);
            return baza;
        }
        catch (Exception e)
        {
            odp.Blad("Login failed: " + e.Message, 14);
            odp.Done(0x02, 0);
            return null;
        }
    }

    // RPC sp_executesql: ALL_HEADERS, 0xFFFF i numer procedury, flagi, potem parametry (nazwa, status, typ, wartość):
    // @stmt, deklaracje parametrów i wartości; tekst NVARCHAR albo NTEXT. Wartości bez typu: typ ustala PostgreSQL z zapytania,
    // tak jak SQL Server przekształca nvarchar porównywany z kolumną liczbową.
    static (string, List<NpgsqlParameter>) Rpc(byte[] d)
    {
        int p = BitConverter.ToInt32(d, 0) + 6;
        var wartosci = new List<NpgsqlParameter>();
        while (p < d.Length)
        {
            string nazwa = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
            p += 1 + d[p] * 2 + 1;
            byte typ = d[p++];
            // Only NVARCHAR and NTEXT parameters are accepted; any other type throws, while SQL
            // Server accepts every parameter type.
            if (typ != 0xE7 && typ != 0x63) throw new NotSupportedException("typ parametru RPC " + typ);
            bool krotki = typ == 0xE7; // NVARCHAR: długość USHORT (0xFFFF = NULL), NTEXT: LONG (-1 = NULL); przed nią długość maks. i kolacja
            p += krotki ? 2 + 5 : 4 + 5;
            int n = krotki ? BitConverter.ToUInt16(d, p) : BitConverter.ToInt32(d, p);
            p += krotki ? 2 : 4;
            if (krotki && n == 0xFFFF) n = -1;
            wartosci.Add(new NpgsqlParameter(nazwa, NpgsqlTypes.NpgsqlDbType.Unknown) { Value = n < 0 ? DBNull.Value : Encoding.Unicode.GetString(d, p, n) });
            p += Math.Max(n, 0);
        }
        return ((string)wartosci[0].Value, wartosci.Skip(2).ToList());
    }

    // paczkę wykonuje PostgreSQL; każdy wynik to kolumny NVARCHAR, na końcu DONE z liczbą zmienionych wierszy
    static void Wykonaj(NpgsqlConnection baza, string tsql, Tokeny odp, List<NpgsqlParameter> parametry = null)
    {
        try
        {
            // paczka w jednej transakcji (tak i tak wykonuje ją PostgreSQL; lock table z Przeklad wymaga jawnej)
            using var transakcja = baza.BeginTransaction();
            using var polecenie = new NpgsqlCommand(Przeklad.NaPostgres(tsql), baza, transakcja);
            polecenie.Parameters.AddRange(parametry?.ToArray() ?? []);
            using var czytnik = polecenie.ExecuteReader();
            do
            {
                if (czytnik.FieldCount == 0) continue;
                // Every column is sent as NVARCHAR(MAX) text, so readers get strings where SQL
                // Server would send int, decimal or datetime.
                odp.Kolumny(Enumerable.Range(0, czytnik.FieldCount).Select(czytnik.GetName).ToArray());
                long wierszy = 0;
                while (czytnik.Read())
                {
                    odp.Wiersz(Enumerable.Range(0, czytnik.FieldCount).Select(i => Tekst(czytnik.GetValue(i))).ToArray());
                    wierszy++;
                }
                odp.Done(0x11, wierszy, 0xC1);
            } while (czytnik.NextResult());
            czytnik.Close();
            transakcja.Commit();
            odp.Done(czytnik.RecordsAffected >= 0 ? 0x10 : 0, Math.Max(czytnik.RecordsAffected, 0));
        }
        catch (Exception e)
        {
            odp.Blad(((e as PostgresException)?.MessageText ?? e.Message) + " [" + tsql + "]", 16);
            odp.Done(0x02, 0);
        }
    }

    static string Tekst(object wartosc) => wartosc switch
    {
        DBNull => null,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff"),
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => wartosc.ToString()
    };
}

// tokeny odpowiedzi TDS
class Tokeny
{
    readonly MemoryStream bufor = new();
    readonly BinaryWriter w;
    static readonly byte[] Kolacja = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public Tokeny() { w = new BinaryWriter(bufor, Encoding.Unicode); }
    public byte[] ToArray() => bufor.ToArray();

    void BTekst(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    // token o długości ushort: zapis treści do osobnego bufora
    void Token(byte typ, Action<BinaryWriter> tresc)
    {
        var m = new MemoryStream();
        tresc(new BinaryWriter(m, Encoding.Unicode));
        w.Write(typ);
        w.Write((ushort)m.Length);
        w.Write(m.ToArray());
    }

    public void ZmianaBazy(string nazwa)
    {
        Token(0xE3, t => { t.Write((byte)1); t.Write((byte)nazwa.Length); t.Write(Encoding.Unicode.GetBytes(nazwa)); t.Write((byte)0); });
        Token(0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(Kolacja); t.Write((byte)0); });
        string rozmiar = Program.RozmiarPakietu.ToString();
        Token(0xE3, t => { t.Write((byte)4); t.Write((byte)4); t.Write(Encoding.Unicode.GetBytes(rozmiar)); t.Write((byte)4); t.Write(Encoding.Unicode.GetBytes(rozmiar)); });
    }

    public void LoginAck()
    {
        string nazwa = "Microsoft SQL Server";
        Token(0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 0x04 }); t.Write((byte)nazwa.Length); t.Write(Encoding.Unicode.GetBytes(nazwa)); t.Write(new byte[] { 16, 0, 0x07, 0xD0 }); });
    }

    // DONE: polecenie 0xC1 (select) dla wyniku, inne (0xC3) niesie liczbę zmienionych wierszy
    public void Done(int status, long wierszy, ushort polecenie = 0xC3)
    {
        w.Write((byte)0xFD); w.Write((ushort)status); w.Write(polecenie); w.Write(wierszy);
    }

    public void Blad(string tekst, byte klasa)
    {
        if (tekst.Length > 4000) tekst = tekst.Substring(0, 4000);
        Token(0xAA, t =>
        {
            // Every error goes out as number 50000 with state 1, whatever PostgreSQL reported.
            t.Write(50000); t.Write((byte)1); t.Write(klasa);
            t.Write((ushort)tekst.Length); t.Write(Encoding.Unicode.GetBytes(tekst));
            t.Write((byte)0); t.Write((byte)0); t.Write(0);
        });
    }

    // COLMETADATA: każda kolumna NVARCHAR(MAX), dopuszcza NULL
    public void Kolumny(string[] nazwy)
    {
        w.Write((byte)0x81); w.Write((ushort)nazwy.Length);
        foreach (var n in nazwy)
        {
            w.Write(0); w.Write((ushort)0x0001); w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Kolacja);
            BTekst(n);
        }
    }

    // ROW: wartości jako PLP (NULL = same jedynki)
    public void Wiersz(string[] wartosci)
    {
        w.Write((byte)0xD1);
        foreach (var v in wartosci)
        {
            if (v == null) { w.Write(ulong.MaxValue); continue; }
            var b = Encoding.Unicode.GetBytes(v);
            w.Write((ulong)b.Length);
            if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
            w.Write(0);
        }
    }
}
