using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using common;
using module.login;
using module.role;
using proto;
using ProtoBuf;
using UnityEngine;
using Xunit;

public class ProtoTests
{
    [Fact]
    public void RoleMessageRoundTripsThroughProtoMeditor()
    {
        var toc = new m_1001_toc
        {
            id = 7,
            info = new p_role_info
            {
                role_id = 1001,
                nick_name = "玩家一",
                icon = "head.png",
                gold = 500,
                diamond = 3,
                openid = "oABC",
                free_fish_num = 2,
                list = { new p_fish_info { id = 1, type = 4 }, new p_fish_info { id = 2, type = 9 } }
            }
        };

        byte[] bytes = ProtoMeditor.encode(toc);
        m_1001_toc back = ProtoMeditor.decode<m_1001_toc>(bytes);

        Assert.Equal(7u, back.id);
        Assert.Equal("玩家一", back.info.nick_name);
        Assert.Equal(500u, back.info.gold);
        Assert.Equal("oABC", back.info.openid);
        Assert.Equal(new uint[] { 4, 9 }, back.info.list.ConvertAll(f => f.type).ToArray());
        Assert.Null(ProtoMeditor.decode<m_1001_toc>(new byte[0]));
    }

    [Fact]
    public void EveryMessageRoundTripsThroughProtoMeditor()
    {
        var types = typeof(m_1001_toc).Assembly.GetTypes().Where(t => t.Namespace == "proto" && t.IsClass
            && t.IsDefined(typeof(ProtoContractAttribute), false) && (t.Name.StartsWith("m_") || t.Name.StartsWith("p_"))).ToList();
        Assert.Contains(typeof(p_address), types);
        Assert.Contains(typeof(m_1197_toc), types);
        foreach (Type t in types)
        {
            object msg = Fill(t, 1);
            byte[] bytes = (byte[])typeof(ProtoMeditor).GetMethod("encode").MakeGenericMethod(t).Invoke(null, new[] { msg });
            object back = typeof(ProtoMeditor).GetMethod("decode").MakeGenericMethod(t).Invoke(null, new object[] { bytes });
            if (bytes.Length == 0) { Assert.Null(back); continue; }   // 无字段的消息
            Assert.IsType(t, back);
            Assert.Equal(bytes, ProtoMeditor.encode(back));
            Assert.Equal(Dump(msg), Dump(back));
        }
        Assert.Equal(e_item_type.diamond, ProtoMeditor.decode<e_item_type>(ProtoMeditor.encode(e_item_type.diamond)));
    }

    // 按类型填入不同的值,列表各放一个元素
    static object Fill(Type t, int seed)
    {
        if (t == typeof(uint)) return (uint)seed;
        if (t == typeof(int)) return seed;
        if (t == typeof(string)) return "值" + seed;
        if (t == typeof(byte[])) return new byte[] { (byte)seed, 0, 255 };
        object o = Activator.CreateInstance(t);
        foreach (var p in t.GetProperties())
        {
            if (p.PropertyType.IsGenericType) ((IList)p.GetValue(o)).Add(Fill(p.PropertyType.GetGenericArguments()[0], ++seed));
            else if (p.CanWrite) p.SetValue(o, Fill(p.PropertyType, ++seed));
        }
        return o;
    }

    static string Dump(object o) => o is IList l ? "[" + string.Join(",", l.Cast<object>().Select(Dump)) + "]"
        : o is byte[] b ? Convert.ToBase64String(b)
        : o == null || o.GetType().Namespace != "proto" ? "" + o
        : "{" + string.Join(",", o.GetType().GetProperties().Select(p => p.Name + "=" + Dump(p.GetValue(o)))) + "}";

    [Fact]
    public void StartRoutesCommandsThroughVoTransfer()
    {
        ProtoMeditor.init(null);
        using var kiosk = new Kiosk();
        Assert.IsType<m_1001_toc>(ProtoMeditor.translate(1001, ProtoMeditor.encode(new m_1001_toc { id = 3, info = new p_role_info { nick_name = "a", icon = "", openid = "" } })));
        Assert.Equal(9u, ((m_1099_toc)ProtoMeditor.translate(1099, ProtoMeditor.encode(new m_1099_toc { error_code = 9 }))).error_code);
        Assert.Equal(12u, ((m_1103_toc)ProtoMeditor.translate(1103, ProtoMeditor.encode(new m_1103_toc { fish_id = 12 }))).fish_id);
        Assert.Equal("nick", ((m_9001_toc)ProtoMeditor.translate(9001, ProtoMeditor.encode(new m_9001_toc { search_nick = "nick", error_info = new byte[0] }))).search_nick);
        byte[] any = ProtoMeditor.encode(new m_1103_toc { fish_id = 1 });
        foreach (int cmd in new[] { 1005, 1110, 1201, 9002, 5001, 0 }) Assert.Null(ProtoMeditor.translate(cmd, any));
    }

