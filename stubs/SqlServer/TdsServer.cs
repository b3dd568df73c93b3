// Stand-in for Microsoft SQL Server, which cannot run on these machines. It speaks the part of
// TDS 7.4 (MS-TDS) that System.Data.SqlClient uses for DataBase.SqlServer, on 127.0.0.1 only,
// and hands every statement to SQLite through Mono.Data.Sqlite, one SQLite connection per client.
// Start: mono SqlServerStub.exe PORT DATABASE-FILE [SCRIPT.sql]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Mono.Data.Sqlite;

namespace SqlServerStub
{
    public class TdsServer
    {
        // Latin1_General_CI_AS: LCID 0x0409 (code page 1252), no SQL sort id
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x00 };
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        private TcpClient client;
        private NetworkStream stream;
        private SqliteConnection db;
        private MemoryStream answer = new MemoryStream();
        private BinaryWriter writer;
        private byte[] message;             // the request being read
        private int pos;
        private long transactions;          // the last transaction descriptor handed out

        public static void Main(string[] args)
        {
            Start(Convert.ToInt32(args[0]), args[1], args.Length > 2 ? args[2] : null);
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs the script, if any, on the database file, then serves clients on background threads.
        /// </summary>
        public static void Start(int port, string file, string script)
        {
            string connectionString = "Data Source=" + file;
            if (script != null)
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();
                    new SqliteCommand(File.ReadAllText(script), conn).ExecuteNonQuery();
                }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TdsServer server = new TdsServer(listener.AcceptTcpClient(), connectionString);
                    new Thread(server.Serve) { IsBackground = true }.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        private TdsServer(TcpClient client, string connectionString)
        {
            this.client = client;
            stream = client.GetStream();
            db = new SqliteConnection(connectionString);
            writer = new BinaryWriter(answer);
        }

        private void Serve()
        {
            using (client)
            using (db)
            {
                try
                {
                    db.Open();
                    for (int type; (type = ReadMessage()) >= 0; Send())
                    {
                        pos = 0;
                        try
                        {
                            // Any other message type, such as the attention a client sends to
                            // cancel a request, falls through and gets an empty reply, whereas SQL
                            // Server answers an attention with a DONE token that has its attention
                            // bit set.
                            switch (type)
                            {
                                case 0x12: PreLogin(); break;
                                case 0x10: Login(); break;
                                case 0x01: Batch(); break;
                                case 0x03: Rpc(); break;
                                case 0x0E: TransactionRequest(); break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error replaces what was written of the answer, so SqlClient throws SqlException
                            answer.SetLength(0);
                            Error(ex.Message);
                            Done(0xFD, 0x02, 0);
                        }
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        #region Packets
        /// <summary>
        /// Reads one message, which may span packets; gives its type, or -1 when the client has gone.
        /// </summary>
        private int ReadMessage()
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (!ReadFully(header))
                {
                    return -1;
                }
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(data))
                {
                    return -1;
                }
                body.Write(data, 0, data.Length);
            }
            while ((header[1] & 0x01) == 0);
            message = body.ToArray();
            return header[0];
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the answer written so far as packets of type 0x04, 4096 bytes at most each.
        /// </summary>
        private void Send()
        {
            byte[] data = answer.ToArray();
            answer.SetLength(0);
            int offset = 0;
            byte id = 1;
            do
            {
                int size = Math.Min(4096 - 8, data.Length - offset);
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size == data.Length ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = id++;
                Buffer.BlockCopy(data, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            }
            while (offset < data.Length);
        }
        #endregion

        #region Requests
        private void PreLogin()
        {
            // VERSION at offset 11 (6 bytes), ENCRYPTION at offset 17: 0x02, not supported, so no TLS
            writer.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 12, 0, 0, 0, 0, 0, 0x02 });
        }

        /// <summary>
        /// The login packet is never read, so any user name and password are accepted and no
        /// database is selected, whereas SQL Server checks the credentials and refuses a bad login.
        /// </summary>
        private void Login()
        {
            // LOGINACK: interface 1, TDS 7.4, program name and version; then the collation
            Token(0xAD, w =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarchar(w, "SQL Server stand-in");
                w.Write(new byte[] { 12, 0, 0, 0 });
            });
            Token(0xE3, w =>
            {
                w.Write((byte)7);
                // The collation reported is case-insensitive, but comparisons are made by SQLite,
                // whose default collation is case-sensitive, so 'a' = 'A' is false here where SQL
                // Server with this collation finds it true.
                BVarbyte(w, Collation);
                BVarbyte(w, new byte[0]);
            });
            Done(0xFD, 0, 0);
        }

        private void Batch()
        {
            pos = ReadInt32();   // past ALL_HEADERS
            // The text goes to SQLite unchanged, so T-SQL that SQLite lacks, such as SELECT TOP,
            // fails here, and SQLite syntax that SQL Server would reject runs.
            Run(new SqliteCommand(Encoding.Unicode.GetString(message, pos, message.Length - pos), db), 0xFD);
            Done(0xFD, 0, 0);
        }

        /// <summary>
        /// sp_executesql: the statement, its declarations, then each parameter, bound by name.
        /// </summary>
        private void Rpc()
        {
            pos = ReadInt32();
            int nameLength = ReadUInt16();
            // The procedure name or id is skipped unread, so every RPC runs as sp_executesql,
            // whereas SQL Server runs whichever procedure the request names.
            pos += (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;   // procedure id or name, option flags
            SqliteCommand command = new SqliteCommand(db);
            for (int i = 0; pos < message.Length; i++)
            {
                string name = Encoding.Unicode.GetString(message, pos + 1, message[pos] * 2);
                pos += 2 + message[pos] * 2;   // name, status flags
                object value = ReadValue();
                if (i == 0)
                {
                    command.CommandText = (string)value;
                }
                else if (i > 1)
                {
                    command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                }
            }
            Run(command, 0xFF);
            writer.Write((byte)0x79);   // RETURNSTATUS 0
            writer.Write(0);
            Done(0xFE, 0, 0);
        }

        /// <summary>
        /// Begin (5), commit (7) or rollback (8) of the connection's one transaction.
        /// </summary>
        private void TransactionRequest()
        {
            pos = ReadInt32();
            int request = ReadUInt16();
            // Every request other than begin (5) and commit (7) runs ROLLBACK, and the isolation
            // level sent with a begin is not read, whereas SQL Server applies that isolation level
            // to the transaction.
            new SqliteCommand(request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : "ROLLBACK", db).ExecuteNonQuery();
            byte[] descriptor = BitConverter.GetBytes(request == 5 ? ++transactions : transactions);
            // ENVCHANGE 8 gives the new descriptor; 9 and 10 give it back as the old value
            Token(0xE3, w =>
            {
                w.Write((byte)(request == 5 ? 8 : request == 7 ? 9 : 10));
                BVarbyte(w, request == 5 ? descriptor : new byte[0]);
                BVarbyte(w, request == 5 ? new byte[0] : descriptor);
            });
            Done(0xFD, 0, 0);
        }
        #endregion

        #region Results
        /// <summary>
        /// Runs the statements and writes each result set, or the affected-row count, closed by doneToken.
        /// </summary>
        private void Run(SqliteCommand command, byte doneToken)
        {
            using (command)
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                bool results = false;
                do
                {
                    if (reader.FieldCount > 0)
                    {
                        Done(doneToken, 0x11, WriteResult(reader));
                        results = true;
                    }
                }
                while (reader.NextResult());
                if (!results)
                {
                    Done(doneToken, 0x11, Math.Max(0, reader.RecordsAffected));
                }
            }
        }

        /// <summary>
        /// Writes COLMETADATA and a ROW for each row, with the types SQL Server would give; gives the row count.
        /// </summary>
        private int WriteResult(SqliteDataReader reader)
        {
            int count = reader.FieldCount;
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[count];
                reader.GetValues(row);
                rows.Add(row);
            }
            byte[] types = new byte[count];
            byte[] sizes = new byte[count];     // INTN length or DECIMALN scale
            bool[] max = new bool[count];       // (max) columns go as PLP
            writer.Write((byte)0x81);
            writer.Write((ushort)count);
            for (int i = 0; i < count; i++)
            {
                int column = i;
                List<object> values = rows.ConvertAll(r => r[column]).FindAll(v => v != DBNull.Value);
                // Column types come from the first non-null value, or from SQLite when there is
                // none, not from the declared type as SQL Server reports them; an nvarchar(50)
                // column, for one, is described as 8000 bytes long.
                Type type = values.Count > 0 ? values[0].GetType() : reader.GetFieldType(i);
                writer.Write(0);                // user type
                // Every column is described as nullable, whereas SQL Server marks a NOT NULL
                // column as not nullable.
                writer.Write((ushort)0x0001);   // nullable
                if (type == typeof(long) || type == typeof(int) || type == typeof(short) || type == typeof(byte))
                {
                    bool big = (reader.GetDataTypeName(i) ?? "").ToLower().Contains("bigint")
                        || values.Exists(v => Convert.ToInt64(v) != (int)Convert.ToInt64(v));
                    types[i] = 0x26;
                    sizes[i] = (byte)(big ? 8 : 4);
                    writer.Write(types[i]);
                    writer.Write(sizes[i]);
                }
                else if (type == typeof(double) || type == typeof(float))
                {
                    types[i] = 0x6D;
                    writer.Write(new byte[] { types[i], 8 });
                }
                else if (type == typeof(decimal))
                {
                    types[i] = 0x6A;
                    values.ForEach(v => sizes[column] = Math.Max(sizes[column], (byte)(decimal.GetBits((decimal)v)[3] >> 16)));
                    writer.Write(new byte[] { types[i], 17, 38, sizes[i] });
                }
                else if (type == typeof(DateTime))
                {
                    types[i] = 0x6F;
                    writer.Write(new byte[] { types[i], 8 });
                }
                else if (type == typeof(bool))
                {
                    types[i] = 0x68;
                    writer.Write(new byte[] { types[i], 1 });
                }
                else
                {
                    // text as NVARCHAR, a blob as VARBINARY; (max) when a value is over 8000 bytes
                    types[i] = (byte)(type == typeof(byte[]) ? 0xA5 : 0xE7);
                    max[i] = values.Exists(v => Bytes(types[column], v).Length > 8000);
                    writer.Write(types[i]);
                    writer.Write((ushort)(max[i] ? 0xFFFF : 8000));
                    if (types[i] == 0xE7)
                    {
                        writer.Write(Collation);
                    }
                }
                BVarchar(writer, reader.GetName(i));
            }
            foreach (object[] row in rows)
            {
                writer.Write((byte)0xD1);
                for (int i = 0; i < count; i++)
                {
                    WriteValue(types[i], sizes[i], max[i], row[i]);
                }
            }
            return rows.Count;
        }

        private void WriteValue(byte type, byte size, bool max, object value)
        {
            if (value == DBNull.Value)
            {
                if (max)
                {
                    writer.Write(ulong.MaxValue);
                }
                else if (type == 0xE7 || type == 0xA5)
                {
                    writer.Write((ushort)0xFFFF);
                }
                else
                {
                    writer.Write((byte)0);
                }
                return;
            }
            switch (type)
            {
                case 0x26:
                    writer.Write(size);
                    if (size == 4)
                    {
                        writer.Write(Convert.ToInt32(value));
                    }
                    else
                    {
                        writer.Write(Convert.ToInt64(value));
                    }
                    break;
                case 0x6D:
                    writer.Write((byte)8);
                    writer.Write(Convert.ToDouble(value));
                    break;
                case 0x6A:
                    // adding a zero of the column's scale gives the value that scale
                    int[] bits = decimal.GetBits(Convert.ToDecimal(value) + new decimal(0, 0, 0, false, size));
                    writer.Write((byte)17);
                    writer.Write((byte)(bits[3] < 0 ? 0 : 1));
                    writer.Write(bits[0]);
                    writer.Write(bits[1]);
                    writer.Write(bits[2]);
                    writer.Write(0);
                    break;
                case 0x6F:
                    // days since 1900-01-01 and three-hundredths of a second since midnight
                    DateTime date = Convert.ToDateTime(value);
                    writer.Write((byte)8);
                    writer.Write((date.Date - Epoch).Days);
                    writer.Write((uint)Math.Round(date.TimeOfDay.Ticks * 3 / 100000.0));
                    break;
                case 0x68:
                    writer.Write((byte)1);
                    writer.Write(Convert.ToBoolean(value));
                    break;
                default:
                    byte[] data = Bytes(type, value);
                    if (max)
                    {
                        writer.Write((ulong)data.Length);
                        if (data.Length > 0)
                        {
                            writer.Write(data.Length);
                            writer.Write(data);
                        }
                        writer.Write(0);
                    }
                    else
                    {
                        writer.Write((ushort)data.Length);
                        writer.Write(data);
                    }
                    break;
            }
        }

        private static byte[] Bytes(byte type, object value)
        {
            return type == 0xA5 ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private void Done(byte token, ushort status, long count)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(count);
        }

        private void Error(string text)
        {
            Token(0xAA, w =>
            {
                w.Write(50000);     // number
                w.Write((byte)1);   // state
                w.Write((byte)16);  // class: SqlClient throws
                w.Write((ushort)text.Length);
                w.Write(Encoding.Unicode.GetBytes(text));
                BVarchar(w, "stand-in");
                BVarchar(w, "");
                w.Write(1);         // line
            });
        }

        /// <summary>
        /// Writes a token whose body follows its USHORT length.
        /// </summary>
        private void Token(byte token, Action<BinaryWriter> body)
        {
            MemoryStream buffer = new MemoryStream();
            body(new BinaryWriter(buffer));
            writer.Write(token);
            writer.Write((ushort)buffer.Length);
            writer.Write(buffer.ToArray());
        }

        private static void BVarchar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        private static void BVarbyte(BinaryWriter w, byte[] data)
        {
            w.Write((byte)data.Length);
            w.Write(data);
        }
        #endregion

        #region Parameters
        /// <summary>
        /// Reads a parameter's TYPE_INFO and value; null for NULL.
        /// </summary>
        private object ReadValue()
        {
            byte type = message[pos++];
            byte scale = 0;
            Encoding encoding = Encoding.Unicode;
            byte[] data;
            if (type == 0xE7 || type == 0xEF || type == 0xA7 || type == 0xAF || type == 0xA5)
            {
                bool max = ReadUInt16() == 0xFFFF;
                if (type == 0xA7 || type == 0xAF)
                {
                    // varchar bytes are in the ANSI code page of the collation's LCID
                    encoding = Encoding.GetEncoding(new CultureInfo(BitConverter.ToInt32(message, pos) & 0xFFFFF).TextInfo.ANSICodePage);
                }
                pos += type == 0xA5 ? 0 : 5;   // collation
                int length = max ? 0 : ReadUInt16();
                data = max ? ReadPlp() : length == 0xFFFF ? null : Read(length);
            }
            else
            {
                pos += type == 0x28 ? 0 : 1;   // DATEN alone has no length in its TYPE_INFO
                if (type == 0x6A || type == 0x6C)
                {
                    scale = message[pos + 1];
                    pos += 2;
                }
                int length = message[pos++];
                data = length == 0 ? null : Read(length);
            }
            if (data == null)
            {
                return null;
            }
            switch (type)
            {
                case 0x26:
                    return data.Length == 1 ? data[0] : data.Length == 2 ? BitConverter.ToInt16(data, 0)
                        : data.Length == 4 ? BitConverter.ToInt32(data, 0) : (object)BitConverter.ToInt64(data, 0);
                case 0x68:
                    return data[0] != 0;
                case 0x6D:
                    return data.Length == 4 ? BitConverter.ToSingle(data, 0) : (object)BitConverter.ToDouble(data, 0);
                case 0x6A:
                case 0x6C:
                    // a sign byte (1 is positive), then the unscaled value in up to 16 bytes
                    byte[] magnitude = new byte[16];
                    Buffer.BlockCopy(data, 1, magnitude, 0, data.Length - 1);
                    return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), data[0] == 0, scale);
                case 0x6E:
                    // money is the value times 10000, its high DWORD first
                    return (data.Length == 4 ? BitConverter.ToInt32(data, 0) : (long)BitConverter.ToInt32(data, 0) << 32 | BitConverter.ToUInt32(data, 4)) / 10000m;
                case 0x6F:
                    return data.Length == 4 ? Epoch.AddDays(BitConverter.ToUInt16(data, 0)).AddMinutes(BitConverter.ToUInt16(data, 2))
                        : Epoch.AddDays(BitConverter.ToInt32(data, 0)).AddTicks(BitConverter.ToUInt32(data, 4) * 100000L / 3);
                case 0x28:
                    return new DateTime(1, 1, 1).AddDays(data[0] | data[1] << 8 | data[2] << 16);
                case 0x24:
                    return new Guid(data);
                case 0xA5:
                    return data;
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                    return encoding.GetString(data);
            }
            throw new NotSupportedException("TDS type 0x" + type.ToString("X2") + " is not supported by the stand-in");
        }

        /// <summary>
        /// Reads a (max) value sent as PLP chunks; null for NULL.
        /// </summary>
        private byte[] ReadPlp()
        {
            bool isNull = BitConverter.ToUInt64(message, pos) == ulong.MaxValue;
            pos += 8;
            if (isNull)
            {
                return null;
            }
            MemoryStream data = new MemoryStream();
            for (int length; (length = ReadInt32()) > 0; )
            {
                data.Write(Read(length), 0, length);
            }
            return data.ToArray();
        }

        private byte[] Read(int length)
        {
            byte[] data = new byte[length];
            Buffer.BlockCopy(message, pos, data, 0, length);
            pos += length;
            return data;
        }

        private int ReadUInt16()
        {
            pos += 2;
            return BitConverter.ToUInt16(message, pos - 2);
        }

        private int ReadInt32()
        {
            pos += 4;
            return BitConverter.ToInt32(message, pos - 4);
        }
        #endregion
    }
}
