// Stand-in for SQL Server: a small TDS server on 127.0.0.1 that hands every statement to SQLite
// (Mono.Data.Sqlite over libsqlite3). It answers PRELOGIN (no encryption), LOGIN7, SQL batches and
// sp_executesql RPCs with COLMETADATA/ROW/DONE and ERROR tokens, for System.Data.SqlClient.
// Usage: mono SqlServer.exe <port> <sqlite database file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace Welbeza.Stubs.SqlServer
{
    /// <summary>Accepts TDS connections and runs their statements on one SQLite database.</summary>
    public class TdsServer
    {
        #region Constants
        private const byte PKT_BATCH = 0x01, PKT_RPC = 0x03, PKT_REPLY = 0x04, PKT_LOGIN7 = 0x10, PKT_PRELOGIN = 0x12;
        private const byte TOK_COLMETADATA = 0x81, TOK_ROW = 0xD1, TOK_DONE = 0xFD, TOK_DONEPROC = 0xFE, TOK_DONEINPROC = 0xFF;
        private const byte TOK_ERROR = 0xAA, TOK_ENVCHANGE = 0xE3, TOK_LOGINACK = 0xAD, TOK_RETURNSTATUS = 0x79;
        private const ushort DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10;
        private const int PACKET_SIZE = 4096;
        /// <summary>Latin1_General_CI_AS: LCID 0x0409, flags 0xD0, sort id 52.</summary>
        private static readonly byte[] arr_Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        #endregion

        private static SqliteConnection obj_Db;
        private static readonly object obj_Lock = new object();

        static void Main(string[] args)
        {
            obj_Db = new SqliteConnection("Data Source=" + args[1]);
            obj_Db.Open();
            TcpListener obj_Listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            obj_Listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient obj_Client = obj_Listener.AcceptTcpClient();
                new Thread(() => Serve(obj_Client)) { IsBackground = true }.Start();
            }
        }

        #region Connection
        private static void Serve(TcpClient obj_Client)
        {
            using (obj_Client)
            using (NetworkStream obj_Stream = obj_Client.GetStream())
            {
                try
                {
                    byte byt_Type;
                    byte[] arr_Message;
                    while ((arr_Message = ReadMessage(obj_Stream, out byt_Type)) != null)
                    {
                        MemoryStream obj_Reply = new MemoryStream();
                        switch (byt_Type)
                        {
                            case PKT_PRELOGIN: WritePreLogin(obj_Reply); break;
                            // Any LOGIN7 is acknowledged without being read, so user name and
                            // password are never checked, whereas SQL Server rejects a login it
                            // cannot authenticate.
                            case PKT_LOGIN7: WriteLoginAck(obj_Reply); break;
                            case PKT_BATCH: RunBatch(arr_Message, obj_Reply); break;
                            case PKT_RPC: RunRpc(arr_Message, obj_Reply); break;
                            // Other message types, such as an attention or a transaction-manager
                            // request, are dropped with no reply here, whereas SQL Server answers
                            // them.
                            default: continue;
                        }
                        WriteMessage(obj_Stream, obj_Reply.ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>Reads one message (packets up to the one marked end of message); null at end of stream.</summary>
        private static byte[] ReadMessage(Stream obj_Stream, out byte byt_Type)
        {
            MemoryStream obj_Body = new MemoryStream();
            byte[] arr_Header = new byte[8];
            byt_Type = 0;
            while (true)
            {
                if (!ReadFull(obj_Stream, arr_Header, 8)) return null;
                byt_Type = arr_Header[0];
                int int_Length = (arr_Header[2] << 8 | arr_Header[3]) - 8;
                byte[] arr_Data = new byte[int_Length];
                if (!ReadFull(obj_Stream, arr_Data, int_Length)) return null;
                obj_Body.Write(arr_Data, 0, int_Length);
                if ((arr_Header[1] & 0x01) != 0) return obj_Body.ToArray();
            }
        }

        private static bool ReadFull(Stream obj_Stream, byte[] arr_Buffer, int int_Count)
        {
            int int_Read = 0;
            while (int_Read < int_Count)
            {
                int int_N = obj_Stream.Read(arr_Buffer, int_Read, int_Count - int_Read);
                if (int_N <= 0) return false;
                int_Read += int_N;
            }
            return true;
        }

        /// <summary>Sends a reply message split into packets.</summary>
        private static void WriteMessage(Stream obj_Stream, byte[] arr_Data)
        {
            int int_Offset = 0;
            byte byt_PacketId = 1;
            do
            {
                int int_Chunk = Math.Min(PACKET_SIZE - 8, arr_Data.Length - int_Offset);
                bool bln_Last = int_Offset + int_Chunk >= arr_Data.Length;
                int int_Length = int_Chunk + 8;
                byte[] arr_Header = { PKT_REPLY, (byte)(bln_Last ? 1 : 0), (byte)(int_Length >> 8), (byte)int_Length, 0, 0, byt_PacketId++, 0 };
                obj_Stream.Write(arr_Header, 0, 8);
                obj_Stream.Write(arr_Data, int_Offset, int_Chunk);
                int_Offset += int_Chunk;
            } while (int_Offset < arr_Data.Length);
            obj_Stream.Flush();
        }
        #endregion

        #region Login
        /// <summary>PRELOGIN reply: version, encryption not supported, no instance, no MARS.</summary>
        private static void WritePreLogin(MemoryStream obj_Reply)
        {
            // The second option declines encryption, unlike SQL Server, which can negotiate TLS
            // when the client asks for it.
            byte[][] arr_Options = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0, 0, 0, 0 }, new byte[] { 0 } };
            int int_Offset = arr_Options.Length * 5 + 1;
            BinaryWriter obj_Writer = new BinaryWriter(obj_Reply);
            for (int i = 0; i < arr_Options.Length; i++)
            {
                obj_Writer.Write((byte)i);
                obj_Writer.Write((byte)(int_Offset >> 8)); obj_Writer.Write((byte)int_Offset);
                obj_Writer.Write((byte)0); obj_Writer.Write((byte)arr_Options[i].Length);
                int_Offset += arr_Options[i].Length;
            }
            obj_Writer.Write((byte)0xFF);
            foreach (byte[] arr_Option in arr_Options) obj_Writer.Write(arr_Option);
        }

        /// <summary>LOGIN7 reply: collation and packet size changes, LOGINACK for TDS 7.4, DONE.</summary>
        private static void WriteLoginAck(MemoryStream obj_Reply)
        {
            BinaryWriter obj_Writer = new BinaryWriter(obj_Reply);
            obj_Writer.Write(TOK_ENVCHANGE); obj_Writer.Write((ushort)(3 + arr_Collation.Length));
            obj_Writer.Write((byte)7); obj_Writer.Write((byte)arr_Collation.Length); obj_Writer.Write(arr_Collation); obj_Writer.Write((byte)0);
            byte[] arr_Size = Encoding.Unicode.GetBytes(PACKET_SIZE.ToString());
            obj_Writer.Write(TOK_ENVCHANGE); obj_Writer.Write((ushort)(3 + 2 * arr_Size.Length));
            // The packet size is announced as 4096 whatever size the client's LOGIN7 asked for,
            // whereas SQL Server takes the requested size.
            obj_Writer.Write((byte)4); WriteBVarChar(obj_Writer, PACKET_SIZE.ToString()); WriteBVarChar(obj_Writer, PACKET_SIZE.ToString());
            byte[] arr_Name = Encoding.Unicode.GetBytes("SQLite");
            obj_Writer.Write(TOK_LOGINACK); obj_Writer.Write((ushort)(1 + 4 + 1 + arr_Name.Length + 4));
            obj_Writer.Write((byte)1); obj_Writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(obj_Writer, "SQLite"); obj_Writer.Write(new byte[] { 11, 0, 0, 0 });
            WriteDone(obj_Writer, TOK_DONE, 0, 0);
        }
        #endregion

        #region Requests
        /// <summary>A SQL batch: ALL_HEADERS, then the statement text.</summary>
        private static void RunBatch(byte[] arr_Message, MemoryStream obj_Reply)
        {
            int int_Headers = BitConverter.ToInt32(arr_Message, 0);
            string str_Sql = Encoding.Unicode.GetString(arr_Message, int_Headers, arr_Message.Length - int_Headers);
            Execute(str_Sql, new List<KeyValuePair<string, object>>(), new BinaryWriter(obj_Reply), false);
        }

        /// <summary>An sp_executesql RPC: statement, parameter declarations, then the parameter values.</summary>
        private static void RunRpc(byte[] arr_Message, MemoryStream obj_Reply)
        {
            BinaryReader obj_MessageReader = new BinaryReader(new MemoryStream(arr_Message), Encoding.Unicode);
            obj_MessageReader.BaseStream.Position = obj_MessageReader.ReadInt32();
            ushort int_NameLength = obj_MessageReader.ReadUInt16();
            // The procedure name or ID is skipped and never checked, so every RPC is run as
            // sp_executesql: the first parameter is the statement and the second, the
            // declarations, is dropped. SQL Server runs whichever procedure is named.
            if (int_NameLength == 0xFFFF) obj_MessageReader.ReadUInt16(); else obj_MessageReader.ReadBytes(2 * int_NameLength);
            obj_MessageReader.ReadUInt16();
            List<KeyValuePair<string, object>> lst_Params = new List<KeyValuePair<string, object>>();
            while (obj_MessageReader.BaseStream.Position < obj_MessageReader.BaseStream.Length)
            {
                string str_Name = Encoding.Unicode.GetString(obj_MessageReader.ReadBytes(2 * obj_MessageReader.ReadByte()));
                obj_MessageReader.ReadByte();
                lst_Params.Add(new KeyValuePair<string, object>(str_Name, ReadValue(obj_MessageReader)));
            }
            string str_Sql = (string)lst_Params[0].Value;
            lst_Params.RemoveRange(0, Math.Min(2, lst_Params.Count));
            Execute(str_Sql, lst_Params, new BinaryWriter(obj_Reply), true);
        }

        /// <summary>Reads a TYPE_INFO and its value, for the types SqlClient sends here.</summary>
        private static object ReadValue(BinaryReader obj_MessageReader)
        {
            byte byt_Type = obj_MessageReader.ReadByte();
            switch (byt_Type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                {
                    obj_MessageReader.ReadByte();
                    int int_Len = obj_MessageReader.ReadByte();
                    if (int_Len == 0) return DBNull.Value;
                    byte[] arr_Value = new byte[8];
                    Array.Copy(obj_MessageReader.ReadBytes(int_Len), arr_Value, int_Len);
                    long lng_Value = BitConverter.ToInt64(arr_Value, 0);
                    if (int_Len < 8 && (arr_Value[int_Len - 1] & 0x80) != 0 && byt_Type == 0x26) lng_Value -= 1L << (8 * int_Len);
                    return lng_Value;
                }
                case 0x6D: // FLTN
                {
                    obj_MessageReader.ReadByte();
                    int int_Len = obj_MessageReader.ReadByte();
                    if (int_Len == 0) return DBNull.Value;
                    return int_Len == 4 ? obj_MessageReader.ReadSingle() : obj_MessageReader.ReadDouble();
                }
                case 0xE7: // NVARCHAR
                {
                    ushort int_Max = obj_MessageReader.ReadUInt16();
                    obj_MessageReader.ReadBytes(5);
                    if (int_Max == 0xFFFF) return ReadPlp(obj_MessageReader);
                    ushort int_Len = obj_MessageReader.ReadUInt16();
                    return int_Len == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(obj_MessageReader.ReadBytes(int_Len));
                }
                case 0x63: // NTEXT
                {
                    obj_MessageReader.ReadInt32();
                    obj_MessageReader.ReadBytes(5);
                    int int_Len = obj_MessageReader.ReadInt32();
                    return int_Len < 0 ? (object)DBNull.Value : Encoding.Unicode.GetString(obj_MessageReader.ReadBytes(int_Len));
                }
                default:
                    throw new NotSupportedException("TDS parameter type 0x" + byt_Type.ToString("X2") + " is not handled by this stand-in.");
            }
        }

        /// <summary>A partially length-prefixed value (nvarchar(max)).</summary>
        private static object ReadPlp(BinaryReader obj_MessageReader)
        {
            if (obj_MessageReader.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
            MemoryStream obj_Value = new MemoryStream();
            int int_Chunk;
            while ((int_Chunk = obj_MessageReader.ReadInt32()) > 0) obj_Value.Write(obj_MessageReader.ReadBytes(int_Chunk), 0, int_Chunk);
            return Encoding.Unicode.GetString(obj_Value.ToArray());
        }
        #endregion

        #region Execution
        /// <summary>Runs the statements on SQLite and writes their result sets, or an ERROR token.</summary>
        private static void Execute(string str_Sql, List<KeyValuePair<string, object>> lst_Params, BinaryWriter obj_Writer, bool bln_Rpc)
        {
            byte byt_Done = bln_Rpc ? TOK_DONEINPROC : TOK_DONE;
            // All clients share one SQLite connection under this lock, so statements run one at a
            // time and a transaction opened by one client is seen by all, unlike SQL Server's
            // separate concurrent sessions.
            lock (obj_Lock)
            {
                try
                {
                    // The text goes to SQLite unchanged, so T-SQL that SQLite does not know fails
                    // here, though SQL Server would run it.
                    using (SqliteCommand obj_Cmd = new SqliteCommand(str_Sql, obj_Db))
                    {
                        foreach (KeyValuePair<string, object> obj_Param in lst_Params)
                        {
                            obj_Cmd.Parameters.AddWithValue(obj_Param.Key, obj_Param.Value);
                        }
                        using (SqliteDataReader obj_Reader = obj_Cmd.ExecuteReader())
                        {
                            do
                            {
                                if (obj_Reader.FieldCount > 0) WriteResultSet(obj_Reader, obj_Writer, byt_Done);
                            } while (obj_Reader.NextResult());
                            int int_Affected = obj_Reader.RecordsAffected;
                            if (bln_Rpc)
                            {
                                WriteDone(obj_Writer, TOK_DONEINPROC, (ushort)(DONE_MORE | (int_Affected >= 0 ? DONE_COUNT : 0)), Math.Max(int_Affected, 0));
                                obj_Writer.Write(TOK_RETURNSTATUS); obj_Writer.Write(0);
                                WriteDone(obj_Writer, TOK_DONEPROC, 0, 0);
                            }
                            else
                            {
                                WriteDone(obj_Writer, TOK_DONE, (ushort)(int_Affected >= 0 ? DONE_COUNT : 0), Math.Max(int_Affected, 0));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Result sets already written for earlier statements are discarded, so the
                    // client sees only the error, whereas SQL Server sends what was produced
                    // before it.
                    obj_Writer.BaseStream.SetLength(0);
                    WriteError(obj_Writer, ex.Message);
                    WriteDone(obj_Writer, bln_Rpc ? TOK_DONEPROC : TOK_DONE, DONE_ERROR, 0);
                }
            }
        }

        /// <summary>COLMETADATA, one ROW per row, and a counted DONE. Integers go as bigint, reals as float, the rest as nvarchar.</summary>
        private static void WriteResultSet(SqliteDataReader obj_Reader, BinaryWriter obj_Writer, byte byt_Done)
        {
            int int_Count = obj_Reader.FieldCount;
            char[] arr_Kind = new char[int_Count];
            obj_Writer.Write(TOK_COLMETADATA); obj_Writer.Write((ushort)int_Count);
            for (int i = 0; i < int_Count; i++)
            {
                Type obj_Type = obj_Reader.GetFieldType(i);
                // Every column is reduced to bigint, float or nvarchar(4000), whatever its
                // declared type, so dates and binary data come back as text and decimals as float.
                arr_Kind[i] = obj_Type == typeof(long) || obj_Type == typeof(int) || obj_Type == typeof(short) || obj_Type == typeof(byte) || obj_Type == typeof(bool) ? 'I'
                    : obj_Type == typeof(double) || obj_Type == typeof(float) || obj_Type == typeof(decimal) ? 'F' : 'S';
                obj_Writer.Write(0); obj_Writer.Write((ushort)0x0009);
                if (arr_Kind[i] == 'I') { obj_Writer.Write((byte)0x26); obj_Writer.Write((byte)8); }
                else if (arr_Kind[i] == 'F') { obj_Writer.Write((byte)0x6D); obj_Writer.Write((byte)8); }
                else { obj_Writer.Write((byte)0xE7); obj_Writer.Write((ushort)8000); obj_Writer.Write(arr_Collation); }
                WriteBVarChar(obj_Writer, obj_Reader.GetName(i));
            }
            long lng_Rows = 0;
            while (obj_Reader.Read())
            {
                obj_Writer.Write(TOK_ROW);
                for (int i = 0; i < int_Count; i++)
                {
                    object obj_Value = obj_Reader.GetValue(i);
                    bool bln_Null = obj_Value == null || obj_Value is DBNull;
                    if (arr_Kind[i] == 'I')
                    {
                        obj_Writer.Write((byte)(bln_Null ? 0 : 8));
                        if (!bln_Null) obj_Writer.Write(Convert.ToInt64(obj_Value));
                    }
                    else if (arr_Kind[i] == 'F')
                    {
                        obj_Writer.Write((byte)(bln_Null ? 0 : 8));
                        if (!bln_Null) obj_Writer.Write(Convert.ToDouble(obj_Value));
                    }
                    else if (bln_Null)
                    {
                        obj_Writer.Write((ushort)0xFFFF);
                    }
                    else
                    {
                        byte[] arr_Text = Encoding.Unicode.GetBytes(Convert.ToString(obj_Value));
                        obj_Writer.Write((ushort)arr_Text.Length); obj_Writer.Write(arr_Text);
                    }
                }
                lng_Rows++;
            }
            WriteDone(obj_Writer, byt_Done, DONE_MORE | DONE_COUNT, lng_Rows, 0xC1);
        }
        #endregion

        #region Tokens
        /// <summary>A DONE, DONEINPROC or DONEPROC token; a counted one after a result set names SELECT (0xC1).</summary>
        private static void WriteDone(BinaryWriter obj_Writer, byte byt_Token, ushort int_Status, long lng_Rows, ushort int_Command = 0)
        {
            obj_Writer.Write(byt_Token); obj_Writer.Write(int_Status); obj_Writer.Write(int_Command); obj_Writer.Write(lng_Rows);
        }

        private static void WriteError(BinaryWriter obj_Writer, string str_Message)
        {
            byte[] arr_Text = Encoding.Unicode.GetBytes(str_Message);
            byte[] arr_Server = Encoding.Unicode.GetBytes("SQLite");
            obj_Writer.Write(TOK_ERROR);
            obj_Writer.Write((ushort)(4 + 1 + 1 + 2 + arr_Text.Length + 1 + arr_Server.Length + 1 + 4));
            obj_Writer.Write(50000); obj_Writer.Write((byte)1); obj_Writer.Write((byte)16);
            obj_Writer.Write((ushort)str_Message.Length); obj_Writer.Write(arr_Text);
            WriteBVarChar(obj_Writer, "SQLite"); obj_Writer.Write((byte)0); obj_Writer.Write(1);
        }

        private static void WriteBVarChar(BinaryWriter obj_Writer, string str_Value)
        {
            obj_Writer.Write((byte)str_Value.Length); obj_Writer.Write(Encoding.Unicode.GetBytes(str_Value));
        }
        #endregion
    }
}