    /// <summary>Steps frames (letting real time pass for the socket) until the condition holds.</summary>
    static bool Until(Func<bool> condition) => StandInHost.RunUntil(() => { Thread.Sleep(3); return condition(); }, 30f);

    [Fact]
    public void ControllerTalksToGameServerThroughNotifications()
    {
        using var kiosk = new Kiosk();
        using var server = new GameServer();
        var connects = new List<bool>();
        SocketConnectHandler onConnect = connects.Add;
        SocketConnector.getInstance().socketConnectedHandler += onConnect;
        try
        {
            SocketConnector.getInstance().connect("127.0.0.1", server.Port);
            Assert.True(Until(() => connects.Count > 0));
            Assert.Equal(new[] { true }, connects);

            Notification reply = null;
            NotificationManager.getInstance().registNotification(LoginModuleCammand.ROLE_LOGIN.ToString(), n => reply = n);
            LoginModuleController.getInstance().send(LoginModuleCammand.ROLE_LOGIN, new m_1001_tos { code = "wx-code-1", machine_id = 5 }, "座位3");
            Assert.True(Until(() => reply != null));
            var toc = Assert.IsType<m_1001_toc>(reply.data);
            Assert.Equal((LoginModuleCammand.ROLE_LOGIN, "座位3", 5u, "wx-code-1"), (reply.cmd, reply.clientData, toc.id, toc.info.openid));

            // 无包体的协议与超过接收缓冲的大包
            Notification list = null, search = null;
            NotificationManager.getInstance().registNotification(RoleModuleCammand.GET_FISH_LIST.ToString(), n => list = n);
            NotificationManager.getInstance().registNotification("9001", n => search = n);
            RoleModuleController.getInstance().send(RoleModuleCammand.GET_FISH_LIST);
            string nick = new string('鱼', 20000);
            RoleModuleController.getInstance().send(9001, new m_9001_tos { search_nick = nick, client_type = 2 });
            Assert.True(Until(() => list != null && search != null));
            Assert.Equal(RoleModuleCammand.GET_FISH_LIST, list.cmd);
            Assert.Equal(nick, ((m_9001_toc)search.data).search_nick);

            // 服务端心跳由登录模块回应
            server.Heartbeat();
            Assert.True(Until(() => server.Received.Any(r => r.Key == LoginModuleCammand.HEART)));

            // 服务端推送的错误码以提示显示给玩家
            server.PushError(ErrorCodeType.ERROR_GOLD);
            Assert.True(Until(() => StandInHost.ScreenText().Contains("金币不足")));
            Assert.Contains("errorCode:2 ,cmd:1099", StandInHost.ScreenText());
            Assert.Empty(StandInHost.Exceptions);

            // 服务端断开:连接事件报告断开
            server.Dispose();
            Assert.True(Until(() => connects.Count > 1));
            Assert.Equal(new[] { true, false }, connects);
            Assert.False(SocketConnector.getInstance().connected);
        }
        finally
        {
            SocketConnector.getInstance().socketConnectedHandler -= onConnect;
            SocketConnector.getInstance().close();
        }
    }

    [Fact]
    public void ConnectorReportsFailuresOnTheMainThread()
    {
        using var kiosk = new Kiosk();
        var events = new List<(bool, int)>();
        SocketConnectHandler onConnect = c => events.Add((c, Environment.CurrentManagedThreadId));
        SocketConnector.getInstance().socketConnectedHandler += onConnect;
        try
        {
            // 未连接时发送
            LoginModuleController.getInstance().send(LoginModuleCammand.SECRET_LOGIN, new m_1003_tos { role_id = 1 });
            StandInHost.Step(0.02f);
            Assert.Equal(new[] { (false, Environment.CurrentManagedThreadId) }, events);

            // 无人监听的端口
            int port;
            using (var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0)) { free.Start(); port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port; free.Stop(); }
            SocketConnector.getInstance().connect("127.0.0.1", port);
            Assert.True(Until(() => events.Count > 1));
            Assert.Equal((false, Environment.CurrentManagedThreadId), events[1]);
            Assert.False(SocketConnector.getInstance().connecting);
        }
        finally
        {
            SocketConnector.getInstance().socketConnectedHandler -= onConnect;
            SocketConnector.getInstance().close();
        }
    }

    [Fact]
    public void ErrorCodesHaveTextsAndUnknownCodesShowNothing()
    {
        using var kiosk = new Kiosk();
        Assert.Equal("钻石不足", ErrorCodeUtil.getErrorDesc(ErrorCodeType.ERROR_DIAMOND));
        Assert.Equal("", ErrorCodeUtil.getErrorDesc(99));
        ErrorCodeUtil.errorCall(1102, 99);
        StandInHost.RunSeconds(0.5f);
        Assert.DoesNotContain("errorCode:99", StandInHost.ScreenText());
    }
}
