// 替身：代替 Microsoft SQL Server（真实的 SQL Server 在此不可得）。
// 只实现本项目的 System.Data.SqlClient 调用所发送的 TDS 7.4 消息：
// PRELOGIN（不支持加密）、LOGIN7、SQL 批处理、RPC sp_executesql、事务管理请求、批量导入（SqlBulkCopy）。
// 结果以 COLMETADATA / ROW / DONE 返回，SQLite 的错误以 ERROR 令牌返回。
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    public class TdsServer
    {
        private readonly TcpListener listener;
        private readonly string dbFile;

        /// <summary>
        /// 在 127.0.0.1 的指定端口（0 表示任一空闲端口）上提供服务，数据存在 SQLite 文件 dbFile 中
        /// </summary>
        public TdsServer(int port, string dbFile)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.dbFile = dbFile;
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Thread session = new Thread(() => new TdsSession(client, dbFile).Run());
                    session.IsBackground = true;
                    session.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }
    }

    /// <summary>
    /// 一个客户端连接
    /// </summary>
    class TdsSession
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly string dbFile;
        private SqlEngine engine;

        public TdsSession(TcpClient client, string dbFile)
        {
            this.client = client;
            this.dbFile = dbFile;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                engine = new SqlEngine(dbFile);
                byte type, status;
                byte[] msg;
                while ((msg = ReadMessage(out type, out status)) != null)
                {
                    TdsWriter w = new TdsWriter();
                    // Both reset bits in 0x18 are handled alike and always roll back, whereas in
                    // SQL Server one of them resets the connection but keeps an open transaction;
                    // other session state that SQL Server resets is not touched here beyond
                    // engine.Reset.
                    if ((status & 0x18) != 0)
                    {
                        //连接池复用连接时的重置：回滚未结束的事务
                        engine.Reset();
                        w.EnvChange(18, new byte[] { 0 }, new byte[] { 0 });
                    }
                    switch (type)
                    {
                        case 18: Prelogin(w); break;
                        case 16: Login(w); break;
                        case 1: engine.Batch(Encoding.Unicode.GetString(msg, Headers(msg), msg.Length - Headers(msg)), null, w); break;
                        case 3: Rpc(new TdsReader(msg, Headers(msg)), w); break;
                        case 14: Transaction(new TdsReader(msg, Headers(msg)), w); break;
                        case 7: engine.BulkLoad(new TdsReader(msg, 0), w); break;
                        case 6: w.Done(0xFD, 0x20, 0, 0); break;
                        default: w.Done(0xFD, 0, 0, 0); break;
                    }
                    Send(w.ToArray());
                }
            }
            catch (Exception ex)
            {
                //连接断开或无法处理的消息：结束这个连接
                if (!(ex is IOException)) Console.WriteLine(ex);
            }
            finally
            {
                if (engine != null) engine.Dispose();
                client.Close();
            }
        }

        /// <summary>
        /// ALL_HEADERS 的长度（SQL 批处理、RPC、事务请求的开头）
        /// </summary>
        private static int Headers(byte[] msg)
        {
            return msg.Length >= 4 ? BitConverter.ToInt32(msg, 0) : 0;
        }

        private void Prelogin(TdsWriter w)
        {
            //VERSION, ENCRYPTION(2=不支持), INSTOPT, THREADID, MARS
            byte[][] values = { new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                w.Byte((byte)i);
                w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
                w.Byte((byte)(values[i].Length >> 8)); w.Byte((byte)values[i].Length);
                offset += values[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] v in values) w.Bytes(v);
        }

        private void Login(TdsWriter w)
        {
            // The LOGIN7 body is never read, so user, password and requested database are ignored:
            // every login succeeds and reports database master and packet size 4096, whereas SQL
            // Server authenticates and switches to the requested database.
            w.EnvChange(1, TdsWriter.BVarChar("EvnoLin"), TdsWriter.BVarChar("master"));
            w.EnvChange(7, TdsWriter.BVarByte(TdsWriter.Collation), new byte[] { 0 });
            w.EnvChange(4, TdsWriter.BVarChar("4096"), TdsWriter.BVarChar("4096"));
            TdsWriter ack = new TdsWriter();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x74, 0, 0, 4 });
            ack.Bytes(TdsWriter.BVarChar("Microsoft SQL Server"));
            ack.Bytes(new byte[] { 11, 0, 0x0B, 0xB8 });
            byte[] body = ack.ToArray();
            w.Byte(0xAD);
            w.UShort(body.Length);
            w.Bytes(body);
            w.Done(0xFD, 0, 0, 0);
        }

        /// <summary>
        /// RPC：sp_executesql 的语句和参数
        /// </summary>
        private void Rpc(TdsReader r, TdsWriter w)
        {
            // The procedure name or id is read and discarded, so every RPC runs as sp_executesql.
            // The first parameter is the statement, the second (the declaration list) is dropped,
            // and the rest become named values; the status byte of each parameter is skipped.
            int nameLength = r.UShort();
            if (nameLength == 0xFFFF) r.UShort(); else r.Unicode(nameLength);
            r.UShort();
            string sql = null;
            Dictionary<string, object> prms = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            int index = 0;
            while (!r.End)
            {
                string name = r.Unicode(r.Byte());
                r.Byte();
                object value = r.Value();
                if (index == 0) sql = (string)value;
                else if (index > 1) prms[name] = value;
                index++;
            }
            engine.Batch(sql, prms, w);
        }

        private void Transaction(TdsReader r, TdsWriter w)
        {
            int request = r.UShort();
            byte[] descriptor;
            // Only begin, commit and rollback act on the engine. Any other request type gets just
            // a DONE. The isolation level and transaction name that follow the request type are
            // never read.
            switch (request)
            {
                case 5:
                    descriptor = engine.Begin();
                    w.EnvChange(8, TdsWriter.BVarByte(descriptor), new byte[] { 0 });
                    break;
                case 7:
                    descriptor = engine.End(true);
                    w.EnvChange(9, new byte[] { 0 }, TdsWriter.BVarByte(descriptor));
                    break;
                case 8:
                    descriptor = engine.End(false);
                    w.EnvChange(10, new byte[] { 0 }, TdsWriter.BVarByte(descriptor));
                    break;
            }
            w.Done(0xFD, 0, 0, 0);
        }

        /// <summary>
        /// 读取一个完整的消息（直到 EOM 包），连接关闭时返回 null
        /// </summary>
        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream ms = new MemoryStream();
            type = 0;
            status = 0;
            byte[] header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadFully(header, 8)) return null;
                type = header[0];
                if (first) status = header[1];
                first = false;
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadFully(body, body.Length)) return null;
                ms.Write(body, 0, body.Length);
                if ((header[1] & 1) != 0) return ms.ToArray();
            }
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private void Send(byte[] data)
        {
            const int max = 4096 - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int n = Math.Min(max, data.Length - offset);
                byte[] packet = new byte[n + 8];
                packet[0] = 4;
                packet[1] = (byte)(offset + n >= data.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
        }
    }

    /// <summary>
    /// 读取客户端发来的数据（小端）
    /// </summary>
    class TdsReader
    {
        private readonly byte[] b;
        private int p;

        public TdsReader(byte[] b, int p)
        {
            this.b = b;
            this.p = p;
        }

        public bool End { get { return p >= b.Length; } }
        public byte Byte() { return b[p++]; }
        public int UShort() { p += 2; return BitConverter.ToUInt16(b, p - 2); }
        public int Int() { p += 4; return BitConverter.ToInt32(b, p - 4); }
        public long Long() { p += 8; return BitConverter.ToInt64(b, p - 8); }
        public byte[] Bytes(int n) { byte[] r = new byte[n]; Buffer.BlockCopy(b, p, r, 0, n); p += n; return r; }
        public string Unicode(int chars) { p += chars * 2; return Encoding.Unicode.GetString(b, p - chars * 2, chars * 2); }

        /// <summary>
        /// 读取 TYPE_INFO 与其后的值（RPC 参数）
        /// </summary>
        public object Value()
        {
            return Value(TypeInfo());
        }

        public TdsType TypeInfo()
        {
            TdsType t = new TdsType { Code = Byte() };
            switch (t.Code)
            {
                case 0x30: case 0x32: t.Length = 1; t.Fixed = true; break;
                case 0x34: t.Length = 2; t.Fixed = true; break;
                case 0x38: case 0x3B: t.Length = 4; t.Fixed = true; break;
                case 0x7F: case 0x3E: case 0x3D: t.Length = 8; t.Fixed = true; break;
                case 0x28: break;
                case 0x29: case 0x2A: case 0x2B: t.Scale = Byte(); break;
                case 0x6A: case 0x6C: t.Length = Byte(); t.Precision = Byte(); t.Scale = Byte(); break;
                case 0xA5: case 0xAD: t.Length = UShort(); break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.Length = UShort(); Bytes(5); break;
                case 0x22: t.Length = Int(); break;
                case 0x23: case 0x63: t.Length = Int(); Bytes(5); break;
                default: t.Length = Byte(); break;
            }
            return t;
        }

        public object Value(TdsType t)
        {
            int len;
            if (t.Fixed) len = t.Length;
            else if (t.Code == 0x22 || t.Code == 0x23 || t.Code == 0x63) len = Int();
            else if (t.Code >= 0xA0 && t.Length == 0xFFFF) return Plp(t);
            else if (t.Code >= 0xA0) len = UShort() == 0xFFFF ? -1 : BitConverter.ToUInt16(b, p - 2);
            else len = Byte();
            if (len < 0 || (len == 0 && !t.Fixed && t.Code < 0xA0)) return DBNull.Value;
            byte[] v = Bytes(len);
            return Decode(t, v);
        }

        private object Plp(TdsType t)
        {
            long total = Long();
            if (total == -1) return DBNull.Value;
            MemoryStream ms = new MemoryStream();
            int chunk;
            while ((chunk = Int()) != 0)
            {
                ms.Write(b, p, chunk);
                p += chunk;
            }
            return Decode(t, ms.ToArray());
        }

        private static object Decode(TdsType t, byte[] v)
        {
            switch (t.Code)
            {
                case 0x30: case 0x32: case 0x34: case 0x38: case 0x7F: case 0x26:
                    if (v.Length == 1) return t.Code == 0x32 ? (object)(v[0] != 0) : v[0];
                    if (v.Length == 2) return BitConverter.ToInt16(v, 0);
                    if (v.Length == 4) return BitConverter.ToInt32(v, 0);
                    return BitConverter.ToInt64(v, 0);
                case 0x68: return v[0] != 0;
                case 0x3B: case 0x3E: case 0x6D:
                    return v.Length == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                case 0x3D: case 0x6F:
                    if (v.Length == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2));
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(v, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                case 0x6A: case 0x6C:
                    decimal d = 0;
                    for (int i = v.Length - 1; i >= 1; i--) d = d * 256 + v[i];
                    for (int i = 0; i < t.Scale; i++) d /= 10;
                    return v[0] == 1 ? d : -d;
                case 0x28: return Date(v, 0);
                case 0x2A:
                    long time = 0;
                    for (int i = v.Length - 4; i >= 0; i--) time = time * 256 + v[i];
                    for (int i = t.Scale; i < 7; i++) time *= 10;
                    return Date(v, v.Length - 3).AddTicks(time);
                case 0x24: return new Guid(v);
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(v);
                case 0xA7: case 0xAF: case 0x23: return TdsWriter.Ansi.GetString(v);
                // Codes with no case here, such as 0x29 and 0x2B whose scale TypeInfo reads, come
                // back as raw byte arrays rather than as the typed values SQL Server would read
                // them as.
                default: return v;
            }
        }

        private static DateTime Date(byte[] v, int offset)
        {
            return new DateTime(1, 1, 1).AddDays(v[offset] | (v[offset + 1] << 8) | (v[offset + 2] << 16));
        }
    }

    /// <summary>
    /// TYPE_INFO
    /// </summary>
    class TdsType
    {
        public byte Code;
        public int Length;
        public byte Precision;
        public byte Scale;
        public bool Fixed;
    }

    /// <summary>
    /// 写服务器返回的令牌流（小端）
    /// </summary>
    class TdsWriter
    {
        /// <summary>
        /// 服务器排序规则：Chinese_PRC_CI_AS（LCID 0x0804，代码页 936）
        /// </summary>
        public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
        public static readonly Encoding Ansi = Encoding.GetEncoding(936);

        private readonly MemoryStream ms = new MemoryStream();

        public byte[] ToArray() { return ms.ToArray(); }
        public void Byte(byte v) { ms.WriteByte(v); }
        public void Bytes(byte[] v) { ms.Write(v, 0, v.Length); }
        public void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }

        public static byte[] BVarChar(string s)
        {
            byte[] text = Encoding.Unicode.GetBytes(s);
            byte[] r = new byte[text.Length + 1];
            r[0] = (byte)s.Length;
            Buffer.BlockCopy(text, 0, r, 1, text.Length);
            return r;
        }

        public static byte[] BVarByte(byte[] v)
        {
            byte[] r = new byte[v.Length + 1];
            r[0] = (byte)v.Length;
            Buffer.BlockCopy(v, 0, r, 1, v.Length);
            return r;
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(1 + newValue.Length + oldValue.Length);
            Byte(type);
            Bytes(newValue);
            Bytes(oldValue);
        }

        /// <summary>
        /// DONE(0xFD) / DONEPROC(0xFE) / DONEINPROC(0xFF)
        /// </summary>
        public void Done(byte token, int status, int curCmd, long rows)
        {
            Byte(token);
            UShort(status);
            UShort(curCmd);
            Long(rows);
        }

        public void Error(string message)
        {
            TdsWriter e = new TdsWriter();
            e.Int(50000);
            e.Byte(1);
            e.Byte(16);
            e.UShort(message.Length);
            e.Bytes(Encoding.Unicode.GetBytes(message));
            e.Bytes(BVarChar("SqlServerStub"));
            e.Byte(0);
            e.Int(1);
            byte[] body = e.ToArray();
            Byte(0xAA);
            UShort(body.Length);
            Bytes(body);
        }

        /// <summary>
        /// COLMETADATA 与 ROW
        /// </summary>
        public void Result(ResultSet rs)
        {
            Byte(0x81);
            UShort(rs.Columns.Count);
            foreach (Column c in rs.Columns)
            {
                Int(0);
                UShort(0x09);
                Byte(c.Type.Code);
                switch (c.Type.Code)
                {
                    case 0x6A: Byte(17); Byte(c.Type.Precision); Byte(c.Type.Scale); break;
                    case 0xE7: UShort(c.Type.Length); Bytes(Collation); break;
                    case 0xA5: UShort(c.Type.Length); break;
                    default: Byte((byte)c.Type.Length); break;
                }
                Bytes(BVarChar(c.Name));
            }
            foreach (object[] row in rs.Rows)
            {
                Byte(0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    Value(rs.Columns[i].Type, row[i]);
                }
            }
        }

        private void Value(TdsType t, object v)
        {
            if (t.Code == 0xE7 || t.Code == 0xA5)
            {
                byte[] data = v == null ? null : t.Code == 0xE7 ? Encoding.Unicode.GetBytes((string)v) : (byte[])v;
                if (t.Length != 0xFFFF)
                {
                    UShort(data == null ? 0xFFFF : data.Length);
                }
                else
                {
                    Long(data == null ? -1 : data.Length);
                    if (data == null) return;
                    if (data.Length > 0) Int(data.Length);
                    Bytes(data);
                    Int(0);
                    return;
                }
                if (data != null) Bytes(data);
                return;
            }
            if (v == null)
            {
                Byte(0);
                return;
            }
            switch (t.Code)
            {
                case 0x26:
                    Byte((byte)t.Length);
                    if (t.Length == 4) Int((int)v); else Long((long)v);
                    break;
                case 0x68: Byte(1); Byte((byte)((bool)v ? 1 : 0)); break;
                case 0x6D: Byte(8); Bytes(BitConverter.GetBytes((double)v)); break;
                case 0x6F:
                    DateTime dt = (DateTime)v;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    Byte(8);
                    Int((dt.Date - new DateTime(1900, 1, 1)).Days);
                    Int((int)ticks);
                    break;
                case 0x6A:
                    decimal d = (decimal)v;
                    decimal scaled = decimal.Truncate(Math.Round(Math.Abs(d), t.Scale) * Pow10(t.Scale));
                    int[] bits = decimal.GetBits(scaled);
                    Byte(17);
                    Byte((byte)(d < 0 ? 0 : 1));
                    Int(bits[0]); Int(bits[1]); Int(bits[2]); Int(0);
                    break;
            }
        }

        private static decimal Pow10(int n)
        {
            decimal r = 1;
            for (int i = 0; i < n; i++) r *= 10;
            return r;
        }
    }
}
