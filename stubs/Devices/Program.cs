// Stands in for the seat's serial devices, each on a socat pty linked as COM<n> in the kiosk's
// working folder: the WeChat payment box (微码器: AA…AB frames, DES with the kiosk's key) and the
// charging relay (echoes each 4-byte command).
//   dotnet Devices.dll [--dir DIR] [--box COM1] [--relay COM2] [--name SIM10001]
// Commands on stdin (numbers in hex where marked):
//   status [0|1]       box reports its network state (0 = online)
//   qr                 box sends its QR code URL (https://pay.example/qr?device_name=NAME)
//   button I S / seat I S   button or seat I changed to state S
//   remote HEX.. [TEXT]     remote command 04: data bytes, then TEXT padded to 30 bytes
//   pay N              a player paid N coins (minutes)
//   name NAME / key KEY     device name / DES key the box uses (a pairing write restores the kiosk's)
//   echo on|off        relay echoes commands or stays silent
// Prints "ready", then "box< DATAGRAM" / "box> DATAGRAM" / "relay< CMD" in hex, one line each.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

static class Devices
{
    const string KioskKey = "YOUR_KEY";
    static string dir = ".", name = "SIM10001", key = KioskKey;
    static Stream box, relay;
    static bool echo = true;
    static readonly Dictionary<int, byte> buttons = new Dictionary<int, byte>(), seats = new Dictionary<int, byte>();
    static readonly object output = new object();

