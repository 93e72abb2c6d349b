// Stand-in for SQL Server: speaks enough TDS for System.Data.SqlClient on 127.0.0.1 and runs the SQL on SQLite.
// Start: dotnet run --project stubs/SqlServer -- PORT SCHEMAFILE
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

var db = new SqliteConnection("Data Source=:memory:");
db.Open();
foreach (string batch in Regex.Split(File.ReadAllText(args[1]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
{
    // CREATE PROCEDURE is for SQL Server: PUB_PAGECHANGE is served below
    if (batch.Trim() != "" && !Regex.IsMatch(batch, @"\bCREATE\s+PROC", RegexOptions.IgnoreCase))
        Query(batch, new());
}
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("listening on 127.0.0.1:" + args[0]);
while (true)
{
    TcpClient client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)).Start();
}

void Serve(TcpClient client)
{
    using NetworkStream stream = client.GetStream();
    try
    {
        while (true)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
            } while ((header[1] & 1) == 0);
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply);
            if (header[0] == 0x12)
                w.Write(new byte[] { 1, 0, 6, 0, 1, 0xFF, 2 });
            else if (header[0] == 0x10)
            {
                // The login request is answered with success whatever user name and password it
                // carries, unlike SQL Server, which rejects wrong credentials.
                w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0x24, 0, 0, 0xAD, 18, 0, 1, 0x74, 0, 0, 4 });
                BVarChar(w, "stub");
                w.Write(1);
                Done(w, 0, 0, 0);
            }
            else
                Request(header[0], new BinaryReader(new MemoryStream(message.ToArray())), reply, w);
            byte[] data = reply.ToArray();
            byte id = 1;
            for (int at = 0; at < data.Length; at += 4088)
            {
                int n = Math.Min(4088, data.Length - at);
                stream.Write(new byte[] { 4, (byte)(at + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
                stream.Write(data, at, n);
            }
        }
    }
    catch (IOException)
    {
    }
}

// SQL batch (0x01) or RPC (0x03): sp_executesql, or the procedure PUB_PAGECHANGE
void Request(int type, BinaryReader r, MemoryStream reply, BinaryWriter w)
{
    try
    {
        r.BaseStream.Position = r.ReadInt32();
        if (type == 1)
        {
            Write(w, Query(Chars(r, (int)(r.BaseStream.Length - r.BaseStream.Position) / 2), new()));
            Done(w, 0, 0, 0);
            return;
        }
        int len = r.ReadUInt16();
        string proc = len == 0xFFFF ? "procedure id " + r.ReadUInt16() : Chars(r, len);
        r.ReadUInt16();
        string sql = null;
        var p = new Dictionary<string, object>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Chars(r, r.ReadByte());
            r.ReadByte();
            byte t = r.ReadByte();
            object v;
            if (t == 0x26)
            {
                r.ReadByte();
                v = r.ReadByte() == 0 ? DBNull.Value : r.ReadInt32();
            }
            else
            {
                r.ReadBytes(7);
                int n = r.ReadUInt16();
                v = n == 0xFFFF ? DBNull.Value : (t == 0xE7 ? Encoding.Unicode : Encoding.UTF8).GetString(r.ReadBytes(n));
            }
            if (name == "")
                sql ??= (string)v;
            else
                p[name] = v;
        }
        // Only sp_executesql and PUB_PAGECHANGE are run; any other procedure gets a "could not
        // find" error, whereas SQL Server runs any procedure that exists.
        if (proc == "procedure id 10") // sp_executesql
            Write(w, Query(sql, p));
        else if (proc == "PUB_PAGECHANGE")
        {
            string from = " FROM " + p["@TableName"] + (p["@WhereString"] is string where && where != "" ? " WHERE " + where : "");
            p["@Skip"] = ((int)p["@PageIndex"] - 1) * (int)p["@PageSize"];
            object total = Query("SELECT count(*)" + from, p).rows[0][0];
            Write(w, Query("SELECT " + p["@ReFieldsStr"] + from + " ORDER BY " + p["@OrderString"] + " LIMIT @PageSize OFFSET @Skip", p));
            w.Write((byte)0xAC);
            w.Write((short)p.Keys.ToList().IndexOf("@TotalRecord"));
            BVarChar(w, "@TotalRecord");
            w.Write(new byte[] { 1, 0, 0, 0, 0, 1, 0, 0x26, 4, 4 });
            w.Write((int)(long)total);
        }
        else
            throw new Exception("Could not find stored procedure '" + proc + "'.");
        Done(w, 0, 0, 0);
    }
    catch (Exception e)
    {
        reply.SetLength(0);
        w.Write((byte)0xAA);
        w.Write((short)(14 + 2 * e.Message.Length));
        // Every failure is sent as an error with this fixed number and the exception's text,
        // instead of SQL Server's own error numbers and messages.
        w.Write(50000);
        w.Write(new byte[] { 1, 16 });
        w.Write((short)e.Message.Length);
        w.Write(Encoding.Unicode.GetBytes(e.Message));
        w.Write(new byte[6]);
        Done(w, 2, 0, 0);
    }
}

