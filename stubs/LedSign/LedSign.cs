// Stand-in for an LED sign: keeps what Alpha packets write and answers the reads from what it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LedSign
{
    /// <summary>
    /// A plain sign. It takes packets (SOH, type, two hex address characters, STX, command, data,
    /// EOT) on a TCP port of 127.0.0.1 or on any stream, and obeys those addressed to it or to
    /// "00": memory configuration, string and text files, its serial address; it answers the
    /// speaker-status and network queries.
    /// </summary>
    public class Sign
    {
        private readonly object _lock = new object();
        private TcpListener _listener;
        private readonly List<Stream> _streams = new List<Stream>();

        /// <summary>Memory configuration: file label to its type ('A' text, 'B' string) and size.</summary>
        public readonly Dictionary<char, KeyValuePair<char, int>> Memory = new Dictionary<char, KeyValuePair<char, int>>();
        public readonly Dictionary<char, string> Strings = new Dictionary<char, string>();
        /// <summary>Text files as written: mode codes, colours and string calls.</summary>
        public readonly Dictionary<char, byte[]> Texts = new Dictionary<char, byte[]>();

        public Sign(int address)
        {
            Address = address;
        }

        public int Address { get; private set; }
        public int Packets { get; private set; }

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            TcpListener listener = _listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        client.NoDelay = true;
                        Serve(client.GetStream());
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true, Name = "LED sign listener" }.Start();
        }

        /// <summary>The sign goes away: the port closes and every link is dropped.</summary>
        public void Stop()
        {
            if (_listener != null) _listener.Stop();
            lock (_streams)
            {
                foreach (Stream s in _streams) s.Close();
                _streams.Clear();
            }
        }

        /// <summary>Reads packets from the stream on a thread of its own until it closes.</summary>
        public void Serve(Stream stream)
        {
            lock (_streams) _streams.Add(stream);
            new Thread(() =>
            {
                List<byte> packet = new List<byte>();
                byte[] buffer = new byte[1024];
                try
                {
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        for (int i = 0; i < n; i++)
                        {
                            if (buffer[i] != 0x04) { packet.Add(buffer[i]); continue; }
                            byte[] answer = Handle(packet.ToArray());
                            packet.Clear();
                            if (answer != null) { stream.Write(answer, 0, answer.Length); stream.Flush(); }
                        }
                }
                catch (Exception) { }
            }) { IsBackground = true, Name = "LED sign link" }.Start();
        }

        /// <summary>Obeys one packet (without its EOT); returns the answer to a read, else null.</summary>
        public byte[] Handle(byte[] packet)
        {
            int soh = Array.IndexOf(packet, (byte)0x01);
            int stx = Array.IndexOf(packet, (byte)0x02);
            if (soh < 0 || stx < soh + 4 || stx + 1 >= packet.Length) return null;
            string to = Encoding.ASCII.GetString(packet, soh + 2, 2);
            lock (_lock)
            {
                if (to != "00" && to != Address.ToString("X2")) return null;
                Packets++;
                char command = (char)packet[stx + 1];
                byte[] data = new byte[packet.Length - stx - 2];
                Array.Copy(packet, stx + 2, data, 0, data.Length);
                switch (command)
                {
                    case 'A':
                        if (data.Length > 0) Texts[(char)data[0]] = Tail(data);
                        break;
                    case 'G':
                        if (data.Length > 0) Strings[(char)data[0]] = Encoding.ASCII.GetString(Tail(data));
                        break;
                    case 'E':
                        WriteSpecial(data);
                        break;
                    case 'F':
                        if (data.Length > 0 && data[0] == '-') return Answer("E-0" + Address.ToString("X2"));
                        if (data.Length > 0 && data[0] == '!') return Answer("E!FF");
                        break;
                }
            }
            return null;
        }

        private void WriteSpecial(byte[] data)
        {
            if (data.Length == 0) return;
            if (data[0] == '7' && data.Length >= 3)
                Address = Convert.ToInt32(Encoding.ASCII.GetString(data, 1, 2), 16);
            if (data[0] != '$') return;
            // A new configuration replaces the old one; files it leaves out are gone.
            Memory.Clear();
            for (int i = 1; i + 11 <= data.Length; i += 11)
                Memory[(char)data[i]] = new KeyValuePair<char, int>((char)data[i + 1], Convert.ToInt32(Encoding.ASCII.GetString(data, i + 3, 4), 16));
            foreach (char label in new List<char>(Strings.Keys)) if (!Memory.ContainsKey(label)) Strings.Remove(label);
            foreach (char label in new List<char>(Texts.Keys)) if (!Memory.ContainsKey(label)) Texts.Remove(label);
        }

        private static byte[] Tail(byte[] data)
        {
            byte[] tail = new byte[data.Length - 1];
            Array.Copy(data, 1, tail, 0, tail.Length);
            return tail;
        }

        private static byte[] Answer(string body)
        {
            return Encoding.ASCII.GetBytes("\u0001000\u0002" + body + "\u0003\u0004");
        }

        /// <summary>
        /// What a text file shows: its string calls (0x10 label) replaced by the strings they name;
        /// mode and colour codes are left out.
        /// </summary>
        public string Shown(char textLabel)
        {
            lock (_lock)
            {
                byte[] text;
                if (!Texts.TryGetValue(textLabel, out text)) return null;
                StringBuilder shown = new StringBuilder();
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] == 0x10 && i + 1 < text.Length)
                    {
                        string s;
                        if (Strings.TryGetValue((char)text[++i], out s)) shown.Append(s);
                    }
                    else if (text[i] == 0x1B)
                        i += i + 2 < text.Length && text[i + 2] == 'n' ? 3 : 2;
                    else if (text[i] == 0x1C)
                        i++;
                }
                return shown.ToString();
            }
        }
    }
}
