// Stand-in for SQL Server, which can't be had here: a small TDS 7.4 server on a loopback port that
// the project's unchanged System.Data.SqlClient talks to. Tables live in memory, made from the
// CREATE TABLE statements of a schema file (column types int, float, nvarchar(n), datetime).
// It answers the prelogin (no encryption), the one SQL login it was started with (any other is
// refused), SELECT [TOP (n)] * FROM, DELETE FROM, and SqlBulkCopy's first query, "insert bulk" and
// the bulk-load message. Anything else, or a missing table, gets an error. It prints each statement
// and each row it stores.
// Usage: SqlServer.exe <port> <user> <password> <schema file>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServer
{
    class Column
    {
        public string Name;
        public string Type;   // int, float, nvarchar or datetime
        public int Length;    // characters, for nvarchar

        public Column(string name, string type, int length)
        {
            Name = name;
            Type = type;
            Length = length;
        }
    }

    class Table
    {
        public string Name;
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    class Program
    {
        static readonly Dictionary<string, Table> Tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        internal static string User;
        internal static string Password;

        static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: SqlServer.exe <port> <user> <password> <schema file>");
                return;
            }
            User = args[1];
            Password = args[2];
            LoadSchema(File.ReadAllText(args[3]));

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Log("SQL Server stand-in listening on 127.0.0.1," + args[0] + " with tables: " + string.Join(", ", Tables.Keys));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }

        internal static void Log(string line)
        {
            lock (Tables)
                Console.WriteLine(line);
        }

        static void LoadSchema(string schema)
        {
            schema = Regex.Replace(schema, "--[^\n]*", "");
            foreach (string statement in schema.Split(';'))
            {
                Match m = Regex.Match(statement, @"^\s*CREATE\s+TABLE\s+([^\s(]+)\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (!m.Success)
                {
                    if (statement.Trim().Length > 0)
                        throw new FormatException("Not a CREATE TABLE statement: " + statement.Trim());
                    continue;
                }
                Table table = new Table { Name = UnquoteName(m.Groups[1].Value) };
                foreach (string definition in m.Groups[2].Value.Split(','))
                {
                    Match c = Regex.Match(definition, @"^\s*(\S+)\s+(int|float|datetime|nvarchar\s*\(\s*(\d+)\s*\))(\s+(NOT\s+)?NULL)?\s*$", RegexOptions.IgnoreCase);
                    if (!c.Success)
                        throw new FormatException("Unsupported column in " + table.Name + ": " + definition.Trim());
                    string type = c.Groups[3].Success ? "nvarchar" : c.Groups[2].Value.ToLowerInvariant();
                    // NOT NULL is accepted here but not kept on the column, so every column takes
                    // null values, whereas SQL Server rejects a null in a NOT NULL column.
                    table.Columns.Add(new Column(UnquoteName(c.Groups[1].Value), type, c.Groups[3].Success ? int.Parse(c.Groups[3].Value) : 0));
                }
                Tables[table.Name] = table;
            }
        }

        // "[dbo].[Sales]", "dbo.Sales" and "Sales" all name the table Sales.
        internal static string UnquoteName(string name)
        {
            // Any schema or database part before the last dot is dropped, so dbo.Sales and
            // other.Sales reach the same in-memory table, whereas SQL Server keeps the tables of
            // different schemas apart.
            string last = name.Trim().Split('.').Last();
            return last.StartsWith("[") ? last.Substring(1, last.Length - 2).Replace("]]", "]") : last;
        }

        internal static Table FindTable(string name)
        {
            Table table;
            if (!Tables.TryGetValue(UnquoteName(name), out table))
                throw new SqlError(208, "Invalid object name '" + name.Trim() + "'.");
            return table;
        }

        internal static string Format(object value)
        {
            if (value == null)
                return "NULL";
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    class SqlError : Exception
    {
        public int Number;

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    class Session
    {
        const byte Tabular = 0x04;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        readonly TcpClient client;
        readonly NetworkStream stream;
        string bulkTable;

        public Session(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = Receive(out type)) != null)
                {
                    TokenWriter reply = new TokenWriter();
                    try
                    {
                        if (type == 0x12)
                            reply.Bytes(PreLoginAnswer());
                        else if (type == 0x10 && !Login(message, reply))
                        {
                            Send(reply);
                            break;
                        }
                        else if (type == 0x01)
                            Batch(Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0), message.Length - BitConverter.ToInt32(message, 0)), reply);
                        else if (type == 0x07)
                            BulkLoad(message, reply);
                        else if (type == 0x06)
                            reply.Done(0x20, 0);
                        else if (type != 0x10)
                            throw new SqlError(50000, "The SQL Server stand-in does not support TDS message type " + type + ".");
                    }
                    catch (Exception exc)
                    {
                        SqlError error = exc as SqlError ?? new SqlError(50000, exc.Message);
                        Program.Log("  error " + error.Number + ": " + error.Message);
                        reply = new TokenWriter();
                        reply.Error(error.Number, 16, error.Message);
                        reply.Done(0x02, 0);
                    }
                    Send(reply);
                }
            }
            catch (IOException)
            {
            }
            client.Close();
        }

        static byte[] PreLoginAnswer()
        {
            // VERSION, ENCRYPTION (2: not supported), INSTOPT and MARS (off), then their values.
            return new byte[] {
                0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                11, 0, 0x0C, 0x38, 0, 0, 0x02, 0x00, 0x00 };
        }

        bool Login(byte[] login, TokenWriter reply)
        {
            string user = LoginField(login, 40, false);
            string password = LoginField(login, 44, true);
            // The database named in the login is only logged. Any name is accepted, whereas SQL
            // Server refuses a login to a database it cannot open.
            string database = LoginField(login, 68, false);
            if (user != Program.User || password != Program.Password)
            {
                Program.Log("Login refused for user '" + user + "'");
                reply.Error(18456, 14, "Login failed for user '" + user + "'.");
                reply.Done(0x02, 0);
                return false;
            }
            Program.Log("Login of user '" + user + "' to database '" + database + "'");
            // Only LOGINACK and DONE are sent. SQL Server also sends environment changes such as
            // the database and packet size, so the client keeps its own values, and replies here
            // always use 4096-byte packets.
            reply.LoginAck();
            reply.Done(0, 0);
            return true;
        }

        // A LOGIN7 field: offset and length in characters at the given place; the password's
        // bytes are XORed with 0xA5 and have their nibbles swapped, as TDS prescribes.
        static string LoginField(byte[] login, int at, bool password)
        {
            int offset = BitConverter.ToUInt16(login, at);
            int length = BitConverter.ToUInt16(login, at + 2) * 2;
            byte[] text = new byte[length];
            Array.Copy(login, offset, text, 0, length);
            if (password)
                for (int i = 0; i < length; i++)
                {
                    int b = text[i] ^ 0xA5;
                    text[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                }
            return Encoding.Unicode.GetString(text);
        }

        void Batch(string sql, TokenWriter reply)
        {
            Program.Log("> " + sql.Trim());
            const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            Match m;
            // A WHERE or ORDER BY clause becomes part of the captured table name, so the lookup
            // normally fails with error 208 instead of filtering rows. The DELETE pattern below
            // behaves the same way.
            if ((m = Regex.Match(sql, @"^\s*SELECT\s+(?:TOP\s*\(?\s*(\d+)\s*\)?\s+)?\*\s+FROM\s+(.+?)\s*;?\s*$", Options)).Success)
            {
                Table table = Program.FindTable(m.Groups[2].Value);
                lock (table)
                {
                    List<object[]> rows = table.Rows.Take(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : int.MaxValue).ToList();
                    reply.ColMetadata(table.Columns);
                    foreach (object[] row in rows)
                        reply.Row(table.Columns, row);
                    reply.Done(0x10, rows.Count);
                }
            }
            else if ((m = Regex.Match(sql, @"^\s*DELETE\s+(?:FROM\s+)?(.+?)\s*;?\s*$", Options)).Success)
            {
                Table table = Program.FindTable(m.Groups[1].Value);
                lock (table)
                {
                    int count = table.Rows.Count;
                    table.Rows.Clear();
                    Program.Log("  " + count + " row(s) deleted from " + table.Name);
                    reply.Done(0x10, count);
                }
            }
            else if ((m = Regex.Match(sql, @"^\s*select @@trancount; SET FMTONLY ON select \* from (.+?) SET FMTONLY OFF", Options)).Success)
            {
                // SqlBulkCopy's first query: the transaction count, the table's columns, and the
                // columns' collations.
                Table table = Program.FindTable(m.Groups[1].Value);
                reply.ColMetadata(new List<Column> { new Column("", "int", 0) });
                // @@trancount is always answered as 0, even inside a transaction the client has
                // begun, unlike SQL Server, which returns the real count.
                reply.Row(new List<Column> { new Column("", "int", 0) }, new object[] { 0 });
                reply.Done(0x11, 1);
                reply.ColMetadata(table.Columns);
                reply.Done(0x01, 0);
                List<Column> collations = new List<Column> {
                    new Column("colid", "int", 0), new Column("name", "nvarchar", 128),
                    new Column("tds_collation", "nvarchar", 128), new Column("collation_name", "nvarchar", 128) };
                reply.ColMetadata(collations);
                for (int i = 0; i < table.Columns.Count; i++)
                    reply.Row(collations, new object[] { i + 1, table.Columns[i].Name, null,
                        table.Columns[i].Type == "nvarchar" ? "SQL_Latin1_General_CP1_CI_AS" : null });
                reply.Done(0x10, table.Columns.Count);
            }
            else if ((m = Regex.Match(sql, @"^\s*insert bulk (.+?) \(", Options)).Success)
            {
                // The column list and any options after the table name are ignored here, whereas
                // SQL Server applies them to the load.
                bulkTable = Program.FindTable(m.Groups[1].Value).Name;
                reply.Done(0, 0);
            }
            else
                throw new SqlError(50000, "The SQL Server stand-in does not support this statement: " + sql.Trim());
        }

        // The bulk-load message: COLMETADATA, ROW tokens, DONE. Values go to the columns of the
        // same name.
        void BulkLoad(byte[] message, TokenWriter reply)
        {
            if (bulkTable == null)
                throw new SqlError(4804, "A bulk load was sent without an insert bulk statement.");
            Table table = Program.FindTable(bulkTable);
            bulkTable = null;
            BinaryReader reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            List<byte> types = new List<byte>();
            List<int> targets = new List<int>();
            int count = 0;
            lock (table)
            {
                for (byte token = reader.ReadByte(); token != 0xFD; token = reader.ReadByte())
                {
                    if (token == 0x81)
                    {
                        int columns = reader.ReadUInt16();
                        for (int i = 0; i < columns; i++)
                        {
                            reader.ReadBytes(6);   // user type and flags
                            byte type = reader.ReadByte();
                            if (type == 0xE7)
                                reader.ReadBytes(7);   // maximum length and collation
                            else if (type == 0x26 || type == 0x6D || type == 0x6F)
                                reader.ReadByte();
                            else
                                throw new SqlError(4816, "The SQL Server stand-in does not support column type 0x" + type.ToString("X2") + ".");
                            string name = new string(reader.ReadChars(reader.ReadByte()));
                            types.Add(type);
                            // A column the table lacks gets index -1, and its values are dropped
                            // when rows are read. SQL Server would reject such a column in the
                            // insert bulk statement.
                            targets.Add(table.Columns.FindIndex(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)));
                        }
                    }
                    else if (token == 0xD1)
                    {
                        object[] row = new object[table.Columns.Count];
                        for (int i = 0; i < types.Count; i++)
                        {
                            object value = ReadValue(reader, types[i]);
                            if (targets[i] >= 0)
                                row[targets[i]] = value;
                        }
                        // Values are stored as sent, with no check against the column's nvarchar
                        // length. SQL Server rejects a bulk-loaded value that is longer than its
                        // column.
                        table.Rows.Add(row);
                        count++;
                        Program.Log("  + " + table.Name + ": " + string.Join(" | ", row.Select(Program.Format)));
                    }
                    else
                        throw new SqlError(4815, "Unexpected token 0x" + token.ToString("X2") + " in the bulk load.");
                }
            }
            Program.Log("  " + count + " row(s) stored in " + table.Name);
            reply.Done(0x10, count);
        }

        static object ReadValue(BinaryReader reader, byte type)
        {
            if (type == 0xE7)
            {
                int bytes = reader.ReadUInt16();
                return bytes == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(bytes));
            }
            int length = reader.ReadByte();
            if (length == 0)
                return null;
            if (type == 0x26)
                return reader.ReadInt32();
            if (type == 0x6D)
                return reader.ReadDouble();
            int days = reader.ReadInt32();
            return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(reader.ReadUInt32() * 10 / 3.0);
        }

        // A message: packets of an 8-byte header and data, up to the one marked end of message.
        byte[] Receive(out byte type)
        {
            type = 0;
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (!ReadFully(header, 8))
                    return null;
                type = header[0];
                byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(data, data.Length))
                    return null;
                message.Write(data, 0, data.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        bool ReadFully(byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return false;
            return true;
        }

        void Send(TokenWriter reply)
        {
            byte[] data = reply.ToArray();
            const int Room = 4096 - 8;
            byte packet = 1;
            for (int at = 0; at < data.Length || at == 0; at += Room)
            {
                int length = Math.Min(Room, data.Length - at);
                byte[] header = { Tabular, (byte)(at + length >= data.Length ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(data, at, length);
                if (data.Length == 0)
                    break;
            }
        }

        class TokenWriter
        {
            readonly MemoryStream buffer = new MemoryStream();
            readonly BinaryWriter writer;

            public TokenWriter()
            {
                writer = new BinaryWriter(buffer, Encoding.Unicode);
            }

            public byte[] ToArray()
            {
                writer.Flush();
                return buffer.ToArray();
            }

            public void Bytes(byte[] bytes)
            {
                writer.Write(bytes);
            }

            void BVarChar(string text)
            {
                writer.Write((byte)text.Length);
                writer.Write(Encoding.Unicode.GetBytes(text));
            }

            void UsVarChar(string text)
            {
                writer.Write((ushort)text.Length);
                writer.Write(Encoding.Unicode.GetBytes(text));
            }

            public void LoginAck()
            {
                const string Name = "SQL Server stand-in";
                writer.Write((byte)0xAD);
                writer.Write((ushort)(1 + 4 + 1 + Name.Length * 2 + 4));
                writer.Write((byte)1);
                writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });   // TDS 7.4
                BVarChar(Name);
                writer.Write(new byte[] { 11, 0, 0x0C, 0x38 });
            }

            public void Error(int number, byte severity, string message)
            {
                const string Server = "SQL Server stand-in";
                writer.Write((byte)0xAA);
                writer.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + Server.Length * 2 + 1 + 4));
                writer.Write(number);
                writer.Write((byte)1);
                writer.Write(severity);
                UsVarChar(message);
                BVarChar(Server);
                BVarChar("");
                writer.Write(1);
            }

            public void Done(ushort status, long count)
            {
                writer.Write((byte)0xFD);
                writer.Write(status);
                writer.Write((ushort)0);
                writer.Write(count);
            }

            public void ColMetadata(List<Column> columns)
            {
                writer.Write((byte)0x81);
                writer.Write((ushort)columns.Count);
                foreach (Column column in columns)
                {
                    writer.Write(0);                 // user type
                    writer.Write((ushort)0x0009);    // nullable, updatable
                    if (column.Type == "nvarchar")
                    {
                        writer.Write((byte)0xE7);
                        writer.Write((ushort)(column.Length * 2));
                        writer.Write(Collation);
                    }
                    else
                    {
                        writer.Write(column.Type == "int" ? (byte)0x26 : column.Type == "float" ? (byte)0x6D : (byte)0x6F);
                        writer.Write((byte)(column.Type == "int" ? 4 : 8));
                    }
                    BVarChar(column.Name);
                }
            }

            public void Row(List<Column> columns, object[] values)
            {
                writer.Write((byte)0xD1);
                for (int i = 0; i < columns.Count; i++)
                {
                    object value = values[i];
                    if (columns[i].Type == "nvarchar")
                    {
                        if (value == null)
                            writer.Write((ushort)0xFFFF);
                        else
                        {
                            byte[] text = Encoding.Unicode.GetBytes((string)value);
                            writer.Write((ushort)text.Length);
                            writer.Write(text);
                        }
                    }
                    else if (value == null)
                        writer.Write((byte)0);
                    else if (columns[i].Type == "int")
                    {
                        writer.Write((byte)4);
                        writer.Write((int)value);
                    }
                    else if (columns[i].Type == "float")
                    {
                        writer.Write((byte)8);
                        writer.Write((double)value);
                    }
                    else
                    {
                        DateTime time = (DateTime)value;
                        writer.Write((byte)8);
                        writer.Write((time.Date - new DateTime(1900, 1, 1)).Days);
                        writer.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                    }
                }
            }
        }
    }
}
