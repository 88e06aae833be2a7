// Part of the SQL Server stand-in (stubs/SqlServer), not SQL Server: see Program.cs.
using System.Buffers.Binary;
using System.Data;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

// One client connection: TDS messages in, PostgreSQL (one NpgsqlConnection per session) behind.
sealed class Session(TcpClient client)
{
    public static readonly string PgHost = Environment.GetEnvironmentVariable("PGHOST") is { Length: > 0 } h ? h : "127.0.0.1";
    public static readonly int PgPort = int.TryParse(Environment.GetEnvironmentVariable("PGPORT"), out int p) ? p : 5432;
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // SQL_Latin1_General_CP1_CI_AS
    static readonly Encoding Ucs2 = Encoding.Unicode;
    static readonly DateTime Epoch = new(1900, 1, 1);

    readonly NetworkStream ns = client.GetStream();
    int packetSize = 4096;
    NpgsqlConnection pg;
    NpgsqlTransaction tx;
    long txId;
    bool resetAck;

    public void Run()
    {
        try
        {
            while (Read(out int type, out int status) is { } m)
            {
                if (type is 1 or 3 or 14 && (status & 0x18) != 0) // RESETCONNECTION(SKIPTRAN) of a pooled connection
                {
                    if ((status & 0x08) != 0) EndTx(false);
                    resetAck = true;
                }
                switch (type)
                {
                    case 18: Send(Prelogin()); break;
                    case 16: if (!Login(m)) return; break;
                    case 1: Execute(Ucs2.GetString(m, Headers(m), m.Length - Headers(m)), [], false); break;
                    case 3: Rpc(m); break;
                    case 14: Tm(m); break;
                    default: return;
                }
            }
        }
        catch (Exception e) when (e is not (IOException or SocketException or ObjectDisposedException or EndOfStreamException))
        {
            Console.Error.WriteLine(e);
        }
        catch { }
        finally
        {
            tx?.Dispose();
            pg?.Dispose();
            client.Dispose();
        }
    }

    // A whole message (its packets joined); null when the client has gone.
    byte[] Read(out int type, out int status)
    {
        var body = new MemoryStream();
        var h = new byte[8];
        type = status = -1;
        while (true)
        {
            try { ns.ReadExactly(h); } catch (EndOfStreamException) { return null; }
            if (type < 0) { type = h[0]; status = h[1]; }
            var b = new byte[(h[2] << 8 | h[3]) - 8];
            ns.ReadExactly(b);
            body.Write(b);
            if ((h[1] & 1) != 0) return body.ToArray();
        }
    }

