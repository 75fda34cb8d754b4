// Stand-in for Microsoft SQL Server, which cannot run here: a small TDS listener on 127.0.0.1 that
// accepts the login of .NET's SqlConnection without encryption and runs each SQL batch on a
// PostgreSQL database, sending back the rows and the errors.
//   mono SqlServerStandIn.exe PORT "Npgsql connection string"
// SQL Server's INFORMATION_SCHEMA views list only the database's own objects, so the stand-in makes
// views of that kind in the schema mssql_information_schema and points INFORMATION_SCHEMA there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

namespace SqlServerStandIn
{
    public static class Program
    {
        private const string Views = @"CREATE SCHEMA IF NOT EXISTS mssql_information_schema;
CREATE OR REPLACE VIEW mssql_information_schema.tables AS SELECT * FROM information_schema.tables WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'mssql_information_schema');
CREATE OR REPLACE VIEW mssql_information_schema.columns AS SELECT * FROM information_schema.columns WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'mssql_information_schema');
CREATE OR REPLACE VIEW mssql_information_schema.table_constraints AS SELECT * FROM information_schema.table_constraints WHERE table_schema NOT IN ('pg_catalog', 'information_schema');
CREATE OR REPLACE VIEW mssql_information_schema.key_column_usage AS SELECT * FROM information_schema.key_column_usage WHERE table_schema NOT IN ('pg_catalog', 'information_schema');";

        private const int PacketSize = 4096;

        public static void Main(string[] args)
        {
            string connectionString = args[1];
            using (NpgsqlConnection pg = new NpgsqlConnection(connectionString))
            {
                pg.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(Views, pg))
                    cmd.ExecuteNonQuery();
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, connectionString)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, string connectionString)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (NpgsqlConnection pg = new NpgsqlConnection(connectionString))
            {
                try
                {
                    int type;
                    byte[] message;
                    while ((message = Read(stream, out type)) != null)
                    {
                        // Request types other than the four handled here, such as remote procedure
                        // calls, get only an error, whereas SQL Server would serve them.
                        if (type == 0x12)
                            Send(stream, PreLogin());
                        else if (type == 0x10)
                        {
                            // The database named in the login is only echoed back, and every query
                            // still runs on the PostgreSQL database of the connection string,
                            // whereas SQL Server would make the named database current.
                            pg.Open();
                            Send(stream, LoginAck(message, pg.Database));
                        }
                        else if (type == 0x01)
                        {
                            int headers = BitConverter.ToInt32(message, 0);
                            Send(stream, Run(pg, Encoding.Unicode.GetString(message, headers, message.Length - headers)));
                        }
                        else if (type == 0x06)
                            Send(stream, Done(0x0020, 0, 0));
                        else
                            Send(stream, Error("request type " + type + " is not supported", Done(0x0002, 0, 0)));
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>One message, put together from its packets; null when the client has gone.</summary>
        private static byte[] Read(Stream stream, out int type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8))
                    return null;
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, body, body.Length))
                    return null;
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return false;
            return true;
        }

        /// <summary>Sends a reply as tabular-result packets.</summary>
        private static void Send(Stream stream, byte[] data)
        {
            int offset = 0, id = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)id++, 0 }, 0, 8);
                stream.Write(data, offset, length);
                offset += length;
            }
            while (offset < data.Length);
            stream.Flush();
        }

        /// <summary>Version 15.0, encryption not supported, no instance, no MARS.</summary>
        private static byte[] PreLogin()
        {
            return new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                15, 0, 0x07, 0xD0, 0, 0, 0x02, 0, 0 };
        }

        /// <summary>Accepts any login: the database it names, or PostgreSQL's, becomes the current one.</summary>
        private static byte[] LoginAck(byte[] login, string pgDatabase)
        {
            string database = LoginString(login, 68);
            if (database.Length == 0)
                database = pgDatabase;
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.Unicode);
            EnvChange(w, 1, database, "master");
            // The packet size is always reported as 4096 whatever size the login asks for, whereas
            // SQL Server adopts the size the client requests.
            EnvChange(w, 4, PacketSize.ToString(CultureInfo.InvariantCulture), "4096");
            byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { login[7], login[6], login[5], login[4] });
            w.Write((byte)(name.Length / 2));
            w.Write(name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            w.Write(Done(0, 0, 0));
            return ms.ToArray();
        }

        /// <summary>A string of LOGIN7 whose offset and length stand at the given place.</summary>
        private static string LoginString(byte[] login, int place)
        {
            return Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, place), BitConverter.ToUInt16(login, place + 2) * 2);
        }

        private static void EnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + (newValue.Length + oldValue.Length) * 2));
            w.Write(type);
            w.Write((byte)newValue.Length);
            w.Write(Encoding.Unicode.GetBytes(newValue));
            w.Write((byte)oldValue.Length);
            w.Write(Encoding.Unicode.GetBytes(oldValue));
        }

        private static byte[] Done(ushort status, ushort command, long rows)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
            return ms.ToArray();
        }

        private static byte[] Error(string message, byte[] done)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            byte[] text = Encoding.Unicode.GetBytes(message), server = Encoding.Unicode.GetBytes("StandIn");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4));
            // Every error goes out with the same fixed number, state and severity whatever its
            // cause, unlike SQL Server, whose errors carry their own number and severity.
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)(text.Length / 2));
            w.Write(text);
            w.Write((byte)(server.Length / 2));
            w.Write(server);
            w.Write((byte)0);
            w.Write(1);
            w.Write(done);
            return ms.ToArray();
        }

        /// <summary>Runs the batch: every result set as column metadata and rows, then its DONE.</summary>
        private static byte[] Run(NpgsqlConnection pg, string sql)
        {
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\s*\.", "mssql_information_schema.", RegexOptions.IgnoreCase);
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            try
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, pg))
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                        {
                            w.Write(Done(0x0011, 0, Math.Max(reader.RecordsAffected, 0)));
                            continue;
                        }
                        Type[] types = WriteColumns(w, reader);
                        long rows = 0;
                        for (; reader.Read(); rows++)
                        {
                            w.Write((byte)0xD1);
                            for (int i = 0; i < types.Length; i++)
                                WriteValue(w, types[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
                        }
                        w.Write(Done(0x0011, 0xC1, rows));
                    }
                    while (reader.NextResult());
                }
            }
            catch (NpgsqlException ex)
            {
                return Error(ex.Message, Done(0x0002, 0, 0));
            }
            w.Write(Done(0, 0, 0));
            return ms.ToArray();
        }

        /// <summary>Integers and booleans keep their type; every other value goes as NVARCHAR(4000).</summary>
        private static Type[] WriteColumns(BinaryWriter w, NpgsqlDataReader reader)
        {
            Type[] types = new Type[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                Type t = reader.GetFieldType(i);
                types[i] = t == typeof(short) || t == typeof(int) || t == typeof(long) || t == typeof(bool) ? t : typeof(string);
                w.Write(0);
                w.Write((ushort)0x0001);
                if (types[i] == typeof(bool))
                    w.Write(new byte[] { 0x68, 1 });
                else if (types[i] != typeof(string))
                    w.Write(new byte[] { 0x26, (byte)(t == typeof(short) ? 2 : t == typeof(int) ? 4 : 8) });
                else
                    w.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                string name = reader.GetName(i);
                w.Write((byte)name.Length);
                w.Write(Encoding.Unicode.GetBytes(name));
            }
            return types;
        }

        private static void WriteValue(BinaryWriter w, Type t, object value)
        {
            if (t == typeof(string))
            {
                if (value == null)
                {
                    w.Write((ushort)0xFFFF);
                    return;
                }
                string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                // Text over 4000 characters is cut to its first 4000, unlike SQL Server, which
                // returns values of longer types whole.
                byte[] bytes = Encoding.Unicode.GetBytes(text.Length > 4000 ? text.Substring(0, 4000) : text);
                w.Write((ushort)bytes.Length);
                w.Write(bytes);
            }
            else if (value == null)
                w.Write((byte)0);
            else if (t == typeof(bool))
                w.Write(new byte[] { 1, (byte)((bool)value ? 1 : 0) });
            else if (t == typeof(short))
                w.Write(new byte[] { 2 }.Concat(BitConverter.GetBytes((short)value)));
            else if (t == typeof(int))
                w.Write(new byte[] { 4 }.Concat(BitConverter.GetBytes((int)value)));
            else
                w.Write(new byte[] { 8 }.Concat(BitConverter.GetBytes((long)value)));
        }

        private static byte[] Concat(this byte[] a, byte[] b)
        {
            byte[] r = new byte[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }
    }
}
