// Stand-in for SQL Server and its Browser service, for DataBaseSYN's SQLHelper under Mono's SqlClient.
// It speaks as much TDS 7.4 as that client needs on 127.0.0.1:1433: PRELOGIN (encryption not supported),
// LOGIN7 (its SSPI token is taken as it is, nothing checks the ticket), SQL batches and RPC sp_executesql.
// Statements run on SQLite through Mono.Data.Sqlite, in the file SqlServer.db in its current directory.
// On UDP 127.0.0.1:1434 it answers the Browser's instance request for any instance name with its TCP port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public static class Program
    {
        private const int Port = 1433;
        /// <summary>
        /// Replies are always cut into 4096-byte packets, where SQL Server uses the packet size
        /// agreed at login.
        /// </summary>
        private const int PacketSize = 4096;
        // Latin1_General_CI_AS, the collation the client writes with its character parameters
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly string DatabaseFile = Path.GetFullPath("SqlServer.db");

        public static void Main()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            new Thread(Browser) { IsBackground = true }.Start();
            Console.WriteLine("SqlServer listening on 127.0.0.1:" + Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// CLNT_UCAST_INST (0x04, instance name) is answered with SVR_RESP (0x05, length, server's description).
        /// </summary>
        private static void Browser()
        {
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port + 1)))
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] request = udp.Receive(ref from);
                    if (request.Length < 2 || request[0] != 0x04) continue;
                    string instance = Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0');
                    byte[] text = Encoding.ASCII.GetBytes("ServerName;" + Environment.MachineName + ";InstanceName;" + instance
                        + ";IsClustered;No;Version;15.0.2000.5;tcp;" + Port + ";;");
                    byte[] reply = new byte[3 + text.Length];
                    reply[0] = 0x05;
                    reply[1] = (byte)text.Length;
                    reply[2] = (byte)(text.Length >> 8);
                    text.CopyTo(reply, 3);
                    udp.Send(reply, reply.Length, from);
                }
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (SqliteConnection db = new SqliteConnection("Data Source=" + DatabaseFile))
            {
                db.Open();
                byte type;
                byte[] message;
                while ((message = Receive(stream, out type)) != null)
                {
                    MemoryStream tokens = new MemoryStream();
                    BinaryWriter reply = new BinaryWriter(tokens, Encoding.Unicode);
                    switch (type)
                    {
                        case 0x12: PreLogin(reply); break;
                        // The LOGIN7 message is not read: user, password and database are all
                        // ignored, and every connection uses the one SQLite file, where SQL Server
                        // checks the login and switches to the database asked for.
                        case 0x10: Login(reply); break;
                        case 0x01: Batch(db, message, reply); break;
                        case 0x03: Rpc(db, message, reply); break;
                        // Other message types, such as attention or transaction manager requests,
                        // get a bare DONE and have no effect; SQL Server acts on them, for example
                        // by starting or committing a transaction.
                        default: Done(reply, 0, 0); break;
                    }
                    Send(stream, tokens.ToArray());
                }
            }
        }

        /// <summary>
        /// A message is one or more packets, each with an 8-byte header; the last one has status bit 0x01.
        /// </summary>
        private static byte[] Receive(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                type = 0;
                if (!Fill(stream, header)) return null;
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!Fill(stream, body)) return null;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool Fill(Stream stream, byte[] buffer)
        {
            for (int done = 0, read; done < buffer.Length; done += read)
                if ((read = stream.Read(buffer, done, buffer.Length - done)) <= 0) return false;
            return true;
        }

        private static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(PacketSize - 8, data.Length - offset);
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size == data.Length ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            } while (offset < data.Length);
        }

        private static void PreLogin(BinaryWriter reply)
        {
            // Options VERSION, ENCRYPTION, INSTOPT and MARS (token, big-endian offset and length), the
            // terminator, then their data: version 15.0.2000, encryption not supported, instance OK, no MARS.
            reply.Write(new byte[] {
                0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
        }

        private static void Login(BinaryWriter reply)
        {
            // ENVCHANGE: the default collation
            reply.Write((byte)0xE3);
            reply.Write((ushort)(3 + Collation.Length));
            reply.Write((byte)7);
            reply.Write((byte)Collation.Length);
            reply.Write(Collation);
            reply.Write((byte)0);
            // LOGINACK: SQL interface, TDS 7.4, program name and version
            const string name = "Microsoft SQL Server";
            reply.Write((byte)0xAD);
            reply.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
            reply.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
            reply.Write((byte)name.Length);
            reply.Write(Encoding.Unicode.GetBytes(name));
            reply.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            Done(reply, 0, 0);
        }

        /// <summary>
        /// A batch is ALL_HEADERS (led by its total length) and then the SQL text.
        /// </summary>
        private static void Batch(SqliteConnection db, byte[] message, BinaryWriter reply)
        {
            int start = BitConverter.ToInt32(message, 0);
            Execute(db, Encoding.Unicode.GetString(message, start, message.Length - start), new List<KeyValuePair<string, object>>(), reply);
        }

        /// <summary>
        /// An RPC request is ALL_HEADERS, the procedure (sp_executesql), option flags and the parameters:
        /// the statement, the declaration of its parameters, then their values.
        /// </summary>
        private static void Rpc(SqliteConnection db, byte[] message, BinaryWriter reply)
        {
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            string statement;
            try
            {
                int pos = BitConverter.ToInt32(message, 0);
                int nameLength = BitConverter.ToUInt16(message, pos);
                // The procedure name or ID is skipped unchecked and the first parameter is run as
                // the statement, so every RPC is treated as sp_executesql, whereas SQL Server runs
                // the procedure named.
                pos += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
                while (pos < message.Length)
                {
                    int length = message[pos++] * 2;
                    string name = Encoding.Unicode.GetString(message, pos, length);
                    pos += length + 1;
                    parameters.Add(new KeyValuePair<string, object>(name, ReadValue(message, ref pos)));
                }
                statement = (string)parameters[0].Value;
            }
            catch (Exception ex)
            {
                Error(reply, ex.Message);
                return;
            }
            Execute(db, statement, parameters.Skip(2).ToList(), reply);
        }

        /// <summary>
        /// TYPE_INFO and the value of a parameter: int, bigint (INTN), float (FLTN) and nvarchar, null included.
        /// </summary>
        private static object ReadValue(byte[] message, ref int pos)
        {
            byte type = message[pos++];
            int length;
            object value;
            switch (type)
            {
                case 0x26: // INTN
                case 0x6D: // FLTN
                    length = message[pos + 1];
                    pos += 2;
                    if (length == 0) value = null;
                    else if (type == 0x6D) value = length == 4 ? BitConverter.ToSingle(message, pos) : BitConverter.ToDouble(message, pos);
                    else if (length == 1) value = message[pos];
                    else if (length == 2) value = BitConverter.ToInt16(message, pos);
                    else if (length == 4) value = BitConverter.ToInt32(message, pos);
                    else value = BitConverter.ToInt64(message, pos);
                    pos += length;
                    return value;
                case 0xE7: // NVARCHAR: max length, collation, then the value (PLP for nvarchar(max))
                    bool plp = BitConverter.ToUInt16(message, pos) == 0xFFFF;
                    pos += 2 + Collation.Length;
                    if (!plp)
                    {
                        length = BitConverter.ToUInt16(message, pos);
                        pos += 2;
                        if (length == 0xFFFF) return null;
                        value = Encoding.Unicode.GetString(message, pos, length);
                        pos += length;
                        return value;
                    }
                    if (BitConverter.ToUInt64(message, pos) == ulong.MaxValue)
                    {
                        pos += 8;
                        return null;
                    }
                    MemoryStream text = new MemoryStream();
                    pos += 8;
                    while ((length = BitConverter.ToInt32(message, pos)) != 0)
                    {
                        text.Write(message, pos + 4, length);
                        pos += 4 + length;
                    }
                    pos += 4;
                    return Encoding.Unicode.GetString(text.ToArray());
                default:
                    // Any other parameter type, such as bit, decimal or datetime, ends the request
                    // with an error here, though SQL Server accepts them.
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not supported");
            }
        }

        /// <summary>
        /// Runs the statement on SQLite and answers COLMETADATA, ROW and DONE for each result set, then DONE
        /// with the rows affected; ERROR and DONE when SQLite refuses it.
        /// </summary>
        private static void Execute(SqliteConnection db, string sql, List<KeyValuePair<string, object>> parameters, BinaryWriter reply)
        {
            try
            {
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    foreach (KeyValuePair<string, object> parameter in parameters)
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            byte[] types = new byte[reader.FieldCount];
                            reply.Write((byte)0x81);
                            reply.Write((ushort)types.Length);
                            for (int i = 0; i < types.Length; i++)
                            {
                                Type type = reader.GetFieldType(i);
                                // Columns are described only as int, bigint, float or
                                // nvarchar(max), all nullable, from the type SQLite's reader
                                // gives, so decimal arrives as float and dates as text, unlike SQL
                                // Server, which reports each column's declared type.
                                types[i] = type == typeof(long) ? (byte)8 : type == typeof(int) || type == typeof(short) || type == typeof(byte) ? (byte)4
                                    : type == typeof(double) || type == typeof(float) || type == typeof(decimal) ? (byte)0x6D : (byte)0xE7;
                                reply.Write(0); // user type
                                reply.Write((ushort)0x0001); // nullable
                                if (types[i] == 0xE7)
                                {
                                    reply.Write((byte)0xE7);
                                    reply.Write((ushort)0xFFFF);
                                    reply.Write(Collation);
                                }
                                else
                                {
                                    reply.Write(types[i] == 0x6D ? (byte)0x6D : (byte)0x26);
                                    reply.Write(types[i] == 0x6D ? (byte)8 : types[i]);
                                }
                                reply.Write((byte)reader.GetName(i).Length);
                                reply.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
                            }
                            long rows = 0;
                            for (; reader.Read(); rows++)
                            {
                                reply.Write((byte)0xD1);
                                for (int i = 0; i < types.Length; i++)
                                    WriteValue(reply, types[i], reader.GetValue(i));
                            }
                            Done(reply, 0x0011, rows);
                        } while (reader.NextResult());
                        Done(reply, reader.RecordsAffected >= 0 ? 0x0010 : 0, Math.Max(reader.RecordsAffected, 0));
                    }
                }
            }
            catch (Exception ex)
            {
                // Output already written for earlier result sets is dropped, so the client sees
                // only the error; SQL Server would have sent those results before it.
                reply.BaseStream.SetLength(0);
                Error(reply, ex.Message);
            }
        }

        private static void WriteValue(BinaryWriter reply, byte type, object value)
        {
            bool isNull = value == null || value is DBNull;
            if (type == 0xE7)
            {
                if (isNull)
                {
                    reply.Write(ulong.MaxValue);
                    return;
                }
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
                reply.Write((ulong)text.Length);
                if (text.Length > 0)
                {
                    reply.Write(text.Length);
                    reply.Write(text);
                }
                reply.Write(0);
            }
            else if (isNull) reply.Write((byte)0);
            else if (type == 0x6D)
            {
                reply.Write((byte)8);
                reply.Write(Convert.ToDouble(value));
            }
            else if (type == 4)
            {
                reply.Write((byte)4);
                reply.Write(Convert.ToInt32(value));
            }
            else
            {
                reply.Write((byte)8);
                reply.Write(Convert.ToInt64(value));
            }
        }

        private static void Error(BinaryWriter reply, string message)
        {
            // ERROR: number, state, class 16, message, server name, procedure name, line number
            string server = Environment.MachineName;
            reply.Write((byte)0xAA);
            reply.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            // Every error is number 50000, state 1, class 16, whatever SQLite reported, so clients
            // cannot tell errors apart by number as they can with SQL Server.
            reply.Write(50000);
            reply.Write((byte)1);
            reply.Write((byte)16);
            reply.Write((ushort)message.Length);
            reply.Write(Encoding.Unicode.GetBytes(message));
            reply.Write((byte)server.Length);
            reply.Write(Encoding.Unicode.GetBytes(server));
            reply.Write((byte)0);
            reply.Write(1);
            Done(reply, 0x0002, 0);
        }

        /// <summary>
        /// DONE: status (0x01 more, 0x02 error, 0x10 count), current command, row count
        /// </summary>
        private static void Done(BinaryWriter reply, int status, long rows)
        {
            reply.Write((byte)0xFD);
            reply.Write((ushort)status);
            reply.Write((ushort)0);
            reply.Write(rows);
        }
    }
}
