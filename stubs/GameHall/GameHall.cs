// Stand-in for the maker's servers that the kiosk's HttpRequest, CheckUpdate and CheckUpdateNewGame talk to, all on
// 127.0.0.1 (/etc/hosts maps the hosts there):
// - www.gamehall.example:80, the game-hall API under /video-admin-mng/: weixin/getQRcode, getCacheUser, unifiedQuery (long
//   poll, about 20 s), buyGame, costTime, saveTime, openRealNameCheck; gamesprogress/list, addorupdate; gameidlist/add.
//   Players, their time and their saves are kept in memory; signed requests are checked with the secret the kiosk holds.
//   Sign-in is a stand-in: GET /standin/scan?machineId=M&nickname=N&openid=O plays the player who scans seat M's QR code
//   (the next unifiedQuery reports the login), /standin/logout?machineId=M the player leaving by phone. Billing answers
//   unpaid: buyGame grants no time unless /standin/pay?machineId=M (a test's or a person's own call) set the next one paid.
// - update-host.example, www.update-host.example, games.example:80: static files with Range from the data folder.
// - ftp://www.update-host.example (127.0.0.1:21): Debian's python3-pyftpdlib over the same folder, user standin, password
//   standin-ftp, so saves written by FTP are read back by HTTP.
// Start: dotnet run --project stubs/GameHall -- [data folder, default ./hall-data] [--until-eof]; prints every request;
// Ctrl+C ends it, or with --until-eof the end of its input (a test that started it has ended).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class GameHall : IDisposable
{
    public const string Hall = "www.gamehall.example";
    const string SignSecret = "standin-sign-secret", FtpUser = "standin", FtpPassword = "standin-ftp";
    static readonly byte[] HeadPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR42mNQaHiAFTEMLQkAUvNgAQRjPFQAAAAASUVORK5CYII=");
    /// <summary>The folder served by HTTP and FTP.</summary>
    public string Data { get; }
    /// <summary>Where each request is written (host, path, query and form) and FTP's log.</summary>
    public TextWriter Log;
    readonly WebApplication app;
    readonly Process ftp;
    readonly ConcurrentDictionary<string, Seat> seats = new ConcurrentDictionary<string, Seat>();
    readonly ConcurrentDictionary<string, Player> players = new ConcurrentDictionary<string, Player>();
    readonly ConcurrentDictionary<string, string> realNameCheck = new ConcurrentDictionary<string, string>();

    class Seat { public Player User; public bool Paid; public readonly ConcurrentQueue<string> Pushes = new ConcurrentQueue<string>(); }
    class Player
    {
        public string headimgurl, nickname, openid;
        public int saveTime;
        public readonly ConcurrentDictionary<string, string> Saves = new ConcurrentDictionary<string, string>();
    }

    public GameHall(string data)
    {
        Data = Path.GetFullPath(data);
        // 服务器上已有的目录:日志、版本和存档的二级目录(GameModel.GameSaveSubFolderList)
        foreach (string dir in new[] { "Log", "LogPay", "LogUpdate", "LogVersion" }.Concat("-0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".Select(c => Path.Combine("Game", c.ToString()))))
            Directory.CreateDirectory(Path.Combine(Data, dir));
        var info = new ProcessStartInfo("/usr/bin/python3") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (string a in new[] { "-m", "pyftpdlib", "-i", "127.0.0.1", "-p", "21", "-w", "-d", Data, "-u", FtpUser, "-P", FtpPassword }) info.ArgumentList.Add(a);
        ftp = Process.Start(info);
        ftp.OutputDataReceived += (s, e) => { if (e.Data != null) Log?.WriteLine("ftp " + e.Data); };
        ftp.ErrorDataReceived += (s, e) => { if (e.Data != null) Log?.WriteLine("ftp " + e.Data); };
        ftp.BeginOutputReadLine();
        ftp.BeginErrorReadLine();
        AppDomain.CurrentDomain.ProcessExit += (s, e) => StopFtp();

        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, 80));
        app = builder.Build();
        app.Use(async (c, next) =>
        {
            string form = c.Request.HasFormContentType ? " " + string.Join("&", (await c.Request.ReadFormAsync()).Select(f => f.Key + "=" + f.Value)) : "";
            Log?.WriteLine(c.Request.Method + " " + c.Request.Host.Host + c.Request.Path + c.Request.QueryString + form);
            await next();
        });
        app.UseWhen(c => c.Request.Host.Host != Hall, b => b.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Data), ServeUnknownFileTypes = true }));
        app.Run(async c => await (await Answer(c)).ExecuteAsync(c));
        app.StartAsync().GetAwaiter().GetResult();
        for (int i = 0; !Listening(21); i++)
        {
            if (ftp.HasExited || i > 100) throw new InvalidOperationException("pyftpdlib did not start on 127.0.0.1:21 (apt-get install python3-pyftpdlib)");
            System.Threading.Thread.Sleep(50);
        }
    }

    static bool Listening(int port)
    {
        try { using (new TcpClient("127.0.0.1", port)) return true; }
        catch (SocketException) { return false; }
    }

    Seat SeatOf(string machineId) => seats.GetOrAdd(machineId ?? "", _ => new Seat());

    /// <summary>The player scans seat machineId's QR code and logs in there.</summary>
    public void Scan(string machineId, string nickname, string openid)
    {
        Player p = players.GetOrAdd(openid, _ => new Player { openid = openid, headimgurl = $"http://{Hall}/standin/head.png" });
        p.nickname = nickname;
        Seat seat = SeatOf(machineId);
        seat.User = p;
        seat.Pushes.Enqueue("1");
    }

    /// <summary>The player logs out of seat machineId by phone.</summary>
    public void Logout(string machineId)
    {
        Seat seat = SeatOf(machineId);
        seat.User = null;
        seat.Pushes.Enqueue("2");
    }

    /// <summary>The next buyGame of seat machineId is paid.</summary>
    public void PayNext(string machineId) => SeatOf(machineId).Paid = true;

    static IResult Json(object value) => Results.Json(value);

    IResult Login(Player p) => Json(new { state = "1", saveTime = p.saveTime, user = new { p.headimgurl, p.nickname, p.openid, p.saveTime } });

    async Task<IResult> Answer(HttpContext c)
    {
        IQueryCollection q = c.Request.Query;
        string path = c.Request.Path.Value, id = q["machineId"];
        if (c.Request.Host.Host != Hall) return Results.NotFound();
        switch (path)
        {
            case "/standin/scan": Scan(id, q["nickname"], q["openid"]); return Results.Ok();
            case "/standin/logout": Logout(id); return Results.Ok();
            case "/standin/pay": PayNext(id); return Results.Ok();
            case "/standin/head.png": return Results.Bytes(HeadPng, "image/png");
        }
        if (!path.StartsWith("/video-admin-mng/")) return Results.NotFound();
        string signature = q["signature"];
        if (signature != null)
        {
            string[] values = q.Where(kv => kv.Key != "signature").Select(kv => kv.Value.ToString()).Append(SignSecret.Substring(0, 11)).ToArray();
            Array.Sort(values);
            if (Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(string.Concat(values)))) != signature) return Results.StatusCode(403);
        }
        Seat seat = SeatOf(id);
        Player user = seat.User;
        switch (path.Substring("/video-admin-mng/".Length))
        {
            case "weixin/getQRcode.action":
                string seatId = Regex.Match(q["orderURL"].ToString(), @"device_name=(\w+)").Groups[1].Value;
                return Json(new { ticket = seatId, expire_seconds = 2592000, url = $"http://{Hall}/standin/scan?machineId={seatId}" });
            case "weixin/getCacheUser.action":
                return user == null ? Json(new { state = "0" }) : Login(user);
            case "weixin/unifiedQuery.action":
                for (int i = 0; i < 200 && !c.RequestAborted.IsCancellationRequested; i++)
                {
                    if (seat.Pushes.TryDequeue(out string state)) return state == "1" && seat.User != null ? Login(seat.User) : Json(new { state });
                    await Task.Delay(100);
                }
                return Json(new { state = "0" });
            case "weixin/buyGame.action":
                if (user == null || !seat.Paid) return Json(new { errorCode = 1, msg = "unpaid" });
                seat.Paid = false;
                user.saveTime += int.Parse(q["gameTime"]);
                return Json(new { errorCode = 0, machineId = id, openId = user.openid, gameTime = user.saveTime });
            case "weixin/costTime.action":
                if (user == null) return Json(new { errorCode = 1, remainsTime = 0 });
                user.saveTime = Math.Max(0, user.saveTime - int.Parse(q["time"]));
                return Json(new { errorCode = 0, remainsTime = user.saveTime });
            case "weixin/saveTime.action":
                seat.User = null;
                return Json(new { errorCode = 0, saveTime = user?.saveTime ?? 0 });
            case "weixin/openRealNameCheck.action":
                if (q["isOpen"] != "Q") realNameCheck[id] = q["isOpen"];
                return Json(new { state = 1, isOpen = realNameCheck.GetValueOrDefault(id, "N") });
            case "gamesprogress/list.action":
                Player owner = players.GetValueOrDefault(q["openId"].ToString());
                return Json(new { status = 200, data = owner == null ? new object[0] : owner.Saves.Select(s => (object)new { openId = owner.openid, gameId = s.Key, saveName = s.Value }).ToArray() });
            case "gamesprogress/addorupdate.action":
                if (!players.TryGetValue(q["openId"].ToString(), out owner)) return Json(new { status = 404, msg = "no such player" });
                owner.Saves[q["gameId"]] = q["saveName"];
                return Json(new { status = 200, msg = "ok" });
            case "gameidlist/add.action":
                return Json(new { status = 200, msg = "ok" });
        }
        return Results.NotFound();
    }

    void StopFtp()
    {
        try { ftp.Kill(); } catch (InvalidOperationException) { }
    }

    public void Dispose()
    {
        StopFtp();
        app.StopAsync().GetAwaiter().GetResult();
    }

    static void Main(string[] args)
    {
        using var hall = new GameHall(args.FirstOrDefault(a => !a.StartsWith("--")) ?? "hall-data") { Log = Console.Out };
        Console.WriteLine("ready: http and ftp on 127.0.0.1, data in " + hall.Data);
        if (args.Contains("--until-eof")) Console.In.ReadToEnd(); // 由测试启动:测试进程结束即退出
        else hall.app.WaitForShutdown();
    }
}