(string[] names, List<object[]> rows, int count) Query(string sql, Dictionary<string, object> p)
{
    bool IsString(string t) => t[0] == '\'' || p.GetValueOrDefault(t) is string;
    // The T-SQL is rewritten and run on SQLite, so statements that SQLite does not accept fail
    // here even though SQL Server would run them.
    sql = Regex.Replace(sql, @"\bdbo\.", "", RegexOptions.IgnoreCase);
    sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);
    sql = Regex.Replace(sql, @"('(?:[^']|'')*'|@\w+)\s*\+(?=\s*('|@\w+))", m => IsString(m.Groups[1].Value) || IsString(m.Groups[2].Value) ? m.Groups[1].Value + " ||" : m.Value);
    lock (db)
    {
        SqliteCommand cmd = db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (k, v) in p)
            cmd.Parameters.AddWithValue(k, v);
        using SqliteDataReader r = cmd.ExecuteReader();
        var rows = new List<object[]>();
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            r.GetValues(row);
            rows.Add(row);
        }
        return (Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray(), rows, r.RecordsAffected);
    }
}

// a result set, or the rows affected
void Write(BinaryWriter w, (string[] names, List<object[]> rows, int count) q)
{
    if (q.names.Length == 0)
    {
        Done(w, 0x11, 0, q.count);
        return;
    }
    w.Write((byte)0x81);
    w.Write((short)q.names.Length);
    var types = new byte[q.names.Length][];
    for (int i = 0; i < types.Length; i++)
    {
        var v = q.rows.Select(row => row[i]).Where(x => x is not DBNull).ToList();
        // Column types are inferred from the returned values rather than from declared column
        // types as SQL Server does. A column with no rows, or with only nulls, is always sent as a
        // string.
        types[i] = v.All(x => x is long l && l == (int)l) ? new byte[] { 0x26, 4 }
            : v.All(x => x is long) ? new byte[] { 0x26, 8 }
            : v.All(x => x is long or double) ? new byte[] { 0x6D, 8 }
            : new byte[] { 0xE7, 0xFF, 0xFF, 9, 4, 0xD0, 0x24, 0 };
        w.Write(0);
        w.Write((short)1);
        w.Write(types[i]);
        BVarChar(w, q.names[i]);
    }
    foreach (object[] row in q.rows)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < row.Length; i++)
        {
            if (types[i][0] == 0xE7)
            {
                byte[] b = Encoding.Unicode.GetBytes(row[i].ToString());
                w.Write(row[i] is DBNull ? -1L : b.Length);
                if (b.Length > 0)
                {
                    w.Write(b.Length);
                    w.Write(b);
                }
                if (row[i] is not DBNull)
                    w.Write(0);
            }
            else if (row[i] is DBNull)
                w.Write((byte)0);
            else
            {
                w.Write(types[i][1]);
                if (types[i][0] == 0x6D)
                    w.Write(Convert.ToDouble(row[i]));
                else if (types[i][1] == 4)
                    w.Write((int)(long)row[i]);
                else
                    w.Write((long)row[i]);
            }
        }
    }
    Done(w, 0x11, 0xC1, q.rows.Count);
}

string Chars(BinaryReader r, int n) => Encoding.Unicode.GetString(r.ReadBytes(2 * n));

void BVarChar(BinaryWriter w, string t)
{
    w.Write((byte)t.Length);
    w.Write(Encoding.Unicode.GetBytes(t));
}

void Done(BinaryWriter w, int status, int command, long count)
{
    w.Write((byte)0xFD);
    w.Write((short)status);
    w.Write((short)command);
    w.Write(count);
}
