// The host's part (stands in for the Unity player loading the game-centre scene): builds the
// scene's objects with every public field wired, inactive, then activates them as a loaded scene.
using System;
using System.Collections.Generic;
using common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

public static class GameCenterScene
{
    static readonly List<GameObject> roots = new List<GameObject>();

    public static void Build()
    {
        roots.Clear();
        Root("Log", typeof(Log)); // wakes first: every part writes to Log.Instance from its Awake or constructor (script execution order)
        if (UnityEngine.Object.FindObjectOfType<CommonController>() == null)
        {
            Root("CommonController", typeof(CommonController));
        }
        GameObject camera = Root("Main Camera", typeof(Camera), typeof(TransparencyCamera));
        camera.tag = "MainCamera";
        camera.GetComponent<TransparencyCamera>().enabled = false;
        Root("EventSystem", typeof(EventSystem));
        Root("ScreenSizeInit", typeof(ui.game.ScreenSizeInit));
        Root("GameVideoPlayer", typeof(VideoPlayer), typeof(GameVideoPlayer));
        AudioPlayer audio = Root("AudioPlayer", typeof(AudioPlayer)).GetComponent<AudioPlayer>();
        audio.Audios = new[] { Resources.Load<AudioClip>("Audio/hint") };
        foreach (Type part in new[] { typeof(HttpRequest), typeof(CheckUpdate), typeof(CheckUpdateNewGame), typeof(UsbUpdateGame),
                                      typeof(ProcessGuard), typeof(GameExit), typeof(ChargeSerialPort) })
        {
            Root(part.Name, part);
        }

        Transform canvas = Root("Canvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster)).transform;
        canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        Stretch(canvas);
        BuildIdleVideo(canvas);
        BuildGameCenter(canvas);

        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
    }

    static void BuildGameCenter(Transform canvas)
    {
        GameObject go = Node("GameCenter", canvas, typeof(Image), typeof(UIGameCenter));
        Stretch(go.transform);
        UIGameCenter ui = go.GetComponent<UIGameCenter>();
        Transform t = go.transform;
        ui.TextVersion = Label("TextVersion", t, new Vector2(-860, 510));
        ui.TextDeviceId = Label("TextDeviceId", t, new Vector2(-660, 510));
        ui.TextStatus = Label("TextStatus", t, new Vector2(0, -510));
        ui.TextRemainsTime = Label("TextRemainsTime", t, new Vector2(700, 510));
        ui.TextLogoutCountdown = Label("TextLogoutCountdown", t, new Vector2(700, 470));
        ui.TextLogoutCountdown.gameObject.SetActive(false);
        ui.GoOffline = Label("GoOffline", t, new Vector2(0, 470), "离线中").gameObject;
        ui.GoOffline.SetActive(false);
        ui.BtnTestAddTime = Node("BtnTestAddTime", t, typeof(Image), typeof(Button)).GetComponent<Button>();
        Label("Text", ui.BtnTestAddTime.transform, new Vector2(0, 0), "加时");
        ui.BtnTestAddTime.gameObject.SetActive(false);
        ui.GoPlayerInfo = Node("GoPlayerInfo", t);
        ui.RawimageHead = Node("RawimageHead", ui.GoPlayerInfo.transform, typeof(RawImage)).GetComponent<RawImage>();
        ui.TextPlayerName = Label("TextPlayerName", ui.GoPlayerInfo.transform, new Vector2(80, 0));
        ui.GoLoginTip = Label("GoLoginTip", t, new Vector2(700, 300), "微信扫码登录").gameObject;
        ui.QrCode = Node("QrCode", t, typeof(RawImage), typeof(QRCodeGenerator)).GetComponent<QRCodeGenerator>();
        Place(ui.QrCode.transform, new Vector2(700, 100), new Vector2(256, 256));

        Transform tabs = Node("Tabs", t, typeof(ToggleGroup)).transform;
        Place(tabs, new Vector2(0, 420), new Vector2(1600, 60));
        ui.ToggleRecomment = Tab("ToggleRecomment", tabs, true);
        ui.ToggleOther = Tab("ToggleOther", tabs, false);

        GameObject list = Node("ScrollViewList", t, typeof(ScrollRect));
        Place(list.transform, new Vector2(-200, -40), new Vector2(1400, 820));
        ScrollRect scroll = list.GetComponent<ScrollRect>();
        scroll.viewport = (RectTransform)Node("Viewport", list.transform).transform;
        Place(scroll.viewport, new Vector2(0, 0), new Vector2(1400, 820));
        scroll.content = (RectTransform)Node("Content", scroll.viewport, typeof(GridLayoutGroup), typeof(ContentSizeFitter)).transform;
        GridLayoutGroup grid = scroll.content.GetComponent<GridLayoutGroup>();
        grid.constraintCount = 4;
        grid.cellSize = new Vector2(330, 260);
        grid.spacing = new Vector2(20, 20);
        ui.ScrollViewList = scroll;
        ui.GameItems = new[] { BuildGameItem(scroll.content) };

        ui.GameInfo = BuildGameInfo(t);
        ui.GameLoading = Node("GameLoading", t, typeof(Image), typeof(UIGameLoading));
        RectTransform progress = (RectTransform)Node("Progress", ui.GameLoading.transform, typeof(Image)).transform;
        Place(progress, new Vector2(0, -400), new Vector2(1200, 20));
        ui.GameLoading.GetComponent<UIGameLoading>().tProgress = progress;
        ui.GameLoading.SetActive(false);
        ui.GameHelp = BuildGameHelp(t);
        ui.GameShutdown = Node("GameShutdown", t, typeof(Image), typeof(UIShutdownTip));
        ui.GameShutdown.GetComponent<UIShutdownTip>().TextShutdown = Label("TextShutdown", ui.GameShutdown.transform, new Vector2(0, 0));
        ui.GameShutdown.SetActive(false);
    }

    static GameItem BuildGameItem(Transform content)
    {
        GameObject go = Node("GameItem", content, typeof(Image), typeof(GameItem));
        go.tag = common.constant.Tag.Target;
        GameItem item = go.GetComponent<GameItem>();
        item.RawimgIcon = Node("RawimgIcon", go.transform, typeof(RawImage)).GetComponent<RawImage>();
        item.RawimgVideo = Node("RawimgVideo", go.transform, typeof(RawImage)).GetComponent<RawImage>();
        item.GoSelected = Node("GoSelected", go.transform, typeof(Image));
        item.TextName = Label("TextName", go.transform, new Vector2(0, -110));
        item.tFlag = Node("Flags", go.transform).transform;
        foreach (string flag in new[] { "双人", "存档", "双人存档" })
        {
            Label(flag, item.tFlag, new Vector2(120, 110), flag);
        }
        foreach (Graphic graphic in go.GetComponentsInChildren<Graphic>(true))
        {
            graphic.raycastTarget = graphic.gameObject == go;
        }
        return item;
    }

    static GameObject BuildGameInfo(Transform parent)
    {
        GameObject go = Node("GameInfo", parent, typeof(Image), typeof(UIGameInfo));
        UIGameInfo info = go.GetComponent<UIGameInfo>();
        Transform t = go.transform;
        info.ImageIcon = Node("ImageIcon", t, typeof(Image)).GetComponent<Image>();
        info.RawimgVideo = Node("RawimgVideo", t, typeof(RawImage)).GetComponent<RawImage>();
        info.TextDesc = Label("TextDesc", t, new Vector2(0, 200));
        info.TextTime = Label("TextTime", t, new Vector2(0, 160));
        info.TextKeyHelp = Label("TextKeyHelp", t, new Vector2(0, -100));
        info.TextKeyDesc = Label("TextKeyDesc", t, new Vector2(0, -140));
        Keys(t, info);
        go.SetActive(false);
        return go;
    }

    static GameObject BuildGameHelp(Transform parent)
    {
        GameObject go = Node("GameHelp", parent, typeof(Image), typeof(UIGameHelp));
        UIGameHelp help = go.GetComponent<UIGameHelp>();
        Transform t = go.transform;
        help.TextTime = Label("TextTime", t, new Vector2(0, 400));
        help.goShutdown = Node("goShutdown", t);
        help.TextShutdown = Label("TextShutdown", help.goShutdown.transform, new Vector2(0, 0));
        help.goShutdown.SetActive(false);
        help.goQrcode = Node("goQrcode", t);
        help.QRCode = Node("QRCode", help.goQrcode.transform, typeof(RawImage), typeof(QRCodeGenerator)).GetComponent<QRCodeGenerator>();
        help.goKeyDesc = Node("goKeyDesc", t);
        Transform keys = help.goKeyDesc.transform;
        help.TextKeyHelp = Label("TextKeyHelp", keys, new Vector2(0, -100));
        help.TextKeyDesc = Label("TextKeyDesc", keys, new Vector2(0, -140));
        Keys(keys, help);
        go.SetActive(false);
        return go;
    }

    static void BuildIdleVideo(Transform canvas)
    {
        GameObject go = Node("GameIdleVideoPlayer", canvas, typeof(Image), typeof(VideoPlayer), typeof(GameIdleVideoPlayer));
        Stretch(go.transform);
        Stretch(Node("RenderImage", go.transform, typeof(RawImage)).transform);
        GameIdleVideoPlayer idle = go.GetComponent<GameIdleVideoPlayer>();
        idle.GoQrcode = Node("GoQrcode", go.transform);
        idle.QRCode = Node("QRCode", idle.GoQrcode.transform, typeof(RawImage), typeof(QRCodeGenerator)).GetComponent<QRCodeGenerator>();
        idle.TextDeviceId = Label("TextDeviceId", go.transform, new Vector2(-860, 510));
    }

    /// <summary>The key legend texts (fields TextLT ... TextAxis3 of the details and help views).</summary>
    static void Keys(Transform parent, MonoBehaviour view)
    {
        string[] names = { "LT", "LB", "RT", "RB", "Y", "B", "A", "X", "Start", "Axis1", "Axis2", "Axis3" };
        for (int i = 0; i < names.Length; i++)
        {
            view.GetType().GetField("Text" + names[i]).SetValue(view, Label("Text" + names[i], parent, new Vector2(-600 + i * 100, -300)));
        }
    }

    static Toggle Tab(string name, Transform tabs, bool on)
    {
        Toggle toggle = Node(name, tabs, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
        Label("Label", toggle.transform, new Vector2(0, 0));
        toggle.group = tabs.GetComponent<ToggleGroup>();
        toggle.isOn = on;
        return toggle;
    }

    static GameObject Root(string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        roots.Add(go);
        return go;
    }

    static GameObject Node(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    static Text Label(string name, Transform parent, Vector2 position, string text = "")
    {
        Text label = Node(name, parent, typeof(Text)).GetComponent<Text>();
        label.text = text;
        Place(label.transform, position, new Vector2(200, 40));
        return label;
    }

    static void Place(Transform t, Vector2 position, Vector2 size)
    {
        RectTransform rt = (RectTransform)t;
        rt.localPosition = position;
        rt.sizeDelta = size;
    }

    static void Stretch(Transform t)
    {
        RectTransform rt = (RectTransform)t;
        rt.anchorMin = new Vector2(0, 0);
        rt.anchorMax = new Vector2(1, 1);
        rt.sizeDelta = new Vector2(0, 0);
    }
}
