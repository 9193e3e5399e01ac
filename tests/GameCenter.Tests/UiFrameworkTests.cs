using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using common;
using component;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class TestModalPanel : MonoBehaviour, IModalPanel
{
    public int clicks;
    public float modalAlpha { get { return 0.3f; } }
    public uint modalColor { get { return 0xFF0000u; } }
    public void onModalClick() { clicks++; }
}

public class TestSubPanel : MonoBehaviour, ISubPanel
{
    public string[] parentPrefabs { get { return new[] { "uitest/Panel" }; } }
}

public class TestModalView : MonoBehaviour, IModalView
{
    public int removed;
    public void removeModal() { removed++; }
}

/// <summary>Records what the asset loader tells its loading proxy.</summary>
class RecordingProxy : IAssetLoaderProxy
{
    public readonly List<string> events = new List<string>();
    public float delay { get; set; }
    public float timeout { get; set; }
    public void showLoading(AssetLoaderOption option) { events.Add("show"); }
    public void updateLoading(AssetLoaderOption option, float progress) { events.Add("update " + progress); }
    public void timeoutLoading(AssetLoaderOption option) { events.Add("timeout"); }
    public void hideLoading(AssetLoaderOption option) { events.Add("hide"); }
}

/// <summary>A local HTTP server whose answers wait until Release.</summary>
sealed class SlowServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly System.Threading.ManualResetEventSlim gate = new System.Threading.ManualResetEventSlim();
    public readonly string Url;

    public SlowServer(string body)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        new System.Threading.Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    gate.Wait();
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    try
                    {
                        ctx.Response.OutputStream.Write(data, 0, data.Length);
                        ctx.Response.Close();
                    }
                    catch (Exception) { } // the client gave the request up
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        Assert.Empty(StandInHost.Exceptions);
    }

    public void Release() { gate.Set(); }

    public void Dispose() { listener.Close(); }
}

public class UiFrameworkTests
{
    const string Panel = "uitest/Panel", Modal = "uitest/Modal", Sub = "uitest/Sub";

    static Kiosk Start()
    {
        return new Kiosk();
    }

