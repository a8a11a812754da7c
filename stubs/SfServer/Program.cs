// Stand-in for the shop-floor (SF) SQL Server that csBindMacSn talks to. It speaks just enough
// TDS on 127.0.0.1 for System.Data.SqlClient to log in and call the procedure MonitorPortal,
// which binds a MAC to a serial number (Step SaveKeyValue) and reads it back (Step GetData),
// holding its bindings in memory while it runs.
// Start: dotnet run --project stubs/SfServer -- <port> <uid> <pwd>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SfServer
{
    /// <summary>
    /// Listens on loopback and serves each accepted connection on its own task, reading one TDS
    /// message at a time and answering prelogin, login and RPC messages with token streams built in
    /// memory and sent as one reply. The login checks the credentials given on the command line. An
    /// RPC to MonitorPortal parses its parameters and the InPutStr pairs, then stores or reads a
    /// value keyed by MB_NUM and the upper-cased type. That value lives in one dictionary that all
    /// connections share under a lock, so a value bound by one client run is seen by the next.
    /// </summary>
    class Program
    {
        const int PacketSize = 4096;
        // SQL_Latin1_General_CP1_CI_AS: the client sends and reads VarChar values in code page 1252.
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Dictionary<string, string> Bindings = new Dictionary<string, string>();
        static string Uid, Pwd;

        static void Main(string[] args)
        {
            Uid = args[1];
            Pwd = args[2];
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SF stand-in ready on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    bool open = true;
                    while (open)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply);
                        // Any message type other than prelogin, login or RPC ends the connection
                        // here, unlike SQL Server, which also runs SQL batches, attention signals
                        // and other requests.
                        if (type == 0x12)
                        {
                            // PRELOGIN: VERSION 15.0, ENCRYPTION not supported, so no TLS follows.
                            w.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02 });
                        }
                        else if (type == 0x10)
                        {
                            open = Login(message, w);
                        }
                        else if (type == 0x03)
                        {
                            Rpc(message, w);
                        }
                        else
                        {
                            throw new IOException("TDS message type " + type + " is not served");
                        }
                        WriteMessage(stream, reply.ToArray());
                    }
                }
                catch (IOException e)
                {
                    if (!(e is EndOfStreamException))
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        // One TDS message: packets of an 8-byte header and data, until the end-of-message bit.
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
                stream.ReadExactly(data);
                message.Write(data);
            }
            while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        // Sends a tabular result (type 4), split into packets of the negotiated size.
        static void WriteMessage(Stream stream, byte[] data)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int size = Math.Min(PacketSize - 8, data.Length - offset);
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size == data.Length ? 1 : 0);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = id++;
                Array.Copy(data, offset, packet, 8, size);
                stream.Write(packet);
                offset += size;
            }
            while (offset < data.Length);
        }

        // LOGIN7: the user and the password (each byte's nibbles swapped, then XOR 0xA5) must be
        // those the server was started with.
        static bool Login(byte[] m, BinaryWriter w)
        {
            string user = LoginField(m, 40, false), password = LoginField(m, 44, true), database = LoginField(m, 68, false);
            if (user != Uid || password != Pwd)
            {
                Error(w, 18456, 14, "Login failed for user '" + user + "'.", "");
                Done(w, 0xFD, 0x02);
                return false;
            }
            // Any database name is accepted and reported back as the current one, whereas SQL
            // Server refuses a login whose requested database does not exist.
            EnvChange(w, 1, Text(database), Text("master"));
            EnvChange(w, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
            EnvChange(w, 4, Text(PacketSize.ToString()), Text(PacketSize.ToString()));
            Token(w, 0xAD, b =>
            {
                b.Write((byte)1);
                b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                b.Write(Text("SfServer"));
                b.Write(new byte[] { 15, 0, 0, 0 });
            });
            Done(w, 0xFD, 0);
            return true;
        }

        static string LoginField(byte[] m, int at, bool password)
        {
            int offset = BitConverter.ToUInt16(m, at), length = BitConverter.ToUInt16(m, at + 2) * 2;
            byte[] field = new byte[length];
            for (int i = 0; i < length; i++)
            {
                int b = password ? m[offset + i] ^ 0xA5 : m[offset + i];
                field[i] = (byte)(password ? (b << 4) | (b >> 4) : b);
            }
            return Encoding.Unicode.GetString(field);
        }

        // RPC: ALL_HEADERS, the procedure's name, option flags, then VarChar parameters.
        static void Rpc(byte[] m, BinaryWriter w)
        {
            int pos = BitConverter.ToInt32(m, 0);
            string proc = Encoding.Unicode.GetString(m, pos + 2, BitConverter.ToUInt16(m, pos) * 2);
            pos += 2 + proc.Length * 2 + 2;
            Dictionary<string, string> args = new Dictionary<string, string>();
            int outOrdinal = 0;
            while (pos < m.Length)
            {
                string name = Encoding.Unicode.GetString(m, pos + 1, m[pos] * 2);
                pos += 1 + name.Length * 2;
                // Only VarChar parameters are taken here; SQL Server accepts RPC parameters of any
                // type.
                if (m[pos + 1] != 0xA7)
                {
                    throw new IOException("parameter " + name + " is not VarChar");
                }
                if ((m[pos] & 0x01) != 0)
                {
                    outOrdinal = args.Count;
                }
                int length = BitConverter.ToUInt16(m, pos + 9);
                args[name] = length == 0xFFFF ? "" : Encoding.Latin1.GetString(m, pos + 11, length);
                pos += 11 + (length == 0xFFFF ? 0 : length);
            }
            if (proc != "MonitorPortal")
            {
                Error(w, 2812, 16, "Could not find stored procedure '" + proc + "'.", proc);
                Done(w, 0xFE, 0x02);
                return;
            }
            string output = MonitorPortal(args.GetValueOrDefault("@Step", ""), Pairs(args.GetValueOrDefault("@InPutStr", "")));
            w.Write((byte)0x79);
            w.Write(0);
            w.Write((byte)0xAC);
            w.Write((ushort)outOrdinal);
            w.Write(Text("@OutPutStr"));
            w.Write((byte)0x01);
            w.Write(0);
            w.Write((ushort)0);
            w.Write((byte)0xA7);
            w.Write((ushort)8000);
            w.Write(Collation);
            w.Write((ushort)output.Length);
            w.Write(Encoding.Latin1.GetBytes(output));
            Done(w, 0xFE, 0);
        }

        static Dictionary<string, string> Pairs(string input)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (string pair in input.Split(";$;"))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                {
                    pairs[pair.Substring(0, eq)] = pair.Substring(eq + 1);
                }
            }
            return pairs;
        }

        // The procedure. Key types compare without regard to case; a FAIL reply never says PASS.
        static string MonitorPortal(string step, Dictionary<string, string> input)
        {
            string sn = input.GetValueOrDefault("MB_NUM", "");
            lock (Bindings)
            {
                if (step == "SaveKeyValue")
                {
                    string value = input.GetValueOrDefault("Key_Value", "");
                    if (sn == "" || value == "")
                    {
                        return "Result=FAIL;$;Message=MB_NUM and Key_Value must not be empty;$;";
                    }
                    Bindings[sn + ";" + input.GetValueOrDefault("Key_Type", "").ToUpperInvariant()] = value;
                    return "Result=PASS;$;";
                }
                if (step == "GetData")
                {
                    string value;
                    if (Bindings.TryGetValue(sn + ";" + input.GetValueOrDefault("Type", "").ToUpperInvariant(), out value))
                    {
                        return "Result=PASS;$;Message=" + value + ";$;";
                    }
                    return "Result=FAIL;$;Message=Nothing of that type is bound to that MB_NUM;$;";
                }
                return "Result=FAIL;$;Message=Unknown step;$;";
            }
        }

        // B_VARCHAR: a byte's count of UTF-16 characters, then the characters.
        static byte[] Text(string s)
        {
            return new byte[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
        }

        static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            Token(w, 0xE3, b =>
            {
                b.Write(type);
                b.Write(newValue);
                b.Write(oldValue);
            });
        }

        static void Error(BinaryWriter w, int number, byte severity, string message, string proc)
        {
            Token(w, 0xAA, b =>
            {
                b.Write(number);
                b.Write((byte)1);
                b.Write(severity);
                b.Write((ushort)message.Length);
                b.Write(Encoding.Unicode.GetBytes(message));
                b.Write(Text("SfServer"));
                b.Write(Text(proc));
                b.Write(1);
            });
        }

        // A token whose body is preceded by its length in two bytes.
        static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            MemoryStream data = new MemoryStream();
            body(new BinaryWriter(data));
            w.Write(token);
            w.Write((ushort)data.Length);
            w.Write(data.ToArray());
        }

        static void Done(BinaryWriter w, byte token, ushort status)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(0L);
        }
    }
}
