// Stand-in for the VZ20X data logger (VZ200/VZ400/VZ800), which cannot be had here. It answers the
// VZ20X driver's Modbus/TCP on 127.0.0.1 and, with --search, the search datagram "VZero" on UDP
// 34595 (run that only inside a network namespace). It prints "ready <port>" once it listens.
//   mono bin/VZ20XLogger.exe [--port 34596 (0: any free port)] [--user USER1] [--password USER1]
//       [--interval 10 (recording interval in 100 ms)] [--fifo 1000] [--short] [--overlap] [--search]
// Registers (big-endian): 0 (write) and 4 (read) the clock as year, month, day, hour, minute and
// second * 1000 + ms; 500 user name and 510 password (18 ASCII bytes each; the password write logs
// in); 5520 serial number (12 ASCII bytes); 6010 channel info (8 x 13); 6800 interval.
// Function 0x46 runs an action (1 start measuring, 2 stop measuring, 3 log out; payload bytes are
// ignored) and echoes its code; 0x47 with data type 1 (new data) answers the unit status (0), the
// data-loss flag, the number of rows and the rows not yet fetched (30 at most), each 62 bytes:
// date "yyyy/MM/dd", time "HH:mm:ss.fff", 8 Int32 values, 8 status bytes. Channel n holds
// n * 1000 + the tenths of a second within the minute of the row; channel 8 reports +OVER. More than
// --fifo rows not fetched set the data-loss flag and are dropped. --short sends half of each data
// reply and drops the connection. --overlap leads each data reply with the last row of the one
// before (a row fetched already). A refused request is answered with function | 0x80 and a code.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VZ20XLogger
{
    class Program
    {
        const int MaxRows = 30;
        static readonly object sync = new object();
        static string user = "USER1";
        static string password = "USER1";
        static int interval = 10;
        static int fifo = 1000;
        static bool shortReply;
        static bool overlap;
        static TimeSpan clockOffset = TimeSpan.Zero;
        static bool measuring;
        static DateTime firstRow;
        static long sentRows;

        static TimeSpan Interval
        {
            get { return TimeSpan.FromMilliseconds(interval * 100); }
        }

        static void Main(string[] args)
        {
            int port = 34596;
            bool search = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--user": user = args[++i]; break;
                    case "--password": password = args[++i]; break;
                    case "--interval": interval = int.Parse(args[++i]); break;
                    case "--fifo": fifo = int.Parse(args[++i]); break;
                    case "--short": shortReply = true; break;
                    case "--overlap": overlap = true; break;
                    case "--search": search = true; break;
                }
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            if (search)
            {
                UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 34595));
                new Thread(() => AnswerSearch(udp)) { IsBackground = true }.Start();
            }
            Console.WriteLine("ready " + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            bool loggedIn = false;
            string userWritten = null;
            byte[] head = new byte[7];
            try
            {
                NetworkStream stream = client.GetStream();
                while (Read(stream, head))
                {
                    byte[] pdu = new byte[Math.Max((head[4] << 8 | head[5]) - 1, 1)];
                    if (!Read(stream, pdu))
                    {
                        break;
                    }
                    byte[] reply = Answer(pdu, ref loggedIn, ref userWritten);
                    // transaction id, protocol id and unit id as asked
                    byte[] frame = new byte[7 + reply.Length];
                    Array.Copy(head, frame, 7);
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    Array.Copy(reply, 0, frame, 7, reply.Length);
                    if (shortReply && pdu[0] == 0x47)
                    {
                        stream.Write(frame, 0, frame.Length / 2);
                        break;
                    }
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (IOException)
            {
            }
            client.Close();
        }

        static bool Read(Stream stream, byte[] buf)
        {
            int n = 0;
            while (n < buf.Length)
            {
                int r = stream.Read(buf, n, buf.Length - n);
                if (r <= 0)
                {
                    return false;
                }
                n += r;
            }
            return true;
        }

        static byte[] Answer(byte[] pdu, ref bool loggedIn, ref string userWritten)
        {
            byte func = pdu[0];
            // start register, action code or data type
            int code = pdu.Length >= 3 ? pdu[1] << 8 | pdu[2] : -1;
            lock (sync)
            {
                DateTime now = DateTime.Now + clockOffset;
                if (func == 0x10 && pdu.Length > 6)
                {
                    byte[] data = pdu.Skip(6).ToArray();
                    if (code == 500)
                    {
                        userWritten = Ascii(data);
                    }
                    else if (code == 510)
                    {
                        loggedIn = userWritten == user && Ascii(data) == password;
                        if (!loggedIn)
                        {
                            return Error(func, 4);
                        }
                    }
                    else if (loggedIn && code == 0 && data.Length == 8)
                    {
                        clockOffset = new DateTime(data[0] << 8 | data[1], data[2], data[3], data[4], data[5], 0).AddMilliseconds(data[6] << 8 | data[7]) - DateTime.Now;
                    }
                    else
                    {
                        return Error(func, loggedIn ? 2 : 1);
                    }
                    return pdu.Take(5).ToArray();
                }
                if (!loggedIn)
                {
                    return Error(func, 1);
                }
                if (func == 0x03 && pdu.Length == 5)
                {
                    return ReadRegisters(code, pdu[3] << 8 | pdu[4], now);
                }
                if (func == 0x46)
                {
                    if (code == 1)
                    {
                        long step = Interval.Ticks;
                        firstRow = new DateTime((now.Ticks / step + 1) * step);
                        sentRows = 0;
                        measuring = true;
                    }
                    else if (code == 2)
                    {
                        measuring = false;
                    }
                    else if (code == 3)
                    {
                        loggedIn = false;
                    }
                    else
                    {
                        return Error(func, 1);
                    }
                    return pdu.Take(3).ToArray();
                }
                if (func == 0x47 && code == 1)
                {
                    return NewData(now);
                }
                return Error(func, 1);
            }
        }

        static byte[] ReadRegisters(int start, int num, DateTime now)
        {
            MemoryStream time = new MemoryStream();
            Put(time, now.Year, 2);
            Put(time, now.Month, 1);
            Put(time, now.Day, 1);
            Put(time, now.Hour, 1);
            Put(time, now.Minute, 1);
            Put(time, now.Second * 1000 + now.Millisecond, 2);

            // IN, RH, RL, SH, SL, SDP, BSL, RJC, UNIT of each channel
            MemoryStream channels = new MemoryStream();
            short[] inputTypes = { 0, 2, 5, 11, 13, 5, 5, 5 };
            foreach (short inputType in inputTypes)
            {
                Put(channels, inputType, 2);
                Put(channels, 10000, 4);
                Put(channels, -1000, 4);
                Put(channels, 5000, 4);
                Put(channels, 0, 4);
                Put(channels, 1, 2);
                Put(channels, 0, 2);
                Put(channels, 0, 2);
                Put(channels, ' ', 2);
            }

            var areas = new[]
            {
                Tuple.Create(4, time.ToArray()),
                Tuple.Create(5520, Encoding.ASCII.GetBytes("VZ8000000001")),
                Tuple.Create(6010, channels.ToArray()),
                Tuple.Create(6800, new byte[] { (byte)(interval >> 8), (byte)interval }),
            };
            foreach (var area in areas)
            {
                if (start >= area.Item1 && (start - area.Item1 + num) * 2 <= area.Item2.Length)
                {
                    byte[] reply = new byte[2 + num * 2];
                    reply[0] = 0x03;
                    reply[1] = (byte)(num * 2);
                    Array.Copy(area.Item2, (start - area.Item1) * 2, reply, 2, num * 2);
                    return reply;
                }
            }
            return Error(0x03, 2);
        }

        static byte[] NewData(DateTime now)
        {
            long available = measuring && now >= firstRow ? (now - firstRow).Ticks / Interval.Ticks + 1 : sentRows;
            if (overlap && sentRows > 0)
            {
                sentRows--;
            }
            bool loss = available - sentRows > fifo;
            if (loss)
            {
                sentRows = available;
            }
            int rows = (int)Math.Min(available - sentRows, MaxRows);

            MemoryStream m = new MemoryStream();
            m.WriteByte(0x47);
            Put(m, 0, 2);
            m.WriteByte((byte)(loss ? 1 : 0));
            m.WriteByte((byte)rows);
            for (int r = 0; r < rows; r++)
            {
                DateTime t = firstRow + TimeSpan.FromTicks(Interval.Ticks * sentRows++);
                byte[] text = Encoding.ASCII.GetBytes(t.ToString("yyyy/MM/ddHH:mm:ss.fff", CultureInfo.InvariantCulture));
                m.Write(text, 0, text.Length);
                for (int ch = 1; ch <= 8; ch++)
                {
                    Put(m, ch * 1000 + t.Second * 10 + t.Millisecond / 100, 4);
                }
                for (int ch = 1; ch <= 8; ch++)
                {
                    m.WriteByte((byte)(ch == 8 ? 0x01 : 0x00));
                }
            }
            return m.ToArray();
        }

        static void AnswerSearch(UdpClient udp)
        {
            while (true)
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = udp.Receive(ref remote);
                if (Encoding.ASCII.GetString(data) != "VZero")
                {
                    continue;
                }
                // the own address on the way back to the searcher
                IPAddress own;
                using (UdpClient route = new UdpClient())
                {
                    route.Connect(remote.Address, 34595);
                    own = ((IPEndPoint)route.Client.LocalEndPoint).Address;
                }
                // bytes 32-39: the IP octets as big-endian words; 40-48: the model
                byte[] reply = new byte[57];
                byte[] ip = own.GetAddressBytes();
                for (int i = 0; i < 4; i++)
                {
                    reply[33 + i * 2] = ip[i];
                }
                Encoding.ASCII.GetBytes("VZ800-8CH").CopyTo(reply, 40);
                udp.Send(reply, reply.Length, new IPEndPoint(remote.Address, 34595));
            }
        }

        static byte[] Error(byte func, int code)
        {
            return new byte[] { (byte)(func | 0x80), (byte)code };
        }

        static string Ascii(byte[] data)
        {
            return Encoding.ASCII.GetString(data).TrimEnd('\0');
        }

        static void Put(Stream m, long value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                m.WriteByte((byte)(value >> (8 * i)));
            }
        }
    }
}