    /// <summary>The project's Resources plus a few test panels, in a copy the host loads from.</summary>
    static Kiosk StartWithTestPanels()
    {
        Kiosk kiosk = Start();
        string assets = Path.Combine(kiosk.Folder, "Assets");
        string from = Path.Combine(Host.AssetsPath(), "Resources");
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(assets, "Resources", Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        Directory.CreateDirectory(Path.Combine(assets, "Resources", "uitest"));
        string panel = "{{ \"name\": \"{0}\", \"components\": [ {{ \"type\": \"RectTransform\", \"sizeDelta\": [400, 300] }}, {{ \"type\": \"UnityEngine.UI.Image\" }}{1} ] }}";
        File.WriteAllText(Path.Combine(assets, "Resources", "uitest", "Panel.prefab.json"), string.Format(panel, "Panel", ""));
        File.WriteAllText(Path.Combine(assets, "Resources", "uitest", "Modal.prefab.json"), string.Format(panel, "Modal", ", { \"type\": \"TestModalPanel\" }"));
        File.WriteAllText(Path.Combine(assets, "Resources", "uitest", "Sub.prefab.json"), string.Format(panel, "Sub", ", { \"type\": \"TestSubPanel\" }"));
        StandInHost.DataPath = assets;
        return kiosk;
    }

    static Transform Layer(LayerType type) { return GameObject.Find(type.ToString()).transform; }

    static bool InputEnabled() { return Layer(LayerType.LAYER_BASE).GetComponent<CanvasGroup>()?.blocksRaycasts ?? true; }

    static float Alpha(GameObject go) { return go.GetComponent<CanvasRenderer>().GetAlpha(); }

    static Text FindText(Component root, string name)
    {
        foreach (Text t in root.GetComponentsInChildren<Text>(true))
            if (t.name == name) return t;
        return null;
    }

    [Fact]
    public void LayersAreOverlayCanvasesInOrderKeptAcrossScenes()
    {
        using var kiosk = Start();
        LayerType[] types = (LayerType[])Enum.GetValues(typeof(LayerType));
        var layers = new List<GameObject>();
        for (int i = 0; i < types.Length; i++)
        {
            GameObject layer = GameObject.Find(types[i].ToString());
            layers.Add(layer);
            Canvas canvas = layer.GetComponent<Canvas>();
            Assert.Equal(RenderMode.ScreenSpaceOverlay, canvas.renderMode);
            Assert.Equal((i + 1) * 10, canvas.sortingOrder);
            Assert.Equal(new Vector2(1920, 1080), layer.GetComponent<CanvasScaler>().referenceResolution);
            Assert.NotNull(layer.GetComponent<CanvasScalerFitter>());
            Assert.Equal(types[i] != LayerType.LAYER_TIP, layer.GetComponent<GraphicRaycaster>() != null);
        }

        SceneManager.LoadScene(0);
        StandInHost.RunFrames(2);
        for (int i = 0; i < types.Length; i++)
            Assert.Same(layers[i], GameObject.Find(types[i].ToString()));

        Transform probe = new GameObject("probe", typeof(RectTransform)).transform;
        LayerManager.getInstance().addChild(probe, LayerType.LAYER_SECOND);
        Assert.Same(Layer(LayerType.LAYER_SECOND), probe.parent);
        LayerManager.getInstance().removeChild(probe);
        StandInHost.RunFrames(1);
        Assert.True(probe == null);

        LayerManager.getInstance().enable = false;
        foreach (LayerType t in types)
            Assert.Equal(t == LayerType.LAYER_TIP, Layer(t).GetComponent<CanvasGroup>()?.blocksRaycasts ?? true);
        LayerManager.getInstance().enable = true;
        Assert.True(InputEnabled());
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void ModalPanelKeepsOneBackgroundUnderItWhoseClickReachesThePanel()
    {
        using var kiosk = StartWithTestPanels();
        LayerManager lm = LayerManager.getInstance();
        TestModalPanel modal = lm.addChildWithPrefab<TestModalPanel>(new PanelOpenOption(Modal), null, LayerType.LAYER_MODAL);
        Assert.NotNull(modal);
        Assert.True(lm.isPopup(Modal));
        Assert.Same(modal.gameObject, lm.getChildByPrefab(Modal));
        Assert.Same(modal, lm.getChildByPrefab<TestModalPanel>(Modal));

        Transform layer = Layer(LayerType.LAYER_MODAL);
        Transform bg = layer.Find("MODAL_BACKGROUND");
        Assert.Equal(layer.childCount - 1, modal.transform.GetSiblingIndex());
        Assert.Equal(layer.childCount - 2, bg.GetSiblingIndex());
        Color color = bg.GetComponent<Image>().color;
        Assert.Equal(new[] { 1f, 0f, 0f, 0.3f }, new[] { color.r, color.g, color.b, (float)Math.Round(color.a, 3) });

        StandInHost.RunSeconds(0.3f);
        Assert.Same(bg.gameObject, StandInHost.ClickAt(new Vector2(50, 50)));
        Assert.Equal(1, modal.clicks);

        lm.removeChildWithPrefab(Modal);
        StandInHost.RunSeconds(0.3f);
        Assert.False(lm.isPopup(Modal));
        Assert.True(modal == null);
        Assert.False(bg.gameObject.activeSelf);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void OpeningClosesListedPanelsAndClosingAParentClosesItsSubPanels()
    {
        using var kiosk = StartWithTestPanels();
        LayerManager lm = LayerManager.getInstance();
        lm.addChildWithPrefab(new PanelOpenOption(Panel, null, false));
        lm.addChildWithPrefab(new PanelOpenOption(Sub), null, LayerType.LAYER_SECOND);
        Assert.Same(Layer(LayerType.LAYER_SECOND), lm.getChildByPrefab(Sub).transform.parent);
        lm.removeChildWithPrefab(Panel);
        Assert.False(lm.isPopup(Panel));
        Assert.False(lm.isPopup(Sub));
        Assert.NotNull(lm.getChildByPrefab(Panel));

        lm.addChildWithPrefab(new PanelOpenOption(Panel, null, false));
        Assert.True(lm.isPopup(Panel));
        lm.addChildWithPrefab(new PanelOpenOption(Modal), new[] { Panel }, LayerType.LAYER_MODAL);
        Assert.False(lm.isPopup(Panel));
        Assert.True(lm.isPopup(Modal));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Theory]
    [InlineData(PanelEffectType.alphaFadeIn, PanelEffectType.alphaFadeOut)]
    [InlineData(PanelEffectType.scaleUp, PanelEffectType.scaleDown)]
    [InlineData(PanelEffectType.movebottom, PanelEffectType.moveleft)]
    [InlineData(PanelEffectType.movetop, PanelEffectType.moveright)]
    [InlineData(PanelEffectType.slideleft, PanelEffectType.slidebottom)]
    [InlineData(PanelEffectType.slidetop, PanelEffectType.slideright)]
    [InlineData(PanelEffectType.blackFadeInOut, PanelEffectType.blackFadeInOut)]
    [InlineData(PanelEffectType.blurScale, PanelEffectType.blurScale)]
    public void EffectsBlockInputAndEndAtThePanelsStartState(PanelEffectType open, PanelEffectType close)
    {
        using var kiosk = StartWithTestPanels();
        LayerManager lm = LayerManager.getInstance();
        var option = new PanelOpenOption(Panel, null, false, open, close);
        lm.addChildWithPrefab(option);
        Assert.False(InputEnabled());
        StandInHost.RunFrames(3);
        if (open == PanelEffectType.blackFadeInOut)
            Assert.NotNull(Layer(LayerType.LAYER_TIP).Find("BLACK_BACKGROUND"));
        if (open == PanelEffectType.blurScale)
            Assert.NotNull(GameObject.Find("Main Camera").GetComponent<BlurOptimized>());

        StandInHost.RunSeconds(1.2f);
        GameObject panel = lm.getChildByPrefab(Panel);
        Assert.True(lm.isPopup(Panel));
        Assert.True(InputEnabled());
        Assert.Equal(Vector3.zero, panel.transform.localPosition);
        Assert.Equal(Vector3.one, panel.transform.localScale);
        Assert.Equal(1f, Alpha(panel));
        Assert.Null(Layer(LayerType.LAYER_TIP).Find("BLACK_BACKGROUND"));
        Assert.Null(GameObject.Find("Main Camera").GetComponent<BlurOptimized>());

        lm.removeChildWithPrefab(option);
        Assert.False(InputEnabled());
        StandInHost.RunSeconds(1.2f);
        Assert.False(lm.isPopup(Panel));
        Assert.True(InputEnabled());
        Assert.Equal(Vector3.zero, panel.transform.localPosition);
        Assert.Equal(Vector3.one, panel.transform.localScale);
        Assert.Equal(1f, Alpha(panel));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void EffectsQueueATenthOfASecondApartAndAPanelOpenedInBetweenWaitsItsTurn()
    {
        using var kiosk = StartWithTestPanels();
        LayerManager lm = LayerManager.getInstance();
        lm.addChildWithPrefab(new PanelOpenOption(Panel, null, false, PanelEffectType.alphaFadeIn));
        Assert.Null(lm.addChildWithPrefab(new PanelOpenOption(Modal, null, false, PanelEffectType.scaleUp), null, LayerType.LAYER_MODAL));
        StandInHost.RunSeconds(0.25f);
        Assert.Equal(1f, Alpha(lm.getChildByPrefab(Panel)));
        Assert.Null(lm.getChildByPrefab(Modal));
        Assert.False(InputEnabled());

        // the fade has ended, the scale starts 0.1 s later: a panel opened now joins the queue
        lm.addChildWithPrefab(new PanelOpenOption(Sub, null, false, PanelEffectType.alphaFadeIn), null, LayerType.LAYER_SECOND);
        Assert.Null(lm.getChildByPrefab(Sub));
        StandInHost.RunSeconds(0.1f);
        Assert.NotNull(lm.getChildByPrefab(Modal));
        StandInHost.RunSeconds(1f);
        Assert.True(lm.isPopup(Panel) && lm.isPopup(Modal) && lm.isPopup(Sub));
        Assert.Equal(1f, Alpha(lm.getChildByPrefab(Sub)));
        Assert.True(InputEnabled());
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void AsyncOpenPreloadsThroughTheMultiLoaderAndItsProxyView()
    {
        using var kiosk = StartWithTestPanels();
        LayerManager lm = LayerManager.getInstance();
        MultiLoaderProxyView proxy = MultiLoaderProxyView.getInstance();
        StandInHost.RunFrames(1);
        Assert.True(proxy != null);
        Assert.Same(proxy, MultiLoaderProxyView.getInstance());

        lm.addChildWithPrefabAsync(new PanelOpenOption(Panel, new[] { "ui/tip/tip_bg", "ui/alert/alert_bg", "ui/alert/btn_bg" }));
        Assert.Null(lm.getChildByPrefab(Panel));
        Assert.True(StandInHost.RunUntil(() => lm.isPopup("MultiLoaderProxyView"), 1f));
        Assert.Matches("正在读取资源 \\d+%", FindText(proxy, "text_info").text);
        Assert.True(StandInHost.RunUntil(() => lm.isPopup(Panel), 2f));
        Assert.True(AssetLoaderUtils.getInstance().hasAssetObject("ui/alert/btn_bg"));
        Assert.Equal("正在读取资源 100%", FindText(proxy, "text_info").text);
        StandInHost.RunSeconds(0.5f);
        Assert.False(lm.isPopup("MultiLoaderProxyView"));
        Assert.True(proxy != null);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void LoaderLoadsFromResourcesFilesAndCacheTwoAtATime()
    {
        using var kiosk = Start();
        AssetLoaderUtils loader = AssetLoaderUtils.getInstance();
        Assert.IsType<GameObject>(loader.load("TipView"));
        object cached = null;
        Assert.Equal(-2, loader.loadAsync("TipView", (o, asset) => cached = asset));
        Assert.Same(loader.load("TipView"), cached);

        var done = new Dictionary<string, float>();
        var results = new Dictionary<string, object>();
        OnAssetLoadComplete record = (o, asset) => { done[o.path] = Time.time; results[o.path] = asset; };
        string[] images = { "ui/alert/alert_bg", "ui/alert/btn_bg", "ui/alert/check_bg" };
        foreach (string path in images)
            Assert.True(loader.loadImage(path, record) > 0);
        string file = Path.Combine(kiosk.Folder, "note.txt");
        File.WriteAllText(file, "你好 text");
        loader.loadText(file, record);
        loader.loadImage(Path.Combine(Host.AssetsPath(), "Resources", "ui", "tip", "tip_bg.png"), record);
        loader.loadAudio("Audio/hint", record);
        StandInHost.RunSeconds(0.5f);

        Assert.Equal(done[images[0]], done[images[1]]);
        Assert.True(done[images[2]] > done[images[1]]);
        Assert.Equal(700, ((Texture2D)results[images[0]]).width);
        Assert.Equal("你好 text", results[file]);
        Assert.Equal(800, ((Texture2D)results[Path.Combine(Host.AssetsPath(), "Resources", "ui", "tip", "tip_bg.png")]).width);
        Assert.IsType<AudioClip>(results["Audio/hint"]);
        Assert.Equal(-2, loader.getLoaderId(images[2]));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void ErrorsAndTimeoutsReachTheProxyAndWebTextArrives()
    {
        using var kiosk = Start();
        using var server = new SlowServer("from the web");
        AssetLoaderUtils loader = AssetLoaderUtils.getInstance();
        var proxy = new RecordingProxy { timeout = 0.3f };
        string error = null;
        loader.loadText(Path.Combine(kiosk.Folder, "missing.txt"), (o, a) => { }, null, (o, e) => error = e, proxy);
        StandInHost.RunSeconds(0.1f);
        Assert.NotNull(error);
        Assert.Equal(new[] { "show", "hide" }, proxy.events);
        loader.loadImage("ui/missing", (o, a) => { }, null, (o, e) => error = e);
        StandInHost.RunSeconds(0.1f);
        Assert.Equal("资源不存在：ui/missing", error);
        for (int i = 0; i < 2; i++)
        {
            loader.loadImage("ui/missing", (o, a) => { }, null, (o, e) => error = e);
            StandInHost.RunSeconds(0.1f);
        }
        Assert.Equal(-1, loader.loadImage("ui/missing", (o, a) => { }, null, (o, e) => error = e)); // the third error was the last tried
        Assert.Equal("ui/missing累计加载错误达到3次，忽略后续的加载请求", error);

        proxy.events.Clear();
        object slow = null, note = null;
        string file = Path.Combine(kiosk.Folder, "note.txt");
        File.WriteAllText(file, "note");
        loader.loadText(server.Url + "slow.txt", (o, a) => slow = a, null, (o, e) => error = e, proxy);
        loader.loadText(server.Url + "other.txt", (o, a) => { });
        loader.loadText(file, (o, a) => note = a); // waits for one of the two slots
        StandInHost.RunSeconds(0.5f);
        Assert.Equal(new[] { "show", "update 0", "timeout" }, proxy.events);
        Assert.Null(slow);
        Assert.Equal("加载超时：" + server.Url + "slow.txt", error);
        Assert.Equal("note", note); // the timed-out load's slot went to it

        server.Release();
        object text = null;
        loader.loadText(server.Url + "a.txt", (o, a) => text = a);
        Assert.True(StandInHost.RunUntil(() => text != null, 5f));
        Assert.Equal("from the web", text);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void LoaderProxyViewShowsWhileAWebLoadRuns()
    {
        using var kiosk = Start();
        using var server = new SlowServer("done");
        object text = null;
        AssetLoaderUtils.getInstance().loadText(server.Url + "b.txt", (o, a) => text = a, null, null, AssetLoaderProxy.getInstance());
        StandInHost.RunSeconds(0.2f);
        LoaderProxyView view = LoaderProxyView.getInstance();
        Assert.True(view.gameObject.activeSelf);
        Assert.Same(Layer(LayerType.LAYER_TIP), view.transform.parent);
        Assert.Equal("正在读取资源 0%", FindText(view, "text_info").text);
        server.Release();
        Assert.True(StandInHost.RunUntil(() => text != null, 5f));
        StandInHost.RunSeconds(0.1f);
        Assert.False(view.gameObject.activeSelf);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void MultiLoaderLoadsInPathOrderWithProgress()
    {
        using var kiosk = Start();
        string[] paths = { "ui/alert/btn_bg", "TipView", "ui/tip/tip_bg" };
        List<object> assets = null;
        var updates = new List<int>();
        var progress = new List<string>();
        MultiLoaderUtils.getInstance().loadMulti(paths, "three", (list, name) => assets = list,
            (asset, index, name) => updates.Add(index), (p, index, total, name) => progress.Add(index + "/" + total + ":" + p));
        Assert.True(StandInHost.RunUntil(() => assets != null, 2f));
        Assert.Equal(new[] { 0, 1, 2 }, updates);
        Assert.Equal(new[] { "0/3:1", "1/3:1", "2/3:1" }, progress);
        Assert.Equal(60, ((Texture2D)assets[0]).height);
        Assert.Equal("TipView", ((GameObject)assets[1]).name);
        Assert.Equal(90, ((Texture2D)assets[2]).height);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void PopupsOpenOnTheirLayerAndCloseOrDestroy()
    {
        using var kiosk = StartWithTestPanels();
        PopupUtils popups = PopupUtils.getInstance();
        popups.open(Panel, null, LayerType.LAYER_SECOND);
        Assert.True(popups.isPopup(Panel));
        Transform panel = Layer(LayerType.LAYER_SECOND).Find("Panel(Clone)");
        Assert.NotNull(panel);
        popups.close(Panel);
        Assert.False(popups.isPopup(Panel));
        popups.open(Panel, null, LayerType.LAYER_SECOND);
        Assert.True(panel.gameObject.activeSelf);
        popups.close(Panel, null, true);
        StandInHost.RunFrames(1);
        Assert.True(panel == null);

        var proxy = new RecordingProxy();
        popups.open(Modal, null, LayerType.LAYER_MODAL, proxy);
        Assert.True(popups.isPopup(Modal));
        Assert.False(popups.isPopup(Modal, null, false));
        StandInHost.RunSeconds(0.2f);
        Assert.True(popups.isPopup(Modal, null, false));
        Assert.Contains("hide", proxy.events);
        // 加载中关闭:加载完也不显示
        popups.open(Sub, null, LayerType.LAYER_SECOND, proxy);
        popups.close(Sub);
        StandInHost.RunSeconds(0.2f);
        Assert.False(popups.isPopup(Sub));
        Assert.Null(Layer(LayerType.LAYER_SECOND).Find("Sub(Clone)"));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void ResourceUtilsReadsTheDynamicsBundle()
    {
        using var kiosk = Start();
        Sprite shutdown = ResourceUtils.getResource<Sprite>(ResourceUtils.SCENE_TIP_SHUTDOWN.path);
        Assert.Equal(600, shutdown.texture.width);
        Assert.Equal(300, ResourceUtils.sheet_gray[0].texture.width);
        Assert.IsType<Sprite>(ResourceUtils.getResource<Sprite>(ResourceUtils.SCENE_TIP_SHUTDOWN.path, AssetType.ASSET_RES));
        Assert.IsType<Sprite>(ResourceUtils.getResource<Sprite>(ResourceUtils.SCENE_TIP_SHUTDOWN.path, AssetType.ASSET_STREAM));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void AlertLaysOutButtonsByFlagsAndAnswersWithThePressedOne()
    {
        using var kiosk = Start();
        var answers = new List<int>();
        Alert alert = Alert.show("确定退出？", flags => answers.Add(flags), Alert.OK | Alert.CANCEL | Alert.CHECK);
        Assert.Same(Layer(LayerType.LAYER_TIP), alert.transform.parent);
        Assert.Equal("确定退出？", FindText(alert, "text_tip").text);
        Transform ok = alert.transform.Find("panel/btn_canfirm"), cancel = alert.transform.Find("panel/btn_cancel");
        Assert.Equal(new[] { -100f, 100f }, new[] { ok.localPosition.x, cancel.localPosition.x });
        Assert.False(alert.transform.Find("panel/btn_yes").gameObject.activeSelf);
        Assert.True(alert.transform.Find("panel/toggle_check").gameObject.activeSelf);
        Assert.True(StandInHost.Click(cancel.gameObject));
        StandInHost.RunFrames(1);
        Assert.Equal(new[] { Alert.CANCEL | Alert.CHECK }, answers);
        Assert.True(alert == null);

        alert = Alert.show("?", flags => answers.Add(flags), Alert.OK | Alert.YES | Alert.NO | Alert.CHECK | Alert.NONMODAL);
        Assert.False(alert.transform.Find("ModalPanelBg").gameObject.activeSelf);
        Assert.Equal(new[] { -200f, 0f, 200f }, new[] { "btn_canfirm", "btn_yes", "btn_no" }.Select(n => alert.transform.Find("panel/" + n).localPosition.x));
        Assert.True(StandInHost.Click(alert.transform.Find("panel/toggle_check").gameObject));
        Assert.True(StandInHost.Click(alert.transform.Find("panel/btn_no").gameObject));
        Assert.Equal(Alert.NO, answers[1]);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void TipFadesInHoldsAndFadesOutOrStays()
    {
        using var kiosk = Start();
        TipView.open("网络异常", 1f);
        TipView tip = UnityEngine.Object.FindObjectOfType<TipView>();
        Assert.Same(Layer(LayerType.LAYER_TIP), tip.transform.parent);
        Assert.Equal(new Vector3(0, 30, 0), tip.transform.localPosition);
        Assert.Equal("网络异常", FindText(tip, "text_tip").text);
        StandInHost.RunSeconds(0.1f);
        Assert.InRange(Alpha(tip.gameObject), 0.1f, 0.9f);
        StandInHost.RunSeconds(1f);
        Assert.Equal(1f, Alpha(tip.gameObject));
        StandInHost.RunSeconds(0.7f);
        Assert.False(tip.gameObject.activeSelf);

        TipView.open("请稍候", 0);
        StandInHost.RunSeconds(5f);
        Assert.True(tip.gameObject.activeSelf);
        Assert.Equal(1f, Alpha(tip.gameObject));
        TipView.close();
        Assert.False(tip.gameObject.activeSelf);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void SceneTipsPlayByPriority()
    {
        using var kiosk = Start();
        kiosk.UseTestBundle();
        SceneTip.open(new SceneTipParams("Assets/resource/dynamics/scenetip/first.png", 1, 0.5f));
        SceneTip view = UnityEngine.Object.FindObjectOfType<SceneTip>();
        Assert.Same(Layer(LayerType.LAYER_SECOND), view.transform.parent);
        SceneTip.open(new SceneTipParams("Assets/resource/dynamics/scenetip/low.png", 1, 0.5f));
        SceneTip.open(ResourceUtils.SCENE_TIP_SHUTDOWN.clone(null));
        Image label = view.transform.Find("label_tip").GetComponent<Image>();
        Assert.Equal("first", label.sprite.name);
        Assert.True(StandInHost.RunUntil(() => label.sprite.name != "first", 3f));
        Assert.Equal("label_shutdown", label.sprite.name);
        StandInHost.RunSeconds(5f);
        Assert.Equal("label_shutdown", label.sprite.name);
        Assert.True(view.gameObject.activeSelf);
        SceneTip.close();
        Assert.False(SceneTip.isOpen);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void BrocastScrollsMessagesByPriorityOnTheTipLayer()
    {
        using var kiosk = Start();
        BrocastView.open(new BrocastOption("欢迎光临"));
        BrocastView view = UnityEngine.Object.FindObjectOfType<BrocastView>();
        Assert.Same(Layer(LayerType.LAYER_TIP), view.transform.parent);
        BrocastView.open(new BrocastOption("low", 1));      // both wait behind the first, the higher priority goes next
        BrocastView.open(new BrocastOption("高优先级", 5));
        Text Shown(string msg) => view.GetComponentsInChildren<Text>().FirstOrDefault(t => t.text == msg);
        StandInHost.RunFrames(1);
        Text first = Shown("欢迎光临");
        Assert.Equal(120f, first.rectTransform.rect.width);                  // 4 full-width chars at fontSize 30
        Assert.Equal(600f + 60f + 50f, first.transform.localPosition.x);     // enters from the right of the 1200-wide bar
        StandInHost.RunSeconds(1f);
        Assert.InRange(first.transform.localPosition.x, 0f, 700f);
        Assert.Null(Shown("高优先级"));
        Assert.True(StandInHost.RunUntil(() => Shown("高优先级") != null, 10f));
        Assert.True(first.transform.localPosition.x + 100f + 60f < 600f);   // the first has moved its distance in
        Assert.Null(Shown("low"));
        Assert.True(StandInHost.RunUntil(() => Shown("low") != null, 10f));
        Assert.True(StandInHost.RunUntil(() => !view.gameObject.activeSelf, 60f));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void DisconnectViewAndModalBackgroundsAnswerClicksAndLoadingViewShowsConnectionStates()
    {
        using var kiosk = Start();
        DisconnectView.open();
        DisconnectView disconnect = UnityEngine.Object.FindObjectOfType<DisconnectView>();
        Assert.True(StandInHost.Click(disconnect.gameObject));
        Assert.False(disconnect.gameObject.activeSelf);

        LoadingProxy.getInstance().show("login");
        LoadingView loading = LoadingView.getInstance();
        Assert.True(loading.gameObject.activeSelf);
        Assert.True(loading.transform.Find("label_connecting").gameObject.activeSelf);
        LoadingProxy.getInstance().show(LoadingProxy.DISCONNECT);
        Assert.True(loading.transform.Find("label_disconnected").gameObject.activeSelf);
        Assert.False(loading.transform.Find("label_connecting").gameObject.activeSelf);
        StandInHost.RunSeconds(3.2f);
        Assert.False(loading.gameObject.activeSelf);

        LoadingProxy.getInstance().show("login");
        LoadingProxy.getInstance().showTimeout("login");
        Assert.False(loading.gameObject.activeSelf);
        Assert.Equal("连接超时", FindText(UnityEngine.Object.FindObjectOfType<TipView>(), "text_tip").text);
        LoadingProxy.getInstance().show("login");
        LoadingProxy.getInstance().hide();
        Assert.False(loading.gameObject.activeSelf);

        var view = new GameObject("view", typeof(RectTransform), typeof(TestModalView));
        LayerManager.getInstance().addChild(view.transform, LayerType.LAYER_SECOND);
        var bg = new GameObject("bg", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ModalPanelBg));
        bg.transform.SetParent(view.transform, false);
        StandInHost.RunFrames(1);
        Assert.True(StandInHost.Click(bg));
        Assert.Equal(1, view.GetComponent<TestModalView>().removed);
        Assert.False(loading.gameObject.activeSelf);
        Assert.Empty(StandInHost.Exceptions);
    }
}