    void Send(byte[] data)
    {
        int off = 0, id = 1;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - off);
            var pk = new byte[n + 8];
            pk[0] = 4; // tabular result
            pk[1] = (byte)(off + n == data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(pk.AsSpan(2), (ushort)(n + 8));
            // Every packet carries SPID 51 in this stub, whereas SQL Server sends the session's
            // own id.
            pk[5] = 51; // SPID
            pk[6] = (byte)id++;
            Array.Copy(data, off, pk, 8, n);
            ns.Write(pk);
            off += n;
        } while (off < data.Length);
    }

    static int U16(byte[] m, int at) => BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(at));
    static int I32(byte[] m, int at) => BinaryPrimitives.ReadInt32LittleEndian(m.AsSpan(at));
    static int Headers(byte[] m) => I32(m, 0); // ALL_HEADERS: skipped whole (transaction descriptor, request count)

    Tokens New()
    {
        var t = new Tokens();
        if (resetAck) { t.EnvBin(18, [], []); resetAck = false; }
        return t;
    }

    static byte[] Prelogin()
    {
        // VERSION, ENCRYPTION = NOT_SUP, INSTOPT = 0 (instance matches), MARS = off; then the data.
        byte[] ids = [0, 1, 2, 4];
        // This stub always answers encryption not supported and MARS off, whereas SQL Server
        // negotiates encryption and can accept MARS.
        byte[][] data = [[15, 0, 0x07, 0xD0, 0, 0], [2], [0], [0]];
        var r = new List<byte>();
        int off = ids.Length * 5 + 1;
        for (int i = 0; i < ids.Length; i++) { r.AddRange([ids[i], (byte)(off >> 8), (byte)off, 0, (byte)data[i].Length]); off += data[i].Length; }
        r.Add(0xFF);
        foreach (var d in data) r.AddRange(d);
        return r.ToArray();
    }

    bool Login(byte[] m)
    {
        string Field(int at, bool password = false)
        {
            var b = m.AsSpan(U16(m, at), U16(m, at + 2) * 2).ToArray();
            if (password) // undo TDS's obfuscation: XOR 0xA5, then swap the nibbles
                for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)(x << 4 | x >> 4); }
            return Ucs2.GetString(b);
        }
        string user = Field(40), password = Field(44, true), db = Field(68), newPassword = Field(86, true);
        var cs = new NpgsqlConnectionStringBuilder { Host = PgHost, Port = PgPort, Username = user, Password = password, Pooling = false };
        if (db != "") cs.Database = db;
        try
        {
            pg = new NpgsqlConnection(cs.ConnectionString);
            pg.Open();
            using var set = new NpgsqlCommand("SET search_path = dbo, public; SET DateStyle = 'ISO, DMY'", pg);
            set.ExecuteNonQuery();
        }
        catch (Exception) { return Refuse(18456, $"Login failed for user '{user}'."); }

        if (newPassword != "") // SqlConnection.ChangePassword
        {
            // Password policy here is only a length of at least 8 and not containing the login
            // name, whereas SQL Server checks the Windows password policy when that is enabled.
            if (newPassword.Length < 8 || newPassword.Contains(user, StringComparison.OrdinalIgnoreCase))
                return Refuse(15118, "Password validation failed. The password does not meet the operating system policy requirements because it is not complex enough.");
            try
            {
                using var c = new NpgsqlCommand("select dbo.cambiar_contrasena(@p)", pg);
                c.Parameters.AddWithValue("p", newPassword);
                c.ExecuteNonQuery();
            }
            catch (Exception e) { var (n, msg) = Map(e); return Refuse(n, msg); }
        }
        else if (MustChange()) return Refuse(18488, $"Login failed for user '{user}'. Reason: The password of the account must be changed.");

        int requested = I32(m, 8), size = requested == 0 ? 4096 : Math.Clamp(requested, 512, 32767);
        var t = New();
        t.Env(1, pg.Database, "master");
        t.EnvBin(7, Collation, []);
        t.LoginAck();
        t.Env(4, size.ToString(), "4096");
        t.Done(0xFD, 0, 0, 0);
        Send(t.ToArray());
        packetSize = size;
        return true;
    }

    bool MustChange()
    {
        try
        {
            using var c = new NpgsqlCommand("select count(*) from dbo.debe_cambiar_contrasena where login = session_user", pg);
            return Convert.ToInt64(c.ExecuteScalar()) > 0;
        }
        catch (PostgresException) { return false; } // no such table: nothing is marked
    }

    bool Refuse(int number, string msg)
    {
        var t = New();
        t.Error(number, msg, number is 18456 or 18488 ? 14 : 16);
        t.Done(0xFD, 2, 0, 0);
        Send(t.ToArray());
        return false;
    }

    /// <summary>
    /// Only four PostgreSQL states map to SQL Server numbers: unique 2627, foreign key 547, missing
    /// table 208 and raised 50000. Every other error gets 50001 here, whereas SQL Server reports
    /// the error's own number.
    /// </summary>
    static (int, string) Map(Exception e) => e is PostgresException p
        ? (p.SqlState switch { "23505" => 2627, "23503" => 547, "42P01" => 208, "P0001" => 50000, _ => 50001 }, p.MessageText)
        : (50001, e.Message);

    void Rpc(byte[] m)
    {
        var ps = new List<NpgsqlParameter>();
        string sql;
        try
        {
            int p = Headers(m), nameLength = U16(m, p);
            string proc;
            if (nameLength == 0xFFFF) { proc = U16(m, p + 2) == 10 ? "sp_executesql" : "?"; p += 4; }
            else { proc = Ucs2.GetString(m, p + 2, nameLength * 2); p += 2 + nameLength * 2; }
            p += 2; // option flags
            while (p < m.Length)
            {
                int n = m[p++];
                string name = Ucs2.GetString(m, p, n * 2);
                p += n * 2 + 1; // name, status flags
                ps.Add(Param(name == "" ? "@p" + ps.Count : name, m, ref p));
            }
            if (proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                sql = (string)ps[0].Value; // @stmt; ps[1] is the @params declaration
                ps = ps.Skip(2).ToList();
            }
            else // CommandType.StoredProcedure: the parameters in the order sent
                sql = $"exec {proc.Replace("[", "").Replace("]", "")} {string.Join(",", ps.Select(x => x.ParameterName))}";
        }
        catch (Exception e)
        {
            var t = New();
            t.Error(50001, e.Message);
            t.Done(0xFE, 2, 0, 0);
            Send(t.ToArray());
            return;
        }
        Execute(sql, ps, true);
    }

    static NpgsqlParameter Param(string name, byte[] m, ref int p)
    {
        int type = m[p++];
        if (type is 0x26 or 0x68 or 0x6F) // INTN (4 bytes), BITN, DATETIMN: max length, then length + value
        {
            int len = m[++p];
            var v = m.AsSpan(++p, len);
            p += len;
            var dbType = type == 0x68 ? NpgsqlDbType.Boolean : type == 0x6F ? NpgsqlDbType.Timestamp : NpgsqlDbType.Integer;
            object value = len == 0 ? DBNull.Value
                : type == 0x68 ? v[0] != 0
                : type == 0x6F ? Epoch.AddDays(BinaryPrimitives.ReadInt32LittleEndian(v)).AddTicks(BinaryPrimitives.ReadUInt32LittleEndian(v[4..]) * 100000L / 3)
                : BinaryPrimitives.ReadInt32LittleEndian(v);
            return new NpgsqlParameter(name, dbType) { Value = value };
        }
        if (type is 0xE7 or 0xA7 or 0x63) // NVARCHAR, VARCHAR (max length 2 bytes), NTEXT (4): collation, length, value
        {
            bool ntext = type == 0x63;
            p += ntext ? 9 : 7;
            int len = ntext ? I32(m, p) : U16(m, p);
            p += ntext ? 4 : 2;
            string value = null;
            if (len != (ntext ? -1 : 0xFFFF)) { value = (type == 0xA7 ? Encoding.GetEncoding(1252) : Ucs2).GetString(m, p, len); p += len; }
            return new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = (object)value ?? DBNull.Value };
        }
        // Only int, bit, datetime, nvarchar, varchar and ntext parameters are taken here, and any
        // other type fails with NotSupportedException, whereas SQL Server accepts all of its
        // types.
        throw new NotSupportedException($"The SQL Server stand-in does not take parameters of TDS type 0x{type:X2}.");
    }

    void Tm(byte[] m)
    {
        int request = U16(m, Headers(m));
        var t = New();
        try
        {
            if (request == 5) // TM_BEGIN_XACT
            {
                tx ??= pg.BeginTransaction();
                t.EnvBin(8, BitConverter.GetBytes(++txId), []);
            }
            else if (request is 7 or 8) // TM_COMMIT_XACT, TM_ROLLBACK_XACT
            {
                var id = BitConverter.GetBytes(txId);
                EndTx(request == 7);
                t.EnvBin(request == 7 ? 9 : 10, [], id);
            }
            else throw new NotSupportedException($"The SQL Server stand-in does not take transaction request {request}.");
            t.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            var (n, msg) = Map(e);
            t.Error(n, msg);
            t.Done(0xFD, 2, 0, 0);
        }
        Send(t.ToArray());
    }

    void EndTx(bool commit)
    {
        if (tx == null) return;
        try { if (commit) tx.Commit(); else tx.Rollback(); }
        finally { tx.Dispose(); tx = null; }
    }

    // Runs the statements one by one; stops at the first error, as the program treats any as fatal.
    void Execute(string text, List<NpgsqlParameter> ps, bool rpc)
    {
        var t = New();
        var statements = TSql.Split(text);
        int done = rpc ? 0xFF : 0xFD; // DONEINPROC inside an RPC, else DONE
        bool failed = false;
        // The batch stops at its first error here, whereas SQL Server, for statement-level errors
        // such as a key violation, goes on with the next statement.
        for (int i = 0; i < statements.Count && !failed; i++)
        {
            int more = rpc || i < statements.Count - 1 ? 1 : 0;
            try
            {
                using var cmd = new NpgsqlCommand(TSql.Rewrite(statements[i]), pg, tx);
                foreach (var p in ps) cmd.Parameters.Add(p.Clone());
                long rows = -1;
                using (var r = cmd.ExecuteReader())
                {
                    bool query = r.FieldCount > 0;
                    if (query) rows = Result(t, r, statements[i]);
                    r.Close();
                    if (rows < 0) rows = r.RecordsAffected;
                    t.Done(done, more | (rows >= 0 ? 0x10 : 0), query ? 0xC1 : 0xE0, Math.Max(rows, 0));
                }
            }
            catch (Exception e)
            {
                var (n, msg) = Map(e);
                t.Error(n, msg);
                t.Done(done, 2 | (rpc ? 1 : 0), 0, 0);
                failed = true;
            }
        }
        if (rpc)
        {
            // The return status is always 0 here, whereas SQL Server returns the procedure's
            // RETURN value.
            t.ReturnStatus(0);
            t.Done(0xFE, failed ? 2 : 0, 0xE0, 0);
        }
        else if (statements.Count == 0) t.Done(0xFD, 0, 0, 0);
        Send(t.ToArray());
        if (pg.FullState.HasFlag(ConnectionState.Broken)) throw new IOException("PostgreSQL connection lost");
    }

    // COLMETADATA and ROWs: int4/int8 -> INTN, boolean -> BITN, timestamp -> DATETIMN,
    // everything else -> NVARCHAR(max) text. Returns the row count.
    static long Result(Tokens t, NpgsqlDataReader r, string statement)
    {
        int n = r.FieldCount;
        var kind = new int[n]; // 4, 8: INTN of that size; 1: BITN; 3: DATETIMN; 0: NVARCHAR
        t.B(0x81); t.U16(n);
        for (int i = 0; i < n; i++)
        {
            var ft = r.GetFieldType(i);
            // Columns other than int, bigint, boolean and timestamp are sent as nvarchar(max) text
            // in this stub, whereas SQL Server sends each column's declared type.
            kind[i] = ft == typeof(int) ? 4 : ft == typeof(long) ? 8 : ft == typeof(bool) ? 1 : ft == typeof(DateTime) ? 3 : 0;
            t.I32(0); t.U16(1); // user type; flags: nullable
            switch (kind[i])
            {
                case 0: t.B(0xE7); t.U16(0xFFFF); t.Bytes(Collation); break;
                case 1: t.B(0x68); t.B(1); break;
                case 3: t.B(0x6F); t.B(8); break;
                default: t.B(0x26); t.B(kind[i]); break;
            }
            t.BVar(TSql.ColumnName(r.GetName(i), statement));
        }
        long rows = 0;
        while (r.Read())
        {
            rows++;
            t.B(0xD1);
            for (int i = 0; i < n; i++)
            {
                bool isNull = r.IsDBNull(i);
                switch (kind[i])
                {
                    case 0:
                        if (isNull) { t.I64(-1); break; }
                        var b = Ucs2.GetBytes(Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture));
                        t.I64(b.Length);
                        if (b.Length > 0) { t.I32(b.Length); t.Bytes(b); }
                        t.I32(0);
                        break;
                    case 1: t.B(isNull ? 0 : 1); if (!isNull) t.B(r.GetBoolean(i) ? 1 : 0); break;
                    case 3:
                        t.B(isNull ? 0 : 8);
                        if (isNull) break;
                        var d = r.GetFieldValue<DateTime>(i);
                        if (d.Kind == DateTimeKind.Utc) d = d.ToLocalTime();
                        int days = (d.Date - Epoch).Days;
                        long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 3 / 100000.0); // 1/300 s
                        if (ticks >= 300 * 86400) { days++; ticks = 0; }
                        t.I32(days); t.I32((int)ticks);
                        break;
                    default:
                        t.B(isNull ? 0 : kind[i]);
                        if (isNull) break;
                        if (kind[i] == 4) t.I32(r.GetInt32(i));
                        else t.I64(r.GetInt64(i));
                        break;
                }
            }
        }
        return rows;
    }
}

