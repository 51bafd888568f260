// Stand-in for SQL Server, which can't be had on these machines. It speaks the part of TDS 7.4
// that System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7, SQL batches, RPC for
// sp_executesql and stored procedures) and hands the T-SQL that velrilio sends on to SQLite
// (Mono.Data.Sqlite), in one database file made from db/schema.sql when the file is new.
// Build: mcs stubs/SqlServer.cs -r:System.Data.dll -r:Mono.Data.Sqlite.dll
// Run:   mono SqlServer.exe <database file> <schema.sql> [port, 1433]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

public class SqlServerStandIn
{
    static SqliteConnection db;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly byte[] IntType = { 0x26, 4 }, BigIntType = { 0x26, 8 }, FloatType = { 0x6D, 8 };
    static readonly byte[] TextType = { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly Regex Tokens = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|""[^""]*""|--[^\n]*|/\*[\s\S]*?\*/|[@#]*\w+|\S");
    /// <summary>
    /// Statements are split only at these words, so a SET, WHILE or TRY starts no statement of its
    /// own and ends up in the text of the statement before it.
    /// </summary>
    static readonly HashSet<string> Starts = new HashSet<string> { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "IF", "ELSE", "BEGIN", "END", "RETURN", "CREATE" };

    public static void Main(string[] args)
    {
        bool isNew = !File.Exists(args[0]);
        db = new SqliteConnection("Data Source=" + args[0]);
        db.Open();
        if (isNew)
        {
            new SqlServerStandIn(null).RunBatch(File.ReadAllText(args[1]));
            new SqliteCommand("CREATE TABLE __proc(name TEXT PRIMARY KEY, params TEXT, body TEXT)", db).ExecuteNonQuery();
        }
        // Only connections from this machine are accepted, on the given port or 1433.
        TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 2 ? int.Parse(args[2]) : 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on " + listener.LocalEndpoint);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(new SqlServerStandIn(client.GetStream()).Serve) { IsBackground = true }.Start();
        }
    }

    Stream net;
    int packetSize = 4096;
    MemoryStream outBuf;
    BinaryWriter w;
    byte doneToken = 0xFD;
    Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    int returnStatus;
    bool returned;

    SqlServerStandIn(Stream stream)
    {
        net = stream;
        outBuf = new MemoryStream();
        w = new BinaryWriter(outBuf, Encoding.Unicode);
    }

    void Serve()
    {
        try
        {
            byte type;
            byte[] msg;
            while ((msg = ReadMessage(out type)) != null)
            {
                outBuf.SetLength(0);
                // Requests from all connections run one at a time under this lock, while SQL
                // Server runs sessions side by side.
                lock (db)
                {
                    if (type == 0x12) PreLogin();
                    else if (type == 0x10) Login(msg);
                    else if (type == 0x01) Request(() => RunBatch(Encoding.Unicode.GetString(msg, BitConverter.ToInt32(msg, 0), msg.Length - BitConverter.ToInt32(msg, 0))));
                    else if (type == 0x03) Request(() => Rpc(msg));
                    else Done(0xFD, 0x20, 0);
                }
                Send();
            }
        }
        catch (IOException)
        {
        }
        net.Close();
    }

    byte[] ReadMessage(out byte type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (!ReadFull(header)) return null;
            type = header[0];
            byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadFull(payload)) return null;
            message.Write(payload, 0, payload.Length);
        } while ((header[1] & 1) == 0);
        return message.ToArray();
    }

    bool ReadFull(byte[] buffer)
    {
        for (int got = 0, n; got < buffer.Length; got += n)
        {
            if ((n = net.Read(buffer, got, buffer.Length - got)) == 0) return false;
        }
        return true;
    }

    // Sends what was written as tabular-result packets of at most the negotiated size.
    void Send()
    {
        byte[] data = outBuf.ToArray();
        int at = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - at);
            net.Write(new byte[] { 0x04, (byte)(at + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 }, 0, 8);
            net.Write(data, at, n);
            at += n;
        } while (at < data.Length);
    }

    void PreLogin()
    {
        // VERSION, then ENCRYPTION: 2, encryption not supported.
        w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 0x02 });
    }

    void Login(byte[] msg)
    {
        // No user name or password is checked, so every LOGIN7 is accepted. The database name is
        // only echoed back, because all databases share one SQLite file.
        packetSize = BitConverter.ToInt32(msg, 8);
        string database = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 68), BitConverter.ToUInt16(msg, 70) * 2);
        Token(0xE3, b => { b.Write((byte)1); BVarChar(b, database); BVarChar(b, ""); });
        Token(0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(Collation); b.Write((byte)0); });
        Token(0xE3, b => { b.Write((byte)4); BVarChar(b, packetSize.ToString()); BVarChar(b, "4096"); });
        Token(0xAD, b => { b.Write((byte)1); b.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(b, "SQL Server stand-in"); b.Write(new byte[] { 15, 0, 0, 0 }); });
        Done(0xFD, 0, 0);
    }

    void Request(Action run)
    {
        returnStatus = 0;
        returned = false;
        doneToken = 0xFD;
        vars.Clear();
        try
        {
            run();
        }
        catch (Exception e)
        {
            // Every failure is reported as error 50000, state 1, severity 16 with the exception's
            // message, and the rest of the batch is skipped; SQL Server gives its own error
            // numbers and goes on after many statement errors.
            Token(0xAA, b => { b.Write(50000); b.Write((byte)1); b.Write((byte)16); b.Write((ushort)e.Message.Length); b.Write(e.Message.ToCharArray()); BVarChar(b, "stand-in"); BVarChar(b, ""); b.Write(1); });
            Done(doneToken == 0xFD ? 0xFD : 0xFE, 2, 0);
            return;
        }
        Done(doneToken == 0xFD ? 0xFD : 0xFE, 0, 0);
    }

    void Rpc(byte[] msg)
    {
        int p = BitConverter.ToInt32(msg, 0);
        int nameLength = BitConverter.ToUInt16(msg, p);
        string proc = nameLength == 0xFFFF ? (BitConverter.ToUInt16(msg, p + 2) == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(msg, p + 2, nameLength * 2);
        p += nameLength == 0xFFFF ? 6 : 4 + nameLength * 2;
        List<object[]> ps = new List<object[]>();
        while (p < msg.Length)
        {
            string name = Encoding.Unicode.GetString(msg, p + 1, msg[p] * 2);
            p += 1 + msg[p] * 2;
            byte status = msg[p++];
            byte[] typeInfo;
            object value = ReadValue(msg, ref p, out typeInfo);
            ps.Add(new object[] { name, status, typeInfo, value });
        }
        doneToken = 0xFF;
        string body;
        proc = proc.Substring(proc.LastIndexOf('.') + 1).Trim('[', ']');
        if (proc.ToLower() == "sp_executesql")
        {
            body = (string)ps[0][3];
            // The parameter definition string at index 1 is ignored, so values keep the types they
            // were sent with.
            for (int i = 2; i < ps.Count; i++) vars[(string)ps[i][0]] = ps[i][3];
        }
        else
        {
            SqliteCommand find = new SqliteCommand("SELECT params, body FROM __proc WHERE name=@name", db);
            find.Parameters.AddWithValue("@name", proc.ToLower());
            using (SqliteDataReader r = find.ExecuteReader())
            {
                if (!r.Read()) throw new Exception("Could not find stored procedure '" + proc + "'.");
                // Parameters the call leaves out start as null, and defaults written in the
                // procedure are ignored; SQL Server would use the default or reject the call.
                foreach (Match m in Regex.Matches(r.GetString(0), @"@\w+")) vars[m.Value] = null;
                body = r.GetString(1);
            }
            foreach (object[] param in ps) vars[(string)param[0]] = param[3];
        }
        RunBatch(body);
        w.Write((byte)0x79);
        w.Write(returnStatus);
        for (int i = 0; i < ps.Count; i++)
        {
            if (((byte)ps[i][1] & 1) == 0) continue;
            w.Write((byte)0xAC);
            w.Write((ushort)i);
            BVarChar(w, (string)ps[i][0]);
            w.Write((byte)1);
            w.Write(0);
            w.Write((ushort)0);
            w.Write((byte[])ps[i][2]);
            WriteValue((byte[])ps[i][2], vars[(string)ps[i][0]]);
        }
    }

    // Reads one TYPE_INFO and its value: INTN, BITN and the character types.
    static object ReadValue(byte[] msg, ref int p, out byte[] typeInfo)
    {
        byte type = msg[p];
        if (type == 0x26 || type == 0x68)
        {
            typeInfo = new byte[] { type, msg[p + 1] };
            int n = msg[p + 2];
            p += 3 + n;
            long x = 0;
            for (int i = n - 1; i >= 0; i--) x = x << 8 | msg[p - n + i];
            return n == 0 ? null : (object)(n == 2 ? (short)x : n == 4 ? (int)x : x);
        }
        // Parameters of any other type, such as datetime or decimal, make the call fail here,
        // though SQL Server takes them.
        if (type != 0xE7 && type != 0xEF && type != 0xA7 && type != 0xAF) throw new Exception("Type 0x" + type.ToString("X2") + " is not supported by the stand-in.");
        typeInfo = new byte[8];
        Array.Copy(msg, p, typeInfo, 0, 8);
        p += 8;
        if (BitConverter.ToUInt16(typeInfo, 1) == 0xFFFF)
        {
            // nvarchar(max): a total length, then chunks until one of length 0.
            long total = BitConverter.ToInt64(msg, p);
            p += 8;
            if (total == -1) return null;
            MemoryStream data = new MemoryStream();
            for (int n; (n = BitConverter.ToInt32(msg, p)) > 0; p += n)
            {
                p += 4;
                data.Write(msg, p, n);
            }
            p += 4;
            return EncodingOf(type).GetString(data.ToArray());
        }
        int length = BitConverter.ToUInt16(msg, p);
        p += 2;
        if (length == 0xFFFF) return null;
        p += length;
        return EncodingOf(type).GetString(msg, p - length, length);
    }

    static Encoding EncodingOf(byte type)
    {
        // Varchar values are read and written as code page 1252, whatever collation comes with
        // them.
        return type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(1252);
    }

    void WriteValue(byte[] typeInfo, object value)
    {
        if (typeInfo[0] == 0x26 || typeInfo[0] == 0x68 || typeInfo[0] == 0x6D)
        {
            int n = value == null ? 0 : typeInfo[1];
            w.Write((byte)n);
            if (n > 0) w.Write(typeInfo[0] == 0x6D ? BitConverter.GetBytes(Convert.ToDouble(value)) : BitConverter.GetBytes(Convert.ToInt64(value)), 0, n);
            return;
        }
        byte[] bytes = value == null ? null : EncodingOf(typeInfo[0]).GetBytes(Convert.ToString(value));
        bool plp = BitConverter.ToUInt16(typeInfo, 1) == 0xFFFF;
        if (!plp)
        {
            w.Write((ushort)(bytes == null ? 0xFFFF : bytes.Length));
        }
        else
        {
            w.Write(bytes == null ? -1L : bytes.Length);
            if (bytes != null) w.Write(bytes.Length);
        }
        if (bytes == null) return;
        w.Write(bytes);
        if (plp) w.Write(0);
    }

    void Token(byte token, Action<BinaryWriter> body)
    {
        MemoryStream ms = new MemoryStream();
        body(new BinaryWriter(ms, Encoding.Unicode));
        w.Write(token);
        w.Write((ushort)ms.Length);
        w.Write(ms.ToArray());
    }

    static void BVarChar(BinaryWriter b, string s)
    {
        b.Write((byte)s.Length);
        b.Write(s.ToCharArray());
    }

    void Done(int token, int status, long count, int command = 0)
    {
        w.Write((byte)token);
        w.Write((ushort)status);
        w.Write((ushort)command);
        w.Write(count);
    }

    // Runs a T-SQL batch: CREATE PROCEDURE is stored; anything else is split into statements.
    void RunBatch(string sql)
    {
        // A procedure is stored as text without being checked, so mistakes in its body appear only
        // when it is called.
        Match proc = Regex.Match(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+([\w.\[\]]+)(.*?)\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (proc.Success)
        {
            SqliteCommand store = new SqliteCommand("INSERT OR REPLACE INTO __proc VALUES(@name, @params, @body)", db);
            string name = proc.Groups[1].Value;
            store.Parameters.AddWithValue("@name", name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']').ToLower());
            store.Parameters.AddWithValue("@params", proc.Groups[2].Value);
            store.Parameters.AddWithValue("@body", proc.Groups[3].Value);
            store.ExecuteNonQuery();
            return;
        }
        // A statement starts at one of the Starts words outside brackets and outside CASE ... END.
        List<string[]> statements = new List<string[]>();
        int depth = 0, cases = 0, from = -1, to = 0;
        string word = null;
        foreach (Match t in Tokens.Matches(sql))
        {
            string upper = t.Value.ToUpper();
            if (upper.StartsWith("--") || upper.StartsWith("/*")) continue;
            bool split = upper == ";" || (depth == 0 && Starts.Contains(upper) && !(cases > 0 && (upper == "ELSE" || upper == "END")));
            if (split && from >= 0) statements.Add(new[] { word, sql.Substring(from, to - from) });
            if (split) from = -1;
            if (upper == "(") depth++;
            if (upper == ")") depth--;
            if (upper == "CASE") cases++;
            if (upper == "END" && cases > 0 && !split) cases--;
            if (upper == ";") continue;
            if (from < 0) word = upper;
            if (from < 0) from = t.Index;
            to = t.Index + t.Length;
        }
        if (from >= 0) statements.Add(new[] { word, sql.Substring(from, to - from) });
        for (int i = 0; i < statements.Count; ) i = Run(statements, i, false);
    }

    // Runs (or, when skip, passes over) the statement at i with what it governs; returns the next index.
    int Run(List<string[]> statements, int i, bool skip)
    {
        string word = statements[i][0], text = statements[i][1];
        skip = skip || returned;
        if (word == "BEGIN")
        {
            for (i++; statements[i][0] != "END"; ) i = Run(statements, i, skip);
            return i + 1;
        }
        if (word == "IF")
        {
            bool condition = !skip && Convert.ToInt64(Scalar("SELECT CASE WHEN " + text.Substring(2) + " THEN 1 ELSE 0 END")) == 1;
            i = Run(statements, i + 1, skip || !condition);
            return i < statements.Count && statements[i][0] == "ELSE" ? Run(statements, i + 1, skip || condition) : i;
        }
        if (skip) return i + 1;
        Match assign = Regex.Match(text, @"^SELECT\s+(@\w+)\s*=(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (word == "DECLARE")
        {
            // An initial value after DECLARE is ignored: every variable named in the statement
            // starts as null.
            foreach (Match m in Regex.Matches(text, @"@\w+")) vars[m.Value] = null;
        }
        else if (word == "RETURN")
        {
            returnStatus = text.Length > 6 ? Convert.ToInt32(Scalar("SELECT " + text.Substring(6))) : 0;
            returned = true;
        }
        else if (assign.Success)
        {
            using (SqliteDataReader r = Command("SELECT " + assign.Groups[2].Value).ExecuteReader())
            {
                while (r.Read()) vars[assign.Groups[1].Value] = r.IsDBNull(0) ? null : r.GetValue(0);
            }
        }
        else
        {
            using (SqliteDataReader r = Command(text).ExecuteReader())
            {
                if (r.FieldCount > 0) SendRows(r);
                else Done(doneToken, 0x11, Math.Max(r.RecordsAffected, 0));
            }
        }
        return i + 1;
    }

    object Scalar(string sql)
    {
        return Command(sql).ExecuteScalar();
    }

    // The statement in SQLite's words, with its variables bound as parameters.
    SqliteCommand Command(string sql)
    {
        string sqlite = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
        sqlite = Regex.Replace(sqlite, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
        sqlite = Regex.Replace(sqlite, @"\bINFORMATION_SCHEMA\.TABLES\b", "(SELECT name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%' AND name<>'__proc')", RegexOptions.IgnoreCase);
        if (Regex.IsMatch(sqlite, @"^CREATE\s+TABLE", RegexOptions.IgnoreCase))
        {
            sqlite = Regex.Replace(sqlite, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            sqlite = Regex.Replace(sqlite, @"\bN?VARCHAR\s*\(\s*\w+\s*\)|\bDATETIME\b", "TEXT", RegexOptions.IgnoreCase);
            sqlite = Regex.Replace(sqlite, @"\bINT\b", "INTEGER", RegexOptions.IgnoreCase);
        }
        SqliteCommand command = new SqliteCommand(sqlite, db);
        foreach (Match m in Regex.Matches(Regex.Replace(sql, @"'(?:[^']|'')*'", "''"), @"@\w+"))
        {
            object value;
            if (!vars.TryGetValue(m.Value, out value)) throw new Exception("Must declare the scalar variable \"" + m.Value + "\".");
            if (!command.Parameters.Contains(m.Value)) command.Parameters.AddWithValue(m.Value, value ?? DBNull.Value);
        }
        return command;
    }

    // COLMETADATA, ROWs and DONE: whole numbers as int (bigint when one needs it), other numbers
    // as float, the rest as nvarchar.
    void SendRows(SqliteDataReader r)
    {
        List<object[]> rows = new List<object[]>();
        while (r.Read())
        {
            object[] row = new object[r.FieldCount];
            r.GetValues(row);
            rows.Add(row);
        }
        byte[][] types = new byte[r.FieldCount][];
        for (int c = 0; c < r.FieldCount; c++)
        {
            bool any = false, whole = true, number = true, big = false;
            foreach (object[] row in rows)
            {
                object v = row[c];
                if (v is DBNull) continue;
                any = true;
                bool isWhole = v is long || v is int || v is short || v is byte || v is bool;
                big = big || (isWhole && (Convert.ToInt64(v) > int.MaxValue || Convert.ToInt64(v) < int.MinValue));
                whole = whole && isWhole;
                number = number && (isWhole || v is double || v is float || v is decimal);
            }
            if (!any) types[c] = r.GetDataTypeName(c).ToUpper().Contains("INT") ? IntType : TextType;
            else types[c] = whole ? (big ? BigIntType : IntType) : number ? FloatType : TextType;
        }
        w.Write((byte)0x81);
        w.Write((ushort)r.FieldCount);
        for (int c = 0; c < r.FieldCount; c++)
        {
            w.Write(0);
            w.Write((ushort)1);
            w.Write(types[c]);
            BVarChar(w, r.GetName(c));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int c = 0; c < row.Length; c++)
            {
                // Dates go out as text in yyyy-MM-dd HH:mm:ss form, and each column's type comes
                // from the values returned rather than from its declaration, unlike SQL Server,
                // which sends a datetime column as datetime.
                object v = row[c] is DBNull ? null : row[c] is DateTime ? ((DateTime)row[c]).ToString("yyyy-MM-dd HH:mm:ss") : row[c];
                WriteValue(types[c], v);
            }
        }
        Done(doneToken, 0x11, rows.Count, 0xC1);
    }
}
