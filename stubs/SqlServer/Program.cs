// Stand-in for SQL Server, which can't be had here. It listens on 127.0.0.1 at the port given as the
// first argument, speaks the part of TDS that Mono's SqlClient uses for DataHandler's parameterized
// queries (PRELOGIN, LOGIN7 and sp_executesql RPCs, without encryption), and hands each statement to
// an in-memory SQLite database loaded from the SQL files named by the other arguments.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public static class Program
    {
        private const byte IntN = 0x26, FltN = 0x6D, NVarChar = 0xE7;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly SqliteConnection Database = new SqliteConnection("Data Source=:memory:");

        private class Parameter
        {
            public string Name;
            public bool IsOutput;
            public byte Type;
            public object Value;
        }

        public static void Main(string[] args)
        {
            Database.Open();
            foreach (string file in args.Skip(1))
            {
                using SqliteCommand command = new SqliteCommand(File.ReadAllText(file), Database);
                command.ExecuteNonQuery();
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (ReadMessage(stream, out byte type, out byte[] message))
                    {
                        byte[] reply = type switch
                        {
                            0x12 => PreLoginReply(),
                            0x10 => LoginReply(),
                            0x03 => RpcReply(message),
                            _ => ErrorReply(new NotSupportedException("TDS message type " + type + " is not supported."))
                        };
                        WriteMessage(stream, reply);
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        private static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            message = null;
            do
            {
                if (!ReadExactly(stream, header))
                {
                    return false;
                }
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(stream, body))
                {
                    return false;
                }
                payload.Write(body);
            }
            while ((header[1] & 0x01) == 0);
            message = payload.ToArray();
            return true;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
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

        private static void WriteMessage(Stream stream, byte[] message)
        {
            const int maxBody = 4096 - 8;
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < message.Length; offset += maxBody)
            {
                int length = Math.Min(maxBody, message.Length - offset);
                bool last = offset + length >= message.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
                stream.Write(message, offset, length);
            }
        }

        private static byte[] PreLoginReply()
        {
            // Options VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID, MARS, then their data.
            byte[][] data = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            MemoryStream reply = new MemoryStream();
            int offset = data.Length * 5 + 1;
            for (int option = 0; option < data.Length; option++)
            {
                reply.Write(new byte[] { (byte)option, (byte)(offset >> 8), (byte)offset, 0, (byte)data[option].Length });
                offset += data[option].Length;
            }
            reply.WriteByte(0xFF);
            foreach (byte[] value in data)
            {
                reply.Write(value);
            }
            return reply.ToArray();
        }

        /// <summary>
        /// The LOGIN7 message is not read, so every user name, password and database is accepted.
        /// The reply always names database SampleWebApp and packet size 4096, whereas SQL Server
        /// checks the login and uses the database and packet size the client asks for.
        /// </summary>
        private static byte[] LoginReply()
        {
            BinaryWriter reply = new BinaryWriter(new MemoryStream());
            WriteEnvChange(reply, 1, BVarChar("SampleWebApp"), BVarChar("master"));
            WriteEnvChange(reply, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
            byte[] program = BVarChar("SqlServer stand-in");
            reply.Write((byte)0xAD);
            reply.Write((ushort)(1 + 4 + program.Length + 4));
            reply.Write((byte)1);
            reply.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            reply.Write(program);
            reply.Write(new byte[] { 16, 0, 0, 0 });
            WriteEnvChange(reply, 4, BVarChar("4096"), BVarChar("4096"));
            WriteDone(reply, 0xFD, 0, 0);
            return ((MemoryStream)reply.BaseStream).ToArray();
        }

        private static void WriteEnvChange(BinaryWriter writer, byte type, byte[] newValue, byte[] oldValue)
        {
            writer.Write((byte)0xE3);
            writer.Write((ushort)(1 + newValue.Length + oldValue.Length));
            writer.Write(type);
            writer.Write(newValue);
            writer.Write(oldValue);
        }

        private static byte[] BVarChar(string text)
        {
            return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
        }

        private static void WriteDone(BinaryWriter writer, byte token, ushort status, long rowCount)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)0xC1);
            writer.Write(rowCount);
        }

        private static byte[] ErrorReply(Exception error)
        {
            BinaryWriter reply = new BinaryWriter(new MemoryStream());
            byte[] message = Encoding.Unicode.GetBytes(error.Message);
            byte[] server = BVarChar("SqlServer stand-in");
            reply.Write((byte)0xAA);
            reply.Write((ushort)(4 + 1 + 1 + 2 + message.Length + server.Length + 1 + 4));
            reply.Write(error is SqliteException sqlite ? sqlite.SqliteErrorCode : 50000);
            reply.Write((byte)1);
            reply.Write((byte)16);
            reply.Write((ushort)error.Message.Length);
            reply.Write(message);
            reply.Write(server);
            reply.Write((byte)0);
            reply.Write(1);
            WriteDone(reply, 0xFD, 0x02, 0);
            return ((MemoryStream)reply.BaseStream).ToArray();
        }

        /// <summary>Runs an sp_executesql call: its statement, declarations, then the named parameters.</summary>
        private static byte[] RpcReply(byte[] message)
        {
            // Any failure, in parsing or in a statement, replaces the whole reply with that one
            // error, so no earlier result set or output parameter reaches the client. SQL Server
            // goes on after a statement-level error such as a constraint violation and reports it
            // through @@ERROR.
            try
            {
                BinaryReader request = new BinaryReader(new MemoryStream(message));
                request.ReadBytes(request.ReadInt32() - 4);
                if (request.ReadUInt16() != 0xFFFF || request.ReadUInt16() != 10)
                {
                    throw new NotSupportedException("Only sp_executesql is supported.");
                }
                request.ReadUInt16();
                List<Parameter> parameters = new List<Parameter>();
                while (request.BaseStream.Position < message.Length)
                {
                    parameters.Add(ReadParameter(request));
                }
                lock (Database)
                {
                    return Execute((string)parameters[0].Value, parameters);
                }
            }
            catch (Exception error)
            {
                return ErrorReply(error);
            }
        }

        private static Parameter ReadParameter(BinaryReader request)
        {
            Parameter parameter = new Parameter();
            parameter.Name = Encoding.Unicode.GetString(request.ReadBytes(request.ReadByte() * 2));
            parameter.IsOutput = (request.ReadByte() & 0x01) != 0;
            parameter.Type = request.ReadByte();
            if (parameter.Type == NVarChar)
            {
                request.ReadUInt16();
                request.ReadBytes(Collation.Length);
                ushort length = request.ReadUInt16();
                parameter.Value = length == 0xFFFF ? null : Encoding.Unicode.GetString(request.ReadBytes(length));
            }
            else if (parameter.Type == IntN)
            {
                request.ReadByte();
                // After a non-zero length byte the value is always read as four bytes, whereas SQL
                // Server also takes 1-, 2- and 8-byte values for tinyint, smallint and bigint.
                parameter.Value = request.ReadByte() == 0 ? null : request.ReadInt32();
            }
            else
            {
                throw new NotSupportedException("Parameter type 0x" + parameter.Type.ToString("X2") + " is not supported.");
            }
            return parameter;
        }

        /// <summary>
        /// Runs each statement of the batch in SQLite. SELECT TOP n runs with LIMIT n, and
        /// SELECT @name=@@ERROR sets that output parameter to 0, the error number once a statement has run.
        /// </summary>
        private static byte[] Execute(string batch, List<Parameter> parameters)
        {
            BinaryWriter reply = new BinaryWriter(new MemoryStream());
            Dictionary<string, object> outputs = parameters.Where(p => p.IsOutput).ToDictionary(p => p.Name, p => p.Value);
            // The batch is cut at every semicolon, even one inside a string literal, and each
            // piece runs as SQLite SQL with only TOP rewritten. SQL Server parses the whole batch
            // as T-SQL.
            foreach (string statement in batch.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0))
            {
                Match errorCopy = Regex.Match(statement, @"^SELECT\s+(@\w+)\s*=\s*@@ERROR$", RegexOptions.IgnoreCase);
                if (errorCopy.Success)
                {
                    outputs[errorCopy.Groups[1].Value] = 0;
                    WriteDone(reply, 0xFF, 0, 0);
                    continue;
                }
                Match top = Regex.Match(statement, @"^SELECT\s+TOP\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                using SqliteCommand command = new SqliteCommand(top.Success ? "SELECT " + top.Groups[2].Value + " LIMIT " + top.Groups[1].Value : statement, Database);
                foreach (Parameter parameter in parameters.Skip(2))
                {
                    command.Parameters.AddWithValue(parameter.Name, parameter.Value ?? DBNull.Value);
                }
                using SqliteDataReader reader = command.ExecuteReader();
                if (reader.FieldCount == 0)
                {
                    // A statement without columns reports no row count, whereas SQL Server sends
                    // the number of rows an INSERT, UPDATE or DELETE changed unless NOCOUNT is on.
                    WriteDone(reply, 0xFF, 0, 0);
                    continue;
                }
                List<object[]> rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                WriteResultSet(reply, reader, rows);
                WriteDone(reply, 0xFF, 0x10, rows.Count);
            }
            reply.Write((byte)0x79);
            reply.Write(0);
            for (int ordinal = 0; ordinal < parameters.Count; ordinal++)
            {
                if (parameters[ordinal].IsOutput)
                {
                    WriteReturnValue(reply, ordinal, parameters[ordinal], outputs[parameters[ordinal].Name]);
                }
            }
            WriteDone(reply, 0xFE, 0, 0);
            return ((MemoryStream)reply.BaseStream).ToArray();
        }

        private static void WriteResultSet(BinaryWriter reply, SqliteDataReader reader, List<object[]> rows)
        {
            byte[] types = new byte[reader.FieldCount];
            reply.Write((byte)0x81);
            reply.Write((ushort)reader.FieldCount);
            for (int column = 0; column < types.Length; column++)
            {
                object first = rows.Select(row => row[column]).FirstOrDefault(value => value != DBNull.Value);
                // Each column's type is guessed from its first non-null value. SQLite integers go
                // out as 4-byte int, reals as float, and everything else, including an all-null
                // column, as nvarchar. SQL Server sends each column's declared type.
                types[column] = first is long ? IntN : first is double ? FltN : NVarChar;
                reply.Write(0);
                reply.Write((ushort)0x0001);
                WriteTypeInfo(reply, types[column]);
                reply.Write(BVarChar(reader.GetName(column)));
            }
            foreach (object[] row in rows)
            {
                reply.Write((byte)0xD1);
                for (int column = 0; column < types.Length; column++)
                {
                    WriteValue(reply, types[column], row[column]);
                }
            }
        }

        private static void WriteReturnValue(BinaryWriter reply, int ordinal, Parameter parameter, object value)
        {
            if (parameter.Type != IntN)
            {
                throw new NotSupportedException("Only int output parameters are supported.");
            }
            byte[] name = BVarChar(parameter.Name);
            reply.Write((byte)0xAC);
            reply.Write((ushort)ordinal);
            reply.Write(name);
            reply.Write((byte)0x01);
            reply.Write(0);
            reply.Write((ushort)0x0001);
            WriteTypeInfo(reply, IntN);
            WriteValue(reply, IntN, value ?? DBNull.Value);
        }

        private static void WriteTypeInfo(BinaryWriter writer, byte type)
        {
            writer.Write(type);
            if (type == NVarChar)
            {
                writer.Write((ushort)8000);
                writer.Write(Collation);
            }
            else
            {
                writer.Write((byte)(type == IntN ? 4 : 8));
            }
        }

        private static void WriteValue(BinaryWriter writer, byte type, object value)
        {
            if (type == NVarChar)
            {
                if (value == DBNull.Value)
                {
                    writer.Write((ushort)0xFFFF);
                    return;
                }
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
                writer.Write((ushort)text.Length);
                writer.Write(text);
            }
            else if (value == DBNull.Value)
            {
                writer.Write((byte)0);
            }
            else if (type == IntN)
            {
                writer.Write((byte)4);
                writer.Write(Convert.ToInt32(value));
            }
            else
            {
                writer.Write((byte)8);
                writer.Write(Convert.ToDouble(value));
            }
        }
    }
}