// A token stream being written (little-endian).
sealed class Tokens
{
    readonly MemoryStream ms = new();
    readonly BinaryWriter w;
    public Tokens() => w = new BinaryWriter(ms);
    public void B(int v) => w.Write((byte)v);
    public void U16(int v) => w.Write((ushort)v);
    public void I32(int v) => w.Write(v);
    public void I64(long v) => w.Write(v);
    public void Bytes(byte[] b) => w.Write(b);
    public void BVar(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void USVar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void Env(int type, string now, string before) { B(0xE3); U16(3 + 2 * (now.Length + before.Length)); B(type); BVar(now); BVar(before); }
    public void EnvBin(int type, byte[] now, byte[] before) { B(0xE3); U16(3 + now.Length + before.Length); B(type); B(now.Length); Bytes(now); B(before.Length); Bytes(before); }
    public void Done(int token, int status, int cmd, long count) { B(token); U16(status); U16(cmd); I64(count); }
    public void ReturnStatus(int value) { B(0x79); I32(value); }

    public void LoginAck() // TDS 7.4, "Microsoft SQL Server" 15.0.2000
    {
        const string name = "Microsoft SQL Server";
        B(0xAD); U16(1 + 4 + 1 + 2 * name.Length + 4);
        B(1); Bytes([0x74, 0, 0, 0x04]); BVar(name); Bytes([15, 0, 0x07, 0xD0]);
    }

    public void Error(int number, string msg, int severity = 16)
    {
        const string server = "SQLEXPRESS";
        if (msg.Length > 2000) msg = msg[..2000];
        B(0xAA); U16(4 + 1 + 1 + 2 + 2 * msg.Length + 1 + 2 * server.Length + 1 + 4);
        I32(number); B(1); B(severity); USVar(msg); BVar(server); BVar(""); I32(1);
    }

    public byte[] ToArray() { w.Flush(); return ms.ToArray(); }
}
