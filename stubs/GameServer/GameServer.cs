// Stand-in for the protobuf game server that the kiosk's common.SocketConnector connects to.
// TCP on 127.0.0.1; each packet is a 4-byte header (big-endian uint16 body length, big-endian uint16 cmd)
// and a protobuf body. Each request is decoded with the project's own message class proto.m_<cmd>_tos and
// answered with proto.m_<cmd>_toc built from it: logins (1001..1004) give the role kept for the request's
// code / machine / role id, other replies carry the request's same-named fields; a cmd with no reply class
// gets the error push 1099 (ERROR_ACT). It sends heartbeats 1098 every few seconds, can push an error 1099,
// and records every request.
// Start: dotnet run --project stubs/GameServer -- [port=7001] [heartbeat seconds=5]; stdin: "error CODE", "heart".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using common;
using proto;
using ProtoBuf.Meta;

public class GameServer : IDisposable
{
    private readonly TcpListener listener;
    private readonly List<Socket> clients = new List<Socket>();
    private readonly Dictionary<string, p_role_info> roles = new Dictionary<string, p_role_info>();
    private readonly Timer heartbeat;
    /// <summary>Every request received: cmd and its decoded m_cmd_tos (null when the cmd has no class).</summary>
    public readonly ConcurrentQueue<KeyValuePair<int, object>> Received = new ConcurrentQueue<KeyValuePair<int, object>>();
    public int Port { get; }
    /// <summary>Where traffic is logged (the console when started on its own).</summary>
    public TextWriter Log;

    public GameServer(int port = 0, double heartbeatSeconds = 0)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true }.Start();
        if (heartbeatSeconds > 0) heartbeat = new Timer(_ => Heartbeat(), null, TimeSpan.FromSeconds(heartbeatSeconds), TimeSpan.FromSeconds(heartbeatSeconds));
    }

    public void Heartbeat() => Broadcast(m_1098_toc.CMD, new m_1098_toc());

    public void PushError(uint code) => Broadcast(m_1099_toc.CMD, new m_1099_toc { error_code = code });

    private void Broadcast(int cmd, object toc)
    {
        lock (clients) foreach (Socket c in clients.ToArray()) Send(c, cmd, toc);
    }

    private void Accept()
    {
        try
        {
            while (true)
            {
                Socket c = listener.AcceptSocket();
                lock (clients) clients.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException) { }   // stopped
    }

    private void Serve(Socket c)
    {
        try
        {
            byte[] header = new byte[4];
            while (Read(c, header))
            {
                int cmd = header[2] << 8 | header[3];
                byte[] body = new byte[header[0] << 8 | header[1]];
                if (!Read(c, body)) break;
                Type tosType = typeof(m_1001_tos).Assembly.GetType("proto.m_" + cmd + "_tos");
                object tos = tosType == null ? null : RuntimeTypeModel.Default.Deserialize(new MemoryStream(body), null, tosType);
                Received.Enqueue(new KeyValuePair<int, object>(cmd, tos));
                Log?.WriteLine("<- " + cmd + " " + (tos == null ? "" : tos.GetType().Name));
                if (cmd == m_1098_toc.CMD) continue;    // the client's answer to our heartbeat
                object toc = Answer(cmd, tos);
                if (toc == null) Send(c, m_1099_toc.CMD, new m_1099_toc { error_code = ErrorCodeType.ERROR_ACT });
                else Send(c, cmd, toc);
            }
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
        lock (clients) clients.Remove(c);
        c.Close();
    }

    private object Answer(int cmd, object tos)
    {
        Type tocType = typeof(m_1001_toc).Assembly.GetType("proto.m_" + cmd + "_toc");
        if (tocType == null) return null;
        object toc = Activator.CreateInstance(tocType);
        if (tos != null)
        {
            foreach (var p in tos.GetType().GetProperties())
            {
                var q = tocType.GetProperty(p.Name);
                if (q != null && q.CanWrite && q.PropertyType == p.PropertyType) q.SetValue(toc, p.GetValue(tos));
            }
        }
        switch (tos)
        {
            case m_1001_tos t: ((m_1001_toc)toc).info = Role(t.code); ((m_1001_toc)toc).id = t.machine_id; break;
            case m_1002_tos t: ((m_1002_toc)toc).info = Role(t.machine_code + "#" + t.machine_num); break;
            case m_1003_tos t: ((m_1003_toc)toc).info = Role(null, t.role_id); break;
            case m_1004_tos t: ((m_1004_toc)toc).info = Role(t.code); ((m_1004_toc)toc).id = t.machine_id; break;
        }
        return toc;
    }

    /// <summary>The role kept for a login code (made on its first login), or found by role id.</summary>
    private p_role_info Role(string code, uint roleId = 0)
    {
        lock (roles)
        {
            if (code == null)
            {
                foreach (p_role_info r in roles.Values) if (r.role_id == roleId) return r;
                return new p_role_info { role_id = roleId, nick_name = "", icon = "", openid = "" };
            }
            if (!roles.TryGetValue(code, out p_role_info role))
            {
                roles[code] = role = new p_role_info { role_id = (uint)(1001 + roles.Count), nick_name = "玩家" + (roles.Count + 1), icon = "", openid = code };
            }
            return role;
        }
    }

    private void Send(Socket c, int cmd, object toc)
    {
        byte[] body = ProtoMeditor.encode(toc);
        byte[] bytes = new byte[4 + body.Length];
        bytes[0] = (byte)(body.Length >> 8); bytes[1] = (byte)body.Length; bytes[2] = (byte)(cmd >> 8); bytes[3] = (byte)cmd;
        body.CopyTo(bytes, 4);
        try { lock (c) c.Send(bytes); } catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
        Log?.WriteLine("-> " + cmd + " " + toc.GetType().Name);
    }

    private static bool Read(Socket c, byte[] buff)
    {
        for (int n = 0, r; n < buff.Length; n += r) if ((r = c.Receive(buff, n, buff.Length - n, SocketFlags.None)) == 0) return false;
        return true;
    }

    public void Dispose()
    {
        heartbeat?.Dispose();
        listener.Stop();
        lock (clients) foreach (Socket c in clients) c.Close();
    }

    public static void Main(string[] args)
    {
        using var server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 7001, args.Length > 1 ? double.Parse(args[1]) : 5);
        server.Log = Console.Out;
        Console.WriteLine("game server on 127.0.0.1:" + server.Port);
        for (string line; (line = Console.ReadLine()) != null; )
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 2 && w[0] == "error") server.PushError(uint.Parse(w[1]));
            else if (w.Length == 1 && w[0] == "heart") server.Heartbeat();
        }
    }
}