    static void Main(string[] args)
    {
        string boxPort = "COM1", relayPort = "COM2";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--dir": dir = args[i + 1]; break;
                case "--box": boxPort = args[i + 1]; break;
                case "--relay": relayPort = args[i + 1]; break;
                case "--name": name = args[i + 1]; break;
            }
        }
        if (boxPort != "-") { box = Link(boxPort); new Thread(() => Read(box, 1, BoxFrames)) { IsBackground = true }.Start(); }
        if (relayPort != "-") { relay = Link(relayPort); new Thread(() => Read(relay, 4, RelayCommands)) { IsBackground = true }.Start(); }
        Print("ready");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try { Command(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
            catch (Exception e) { Print("error " + e.Message); }
        }
    }

    /// <summary>socat joins a pty linked as DIR/PORT to this program's pipes.</summary>
    static Stream Link(string port)
    {
        string link = Path.GetFullPath(Path.Combine(dir, port));
        var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={link} STDIO")
        { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { socat.Kill(); } catch { } };
        for (int i = 0; i < 100 && !File.Exists(link); i++) Thread.Sleep(20);
        return new Duplex(socat.StandardOutput.BaseStream, socat.StandardInput.BaseStream);
    }

    static void Command(string[] words)
    {
        switch (words[0])
        {
            case "status": SendBox(0x00, new byte[] { (byte)(words.Length > 1 ? int.Parse(words[1]) : 0) }.Concat(new byte[24]).ToArray()); break;
            case "qr": SendBox(0x04, new byte[] { 0xFF }.Concat(Encoding.ASCII.GetBytes("https://pay.example/qr?device_name=" + name)).ToArray()); break;
            case "button": case "seat":
                int index = int.Parse(words[1]); byte state = byte.Parse(words[2]);
                (words[0] == "button" ? buttons : seats)[index] = state;
                SendBox(0x09, new byte[] { (byte)(words[0] == "button" ? 1 : 3), (byte)index, state });
                break;
            case "remote":
                var data = words.Skip(1).TakeWhile(IsHex).Select(h => Convert.ToByte(h, 16)).ToList();
                string text = string.Join(" ", words.Skip(1 + data.Count));
                if (text.Length > 0) data.AddRange(Encoding.ASCII.GetBytes(text.PadRight(30, '\0')));
                SendBox(0x04, data.ToArray());
                break;
            case "pay": SendBox(0x05, BitConverter.GetBytes(ushort.Parse(words[1]))); break;
            case "name": name = words[1]; break;
            case "key": key = words[1]; break;
            case "echo": echo = words[1] == "on"; break;
            default: Print("error unknown command " + words[0]); break;
        }
    }

    static bool IsHex(string s) { return s.Length == 2 && s.All(Uri.IsHexDigit); }

    /// <summary>Answers the kiosk's datagrams as the box does.</summary>
    static void BoxDatagram(byte[] datagram)
    {
        byte cmd = datagram[0];
        if (cmd == 0x85 && BitConverter.ToUInt16(datagram, 2) > 0) SendBox(0x85, new byte[] { 0x01 }); //确认发货:代发币
        else if (cmd == 0x84 && datagram[2] == 0xFF) Command(new[] { "qr" });
        else if (cmd == 0x89 && (datagram[2] == 0x02 || datagram[2] == 0x04))
        {
            var table = datagram[2] == 0x02 ? buttons : seats;
            foreach (int i in datagram[3] == 0 ? table.Keys.ToList() : new List<int> { datagram[3] })
                SendBox(0x09, new byte[] { datagram[2], (byte)i, table.TryGetValue(i, out byte s) ? s : (byte)0 });
        }
    }

    static void SendBox(byte cmd, byte[] data)
    {
        byte[] datagram = new byte[data.Length + 4];
        datagram[0] = cmd;
        datagram[1] = (byte)data.Length;
        data.CopyTo(datagram, 2);
        BitConverter.GetBytes((ushort)datagram.Take(data.Length + 2).Sum(b => b)).CopyTo(datagram, data.Length + 2);
        byte[] enc = Des(true, datagram);
        byte[] frame = new byte[enc.Length + 5];
        frame[0] = 0xAA;
        frame[1] = (byte)enc.Length;
        enc.CopyTo(frame, 2);
        BitConverter.GetBytes((ushort)(enc.Length + enc.Sum(b => b))).CopyTo(frame, enc.Length + 2);
        frame[^1] = 0xAB;
        Print("box> " + Hex(datagram));
        lock (box) { box.Write(frame); box.Flush(); }
    }

    static byte[] Des(bool encrypt, byte[] data)
    {
        using DES des = DES.Create();
        des.Key = Encoding.ASCII.GetBytes(encrypt ? key : KioskKey);
        return encrypt ? des.EncryptCbc(data, des.Key) : des.DecryptCbc(data, des.Key);
    }

    /// <summary>Cuts the kiosk's frames: AA len DES cs16 AB, or the pairing write CC …(11 bytes).</summary>
    static int BoxFrames(List<byte> buf)
    {
        if (buf[0] == 0xCC)
        {
            if (buf.Count < 11) return 0;
            Print("box< " + Hex(buf.Take(11).ToArray()));
            key = KioskKey; //配对:写入appId后使用主机的密钥
            byte[] ack = buf.Take(11).ToArray();
            lock (box) { box.Write(ack); box.Flush(); }
            return 11;
        }
        if (buf[0] != 0xAA) return 1;
        if (buf.Count < 2 || buf.Count < buf[1] + 5) return 0;
        int n = buf[1] + 5;
        if (buf[n - 1] != 0xAB) return 1;
        byte[] datagram = Des(false, buf.Skip(2).Take(n - 5).ToArray());
        Print("box< " + Hex(datagram));
        BoxDatagram(datagram);
        return n;
    }

    static int RelayCommands(List<byte> buf)
    {
        if (buf.Count < 4) return 0;
        byte[] command = buf.Take(4).ToArray();
        Print("relay< " + Hex(command));
        if (echo) lock (relay) { relay.Write(command); relay.Flush(); }
        return 4;
    }

    /// <summary>Reads the stream, handing the buffer to cut until it wants more bytes (returns 0).</summary>
    static void Read(Stream s, int min, Func<List<byte>, int> cut)
    {
        var buf = new List<byte>();
        byte[] chunk = new byte[512];
        int n;
        while ((n = s.Read(chunk, 0, chunk.Length)) > 0)
        {
            buf.AddRange(chunk.Take(n));
            int used;
            while (buf.Count >= min && (used = Cut(cut, buf)) > 0) buf.RemoveRange(0, used);
        }
    }

    static int Cut(Func<List<byte>, int> cut, List<byte> buf)
    {
        try { return cut(buf); }
        catch (Exception e) { Print("error " + e.Message); return 1; }
    }

    static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", " "); }

    static void Print(string line) { lock (output) { Console.WriteLine(line); Console.Out.Flush(); } }

    /// <summary>socat's stdout to read, its stdin to write.</summary>
    class Duplex : Stream
    {
        readonly Stream r, w;
        public Duplex(Stream r, Stream w) { this.r = r; this.w = w; }
        public override int Read(byte[] b, int o, int c) { return r.Read(b, o, c); }
        public override void Write(byte[] b, int o, int c) { w.Write(b, o, c); }
        public override void Flush() { w.Flush(); }
        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long o, SeekOrigin s) { throw new NotSupportedException(); }
        public override void SetLength(long v) { throw new NotSupportedException(); }
    }
}
