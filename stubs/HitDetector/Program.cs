// Stand-in for two devices the kiosk talks to over TCP on 127.0.0.1 (no real hardware here):
// - the camera hit detector on port 6666: frames of a 3-byte header (big-endian uint16 body length,
//   cmd byte) and a JSON body. cmd 1 login {"name"} -> {"session"} when the name is
//   md5("admin@<password>") (the client's placeholder password); cmd 4 resolution -> {"result":1};
//   cmd 2 from the client answers the heartbeat this stand-in sends every 3 s; cmd 3 {"camera","points"}
//   is sent when told: "hit CAMERA x,y [x,y ...]" on stdin.
// - the receipt printer on port 9100: records the raw ESC/POS bytes it is sent and answers a status
//   query (DLE EOT n: 10 04 n) with 0x12 (online, no error, paper present).
// Commands on stdin: hit CAMERA x,y... [pad=N] (the JSON padded with blanks to N bytes),
// heartbeat (one now), heartbeat on|off (the 3 s beat), quit. Events on stdout, one a line:
// listening, login JSON, resolution JSON, heartbeat JSON, printer HEX.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

static class Program
{
    static readonly string Name = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes("admin@<password>")));
    static readonly List<NetworkStream> clients = new List<NetworkStream>();
    static bool heartbeat = true;

    static void Main(string[] args)
    {
        int detectorPort = args.Length > 0 ? int.Parse(args[0]) : 6666, printerPort = args.Length > 1 ? int.Parse(args[1]) : 9100;
        Listen(detectorPort, Detector);
        Listen(printerPort, Printer);
        new Thread(() => { while (true) { Thread.Sleep(3000); if (heartbeat) Broadcast(2, "{}"); } }) { IsBackground = true }.Start();
        Say("listening");
        string line;
        while ((line = Console.ReadLine()) != null && line != "quit")
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            if (w.Length > 1 && w[0] == "hit")
            {
                var pts = new List<string>();
                int pad = 0;
                for (int i = 2; i < w.Length; i++)
                {
                    if (w[i].StartsWith("pad=")) { pad = int.Parse(w[i].Substring(4)); continue; }
                    string[] xy = w[i].Split(',');
                    pts.Add("{\"x\":" + xy[0] + ",\"y\":" + xy[1] + "}");
                }
                string json = "{\"camera\":" + w[1] + ",\"points\":[" + string.Join(",", pts) + "]}";
                Broadcast(3, json.PadRight(pad));
            }
            else if (w[0] == "heartbeat") { if (w.Length > 1) heartbeat = w[1] == "on"; else Broadcast(2, "{}"); }
        }
    }

    static void Say(string s) { lock (Console.Out) { Console.WriteLine(s); Console.Out.Flush(); } }

    static void Listen(int port, Action<TcpClient> serve)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listener.Start();
        new Thread(() => { while (true) { TcpClient c = listener.AcceptTcpClient(); new Thread(() => { try { serve(c); } catch (Exception) { } c.Close(); }) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
    }

    static void Send(NetworkStream s, int cmd, string json)
    {
        byte[] body = Encoding.UTF8.GetBytes(json);
        byte[] frame = new byte[body.Length + 3];
        frame[0] = (byte)(body.Length >> 8); frame[1] = (byte)body.Length; frame[2] = (byte)cmd;
        body.CopyTo(frame, 3);
        lock (s) s.Write(frame);
    }

    static void Broadcast(int cmd, string json)
    {
        lock (clients) foreach (NetworkStream s in clients.ToArray()) { try { Send(s, cmd, json); } catch (Exception) { clients.Remove(s); } }
    }

    static void Detector(TcpClient c)
    {
        NetworkStream s = c.GetStream();
        lock (clients) clients.Add(s);
        byte[] head = new byte[3];
        while (true)
        {
            s.ReadExactly(head);
            byte[] body = new byte[(head[0] << 8) | head[1]];
            s.ReadExactly(body);
            string json = Encoding.UTF8.GetString(body);
            switch (head[2])
            {
                case 1:
                    Say("login " + json);
                    if (json.Contains("\"" + Name + "\"")) Send(s, 1, "{\"session\":\"S" + Environment.TickCount64 + "\"}");
                    break;
                case 2: Say("heartbeat " + json); break;
                case 4: Say("resolution " + json); Send(s, 4, "{\"result\":1}"); break;
            }
        }
    }

    static void Printer(TcpClient c)
    {
        NetworkStream s = c.GetStream();
        byte[] buf = new byte[4096];
        var all = new List<byte>();
        int n;
        while ((n = s.Read(buf)) > 0)
        {
            all.AddRange(new ArraySegment<byte>(buf, 0, n));
            Say("printer " + Convert.ToHexString(buf, 0, n));
            for (int i = 0; i + 2 < all.Count; i++)
                if (all[i] == 0x10 && all[i + 1] == 0x04) { s.WriteByte(0x12); all.RemoveRange(0, i + 3); i = -1; }
        }
    }
}
