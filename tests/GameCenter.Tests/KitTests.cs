using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using common;
using component;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The kit the screens and games are made of: controls, fitting, effects, the game-round model, platform calls, the licence.</summary>
public class KitTests
{
    /// <summary>A canvas above the kiosk's for a control's layout.</summary>
    static Transform Canvas()
    {
        var go = new GameObject("KitCanvas", typeof(Canvas), typeof(GraphicRaycaster));
        go.GetComponent<Canvas>().sortingOrder = 1000;
        return go.transform;
    }

    /// <summary>A UI object with a size at a local position.</summary>
    internal static GameObject Node(string name, Transform parent, float x, float y, float w, float h, params Type[] types)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.localPosition = new Vector3(x, y, 0);
        rt.sizeDelta = new Vector2(w, h);
        foreach (Type t in types) go.AddComponent(t);
        return go;
    }

    /// <summary>An inactive root for a control: its script is added when the layout is complete, then it is activated.</summary>
    static GameObject Root(string name, Transform parent, float w, float h)
    {
        GameObject go = Node(name, parent, 0, 0, w, h);
        go.SetActive(false);
        return go;
    }

    static T Activate<T>(GameObject root) where T : Component
    {
        T c = root.AddComponent<T>();
        root.SetActive(true);
        return c;
    }

    static GameObject Button(string name, Transform parent, float x, float y) => Node(name, parent, x, y, 40, 40, typeof(Image), typeof(Button));

    static Text Label(string name, Transform parent, float x, float y, float w = 40, float h = 40) => Node(name, parent, x, y, w, h, typeof(Text)).GetComponent<Text>();

    static void Click(GameObject go) => Assert.True(StandInHost.Click(go), go.name);

    /// <summary>A prefab of the test's own (animators' states live only in prefabs), instantiated.</summary>
    static GameObject Prefab(string json)
    {
        string assets = Path.Combine(Directory.GetCurrentDirectory(), "KitAssets");
        Directory.CreateDirectory(Path.Combine(assets, "Resources"));
        string name = "p" + Guid.NewGuid().ToString("N");
        File.WriteAllText(Path.Combine(assets, "Resources", name + ".prefab.json"), json);
        return UnityEngine.Object.Instantiate(Load<GameObject>(assets, name));
    }

    /// <summary>Art of the test's own (TestAssets/Resources).</summary>
    internal static Sprite Art(string path) => Load<Sprite>(Path.Combine(AppContext.BaseDirectory, "TestAssets"), path);

    /// <summary>A resource from the Resources folder under assets, the program's own Assets set back after.</summary>
    static T Load<T>(string assets, string path) where T : UnityEngine.Object
    {
        string old = StandInHost.DataPath;
        StandInHost.DataPath = assets;
        T loaded = Resources.Load<T>(path);
        StandInHost.DataPath = old;
        return loaded;
    }

    static readonly List<string> messages = new List<string>();

    static ModelMessageObserver Observe(params string[] types)
    {
        messages.Clear();
        return new ModelMessageObserver(types, messages.Add) { Enable = true };
    }

    [Fact]
    public void DateChooserShowsAMonthAndSelectsTheClickedDate()
    {
        using var kiosk = new Kiosk();
        GameObject root = Root("DateChooser", Canvas(), 280, 300);
        Transform t = root.transform;
        foreach (string b in new[] { "btn_prev_year", "btn_prev_month", "btn_next_month", "btn_next_year" })
        {
            Button(b, t, -120 + 80 * t.childCount, 140);
        }
        Text display = Label("text_display", t, 0, 140);
        Label("text_day1", t, -120, 100);
        GameObject cell = Node("cell", t, -120, 60, 40, 40, typeof(Image), typeof(Button));
        Label("text", cell.transform, 0, 0);
        cell.AddComponent<DateItemRenderer>();
        DateChooser chooser = Activate<DateChooser>(root);
        int changed = 0, scrolled = 0;
        chooser.onDateSelectChanged = () => changed++;
        chooser.onDateScroll = () => scrolled++;
        StandInHost.RunFrames(2, 0.02f);
        DateItemRenderer[] cells = root.GetComponentsInChildren<DateItemRenderer>(true);
        Assert.Equal(42, cells.Length);
        DateTime today = DateTime.Today;
        int first = (int)new DateTime(today.Year, today.Month, 1).DayOfWeek;
        Assert.True(cells[first + today.Day - 1].today);
        Assert.Equal(string.Format("{0}年{1}月", today.Year, today.Month), display.text);

        chooser.setMonth(2024, 2); // 2024-02-01 is a Thursday: Jan 28..31, Feb 1..29, Mar 1..9
        StandInHost.RunFrames(2, 0.02f);
        Assert.Equal(new[] { 28, 29, 30, 31, 1 }, cells.Take(5).Select(c => c.date));
        Assert.True(cells[3].gray && !cells[4].gray && cells[32].date == 29 && cells[33].gray && cells[41].date == 9);
        Assert.Equal(new[] { "日", "一", "二", "三", "四", "五", "六" }, root.GetComponentsInChildren<Text>(false).Where(x => x.name.StartsWith("text_day1")).Select(x => x.text));

        Click(cells[13].gameObject);
        Click(cells[14].gameObject);
        Assert.Equal(new DateTime(2024, 2, 11), chooser.selectedDate);
        Assert.Equal(new[] { new DateTime(2024, 2, 11) }, chooser.selectedDates);
        Assert.True(cells[14].selected && !cells[13].selected);
        Assert.Equal(2, changed);
        Click(cells[2].gameObject); // a January day: not this month's
        Assert.Equal(2, changed);

        chooser.allowMultipleSelection = true;
        Click(cells[15].gameObject);
        Assert.Equal(new[] { new DateTime(2024, 2, 11), new DateTime(2024, 2, 12) }, chooser.selectedDates);
        Click(cells[15].gameObject);
        Assert.Equal(new[] { new DateTime(2024, 2, 11) }, chooser.selectedDates);

        chooser.disabledDays = new[] { 0 };
        chooser.disabledRanges = new[] { new DateRange(DateTime.MinValue, new DateTime(2024, 2, 22), new DateTime(2024, 2, 20)), new DateRange(new DateTime(2024, 3, 1), DateTime.MinValue, DateTime.MinValue) };
        StandInHost.RunFrames(2, 0.02f);
        Assert.Equal(new[] { 4, 11, 18, 20, 21, 22, 25 }, cells.Skip(4).Take(29).Where(c => !c.enable).Select(c => c.date));
        Click(cells[7].gameObject); // Sunday the 4th
        Assert.Equal(4, changed);

        chooser.firstDayOfWeek = 1;
        StandInHost.RunFrames(2, 0.02f);
        Assert.Equal(1, cells[3].date);
        Assert.Equal("一", root.transform.Find("text_day1").GetComponent<Text>().text);

        Click(t.Find("btn_next_month").gameObject);
        StandInHost.RunFrames(2, 0.02f);
        Assert.Equal((1, 3, "2024年3月"), (scrolled, chooser.displayedMonth, display.text));
        chooser.disabledRanges = new[] { new DateRange(DateTime.MinValue, DateTime.MinValue, new DateTime(2024, 3, 1)) }; // 截止到3月1日
        StandInHost.RunFrames(2, 0.02f);
        Assert.Equal(new[] { 1, 3, 10, 17, 24, 31 }, cells.Skip(4).Take(31).Where(c => !c.enable).Select(c => c.date));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void ListsRecycleRenderersAndPagesAndTabsFollowClicks()
    {
        using var kiosk = new Kiosk();
        Transform canvas = Canvas();
        GameObject list = Root("List", canvas, 200, 40);
        Transform content = Node("Content", Node("Viewport", list.transform, 0, 0, 200, 40).transform, 0, 0, 200, 40).transform;
        for (int i = 0; i < 2; i++)
        {
            Node("item" + i, content, 20 + 40 * i, 0, 40, 40, typeof(Text), typeof(MenuListItemRenderer));
        }
        Node("Scrollbar", list.transform, 0, -30, 200, 10, typeof(Scrollbar));
        ScrollListView view = Activate<ScrollListView>(list);
        view.setData(Enumerable.Range(0, 10).Select(i => new MenuListOption("", "item " + i)).ToList());
        string[] Shown() => content.GetComponentsInChildren<Text>().Select(x => x.text).ToArray();
        Assert.Equal(new[] { "item 0", "item 1", "item 2", "item 3", "item 4", "item 5" }, Shown());
        view.scrollToIndex(3);
        Assert.Equal(new[] { "item 3", "item 4", "item 5", "item 6", "item 7", "item 8" }, Shown());
        Assert.Equal(20f, content.GetComponentsInChildren<Text>()[0].transform.position.x - list.transform.position.x, 3);
        view.scrollToIndex(8); // 最后几项:滚到末尾
        Assert.Equal(new[] { "item 5", "item 6", "item 7", "item 8", "item 9" }, Shown());
        Assert.Equal(1f, list.transform.Find("Scrollbar").GetComponent<Scrollbar>().value, 3);
        list = Root("Column", canvas, 40, 200); // the same list, vertical
        content = Node("Content", Node("Viewport", list.transform, 0, 0, 40, 200).transform, 0, 0, 40, 200).transform;
        for (int i = 0; i < 2; i++)
        {
            Node("item" + i, content, 0, -20 - 40 * i, 40, 40, typeof(Text), typeof(MenuListItemRenderer));
        }
        Node("Scrollbar", list.transform, 30, 0, 10, 200, typeof(Scrollbar)).GetComponent<Scrollbar>().direction = Scrollbar.Direction.BottomToTop;
        view = Activate<ScrollListView>(list);
        view.setData(Enumerable.Range(0, 10).Select(i => new MenuListOption("", "item " + i)).ToList());
        Assert.Equal(new[] { "item 0", "item 1", "item 2", "item 3", "item 4", "item 5" }, Shown());
        view.scrollToIndex(3);
        Assert.Equal(new[] { "item 3", "item 4", "item 5", "item 6", "item 7", "item 8" }, Shown());
        Assert.Equal(-20f, content.GetComponentsInChildren<Text>()[0].transform.position.y - list.transform.position.y, 3);
        Assert.Equal(new[] { "第1页", "第2页" }, ObjectUtils.getMenuOptionsFromList(new List<int> { 1, 2 }, "第{0}页").Select(o => o.text));

        GameObject pager = Root("Pager", canvas, 400, 40);
        foreach (string b in new[] { "btn_first", "btn_prev", "btn_next", "btn_last" })
        {
            Button(b, pager.transform, -300 + 60 * pager.transform.childCount, -200);
        }
        Text page = Label("text_page", pager.transform, 0, -250, 100);
        PageButtonView pages = Activate<PageButtonView>(pager);
        var changes = new List<int>();
        pages.onPageChange = changes.Add;
        pages.setPage(0, 3);
        Assert.Equal("1/3", page.text);
        GameObject next = pager.transform.Find("btn_next").gameObject, prev = pager.transform.Find("btn_prev").gameObject;
        Click(prev);
        Click(next);
        Assert.Equal("2/3", page.text);
        Click(pager.transform.Find("btn_last").gameObject);
        Click(next);
        Assert.Equal(new[] { 1, 2 }, changes);
        Assert.False(next.GetComponent<Button>().enabled);
        pages.loop = true;
        Click(next);
        Assert.Equal(("1/3", 0), (page.text, changes.Last()));

        GameObject bar = Root("Tabbar", canvas, 300, 40);
        ToggleGroup group = bar.AddComponent<ToggleGroup>();
        for (int i = 0; i < 2; i++)
        {
            GameObject tab = Node("tab" + i, bar.transform, -100 + 100 * i, 300, 80, 40, typeof(Image), typeof(Toggle));
            tab.GetComponent<Toggle>().group = group;
            Label("label", tab.transform, 0, 0, 60, 30).raycastTarget = false;
        }
        Tabbar tabbar = Activate<Tabbar>(bar);
        var selections = new List<(int, int)>();
        tabbar.onSelectedChanged = (n, o) => selections.Add((n, o));
        tabbar.dataProvider = new[] { "A", "B", "C" };
        Toggle[] tabs = bar.GetComponentsInChildren<Toggle>(false);
        Assert.Equal(new[] { "A", "B", "C" }, tabs.Select(x => x.GetComponentInChildren<Text>().text));
        Assert.Equal(new[] { true, false, false }, tabs.Select(x => x.isOn));
        Click(tabs[2].gameObject);
        Assert.Equal((2, 0), selections[0]);
        Assert.Equal(2, tabbar.selectedIndex);
        Assert.Equal(FontStyle.Bold, tabs[2].GetComponentInChildren<Text>().fontStyle);
        tabbar.selectedIndex = 1;
        Assert.Equal(new[] { false, true, false }, tabs.Select(x => x.isOn));
        Assert.Equal(FontStyle.Normal, tabs[2].GetComponentInChildren<Text>().fontStyle);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void RepeatButtonRepeatsWhileHeldAndPointerTriggerRelaysEvents()
    {
        using var kiosk = new Kiosk();
        Transform canvas = Canvas();
        RepeatButton repeat = Node("repeat", canvas, 0, 0, 80, 40, typeof(Image), typeof(RepeatButton)).GetComponent<RepeatButton>();
        int fired = 0;
        repeat.onMouseDownHandler = b => fired++;
        StandInHost.RunFrames(1, 0.02f);
        Click(repeat.gameObject); // down, up: once
        StandInHost.RunSeconds(1, 0.02f);
        Assert.Equal(1, fired);

        var hold = new PointerEventData(EventSystem.current);
        repeat.GetComponent<EventTrigger>().OnPointerDown(hold);
        StandInHost.RunSeconds(0.45f, 0.02f);
        Assert.Equal(2, fired);
        StandInHost.RunSeconds(0.1f, 0.02f);
        Assert.Equal(3, fired);
        StandInHost.RunSeconds(0.5f, 0.02f);
        Assert.Equal(8, fired);
        repeat.GetComponent<EventTrigger>().OnPointerUp(hold);
        StandInHost.RunSeconds(1, 0.02f);
        Assert.Equal(8, fired);
        repeat.GetComponent<EventTrigger>().OnPointerDown(hold);
        repeat.stop();
        StandInHost.RunSeconds(1, 0.02f);
        Assert.Equal(9, fired);

        PointerEventTrigger trigger = Node("trigger", canvas, 0, 200, 80, 40, typeof(Image), typeof(PointerEventTrigger)).GetComponent<PointerEventTrigger>();
        var events = new List<string>();
        trigger.onPointerDownHandler = e => events.Add("down");
        trigger.onPointerUpHandler = e => events.Add("up");
        trigger.onClickHandler = e => events.Add("click " + e.pointerPress.name);
        Click(trigger.gameObject);
        Assert.Equal(new[] { "down", "up", "click trigger" }, events);
    }

    [Fact]
    public void SpriteSheetLaysOutDigitsAndScoreFloatsAway()
    {
        using var kiosk = new Kiosk();
        Sprite[] digits = Enumerable.Range(0, 12).Select(i => Art("kit/digit" + i)).ToArray(); // 1 unit wide
        GameObject go = new GameObject("score");
        go.SetActive(false);
        SpriteRenderer first = new GameObject("digit", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        first.sprite = digits[0];
        first.transform.SetParent(go.transform, false);
        SpriteSheet sheet = go.AddComponent<SpriteSheet>();
        sheet.sprites = digits;
        sheet.gap = 0.5f;
        ScoreSheet score = Activate<ScoreSheet>(go);

        sheet.setValue(-25, AlignType.RIGHT, true);
        SpriteRenderer[] shown = go.GetComponentsInChildren<SpriteRenderer>(false);
        Assert.Equal(new[] { "digit11", "digit2", "digit5" }, shown.Select(r => r.sprite.name));
        Assert.Equal(new[] { -3.5f, -2f, -0.5f }, shown.Select(r => r.transform.localPosition.x));
        sheet.setValue("7", AlignType.LEFT);
        Assert.Equal(new[] { 0f }, go.GetComponentsInChildren<SpriteRenderer>(false).Select(r => r.transform.localPosition.x));

        score.UpdateScore(30);
        shown = go.GetComponentsInChildren<SpriteRenderer>(false);
        Assert.Equal(new[] { "digit10", "digit3", "digit0" }, shown.Select(r => r.sprite.name));
        Assert.Equal(new[] { -1.5f, 0f, 1.5f }, shown.Select(r => r.transform.localPosition.x));
        StandInHost.RunSeconds(0.4f, 0.05f);
        Assert.Equal(Vector3.one, go.transform.localScale);
        StandInHost.RunSeconds(0.6f, 0.05f);
        Assert.True(go == null);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void CanvasesFitTheScreenAspectAndResizesAreReported()
    {
        using var kiosk = new Kiosk();
        CanvasScaler scaler = GameObject.Find(LayerType.LAYER_BASE.ToString()).GetComponent<CanvasScaler>();
        StandInHost.SetScreen(1280, 1024);
        StandInHost.RunFrames(2);
        Assert.Equal(0f, scaler.matchWidthOrHeight);
        StandInHost.SetScreen(2560, 1080);
        StandInHost.RunFrames(2);
        Assert.Equal(1f, scaler.matchWidthOrHeight);
        new ModelBase().UpdateModel(ModelMessageType.FULLSCREEN_EXIT);
        Assert.Equal((1920, 1080, false), (UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.Screen.fullScreen));
        new ModelBase().UpdateModel(ModelMessageType.FULLSCREEN_ENTER);
        Assert.Equal((2560, true), (UnityEngine.Screen.width, UnityEngine.Screen.fullScreen));

        Transform canvas = Canvas();
        RectTransformResizeListener listener = Node("listener", canvas, 0, 0, 100, 100, typeof(RectTransformResizeListener)).GetComponent<RectTransformResizeListener>();
        var resized = new List<GameObject>();
        listener.OnResizeCallback = resized.Add;
        StandInHost.RunFrames(1);
        ((RectTransform)listener.transform).sizeDelta = new Vector2(200, 100);
        StandInHost.RunFrames(2);
        Assert.Equal(new[] { listener.gameObject }, resized);

        GameObject bg = Root("bg", canvas, 10, 10);
        bg.AddComponent<RawImage>().texture = new Texture2D(400, 300);
        Activate<BgUniformFill>(bg).Type = BgUniformFill.SizeType.rawImage;
        StandInHost.RunFrames(1);
        Assert.Equal(new Vector2(2560, 1920), ((RectTransform)bg.transform).rect.size);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void ParticleAndSpriteEffectsCallKeyFramesThenComplete()
    {
        using var kiosk = new Kiosk();
        GameObject particle = new GameObject("particle");
        particle.SetActive(false);
        particle.AddComponent<ParticleSystem>();
        ParticleEffect pe = particle.AddComponent<ParticleEffect>();
        pe.AutoDestroy = true;
        var calls = new List<string>();
        pe.AddKeyFrame(2f, (e, p) => calls.Add(p + "@" + Time.time.ToString("0.0")), "b");
        pe.AddKeyFrame(1f, (e, p) => calls.Add(p + "@" + Time.time.ToString("0.0")), "a");
        pe.completeHandler = e => calls.Add("done@" + Time.time.ToString("0.0"));
        float start = Time.time;
        particle.SetActive(true);
        StandInHost.RunSeconds(5.5f, 0.25f);
        Assert.Equal(new[] { "a@" + (start + 1).ToString("0.0"), "b@" + (start + 2).ToString("0.0"), "done@" + (start + 5).ToString("0.0") }, calls);
        Assert.True(particle == null);

        GameObject sprite = Prefab("{ \"name\": \"fx\", \"components\": [ { \"type\": \"Animator\", \"m_States\": [ { \"name\": \"Explode\", \"length\": 2 } ] }, { \"type\": \"SpriteEffectWithCallback\", \"AutoDisable\": true } ] }");
        SpriteEffectWithCallback se = sprite.GetComponent<SpriteEffectWithCallback>();
        UnityEngine.Object.Instantiate(sprite); // 另一个特效用同一个动画片段
        calls.Clear();
        start = Time.time;
        se.AddKeyFrame(0.5f, (e, p) => calls.Add(p + "@" + (Time.time - start).ToString("0.0")), "half");
        se.AddKeyFrame(0.9f, (e, p) => calls.Add(p + "@" + (Time.time - start).ToString("0.0")), "late");
        se.completeHandler = e => calls.Add("done@" + (Time.time - start).ToString("0.0"));
        StandInHost.RunSeconds(0.9f, 0.1f);
        Assert.Empty(calls);
        StandInHost.RunSeconds(1.4f, 0.1f);
        Assert.Equal(new[] { "half@1.0", "late@1.8", "done@2.0" }, calls);
        Assert.False(sprite.activeSelf);

        GameObject plain = Prefab("{ \"name\": \"fx2\", \"components\": [ { \"type\": \"Animator\", \"m_States\": [ { \"name\": \"Hit\", \"length\": 1 } ] }, { \"type\": \"SpriteEffect\", \"AutoDestroy\": true }, { \"type\": \"AnimationEventState\" } ] }");
        UnityEngine.Object.Instantiate(plain);
        AnimationEventState state = plain.GetComponent<AnimationEventState>();
        AnimationClip clip = plain.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip;
        clip.AddEvent(new AnimationEvent { time = 0.4f, functionName = "PlayEvent" });
        clip.AddEvent(new AnimationEvent { time = 0.9f, functionName = "PlayEnd" });
        calls.Clear();
        state.animationEventHandler = v => calls.Add("event");
        state.animationEndHandler = v => calls.Add("end");
        plain.GetComponent<SpriteEffect>().CompleteCallback = g => calls.Add("complete " + g.name);
        StandInHost.RunSeconds(1.2f, 0.1f);
        Assert.Equal(new[] { "event", "end", "complete fx2(Clone)" }, calls);
        Assert.True(plain == null);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void BannersCloudsAndMoversPlayOutTheirTweens()
    {
        using var kiosk = new Kiosk();
        Transform canvas = Canvas();
        GameObject banner = Root("GameStart", canvas, 1920, 1080);
        banner.AddComponent<Image>();
        var start = banner.AddComponent<CommonGameStart>();
        start.TopLight = (RectTransform)Node("Top", banner.transform, 0, 300, 400, 20).transform;
        start.BottomLight = (RectTransform)Node("Bottom", banner.transform, 0, -300, 400, 20).transform;
        Transform rounds = Node("Rounds", banner.transform, 0, 0, 600, 200).transform;
        start.Rounds = new[] { -100, 100 }.Select(x => (RectTransform)Node("Round", rounds, x, 0, 200, 200, typeof(Image)).transform).ToArray();
        banner.SetActive(true);
        StandInHost.RunSeconds(1f, 0.05f);
        Assert.Equal(new[] { -100f, 100f }, start.Rounds.Select(r => Mathf.Round(r.localPosition.x)));
        Assert.Equal(1f, banner.GetComponent<CanvasRenderer>().GetAlpha());
        StandInHost.RunSeconds(3f, 0.05f);
        Assert.True(banner == null);

        GameObject over = Node("GameOver", canvas, 0, 0, 1920, 1080, typeof(Image));
        Node("Over", over.transform, 0, 0, 400, 200, typeof(Image));
        over.AddComponent<CommonGameOver>();
        StandInHost.RunSeconds(3.5f, 0.05f);
        Assert.True(over != null && over.GetComponent<CanvasRenderer>().GetAlpha() < 1f);
        StandInHost.RunSeconds(1f, 0.05f);
        Assert.True(over == null);

        GameObject sky = Root("Sky", canvas, 1000, 600);
        HorizontalMoveCloud cloud = sky.AddComponent<HorizontalMoveCloud>();
        cloud.InitCloud = Node("Cloud", sky.transform, 0, 0, 200, 100, typeof(Image)).transform;
        cloud.CloudSprites = new[] { Art("kit/cloud") };
        sky.SetActive(true);
        StandInHost.RunFrames(2);
        Transform[] clouds = sky.GetComponentsInChildren<RectTransform>(false).Where(r => r.name.StartsWith("Cloud")).ToArray();
        Assert.True(clouds.Length > 3);
        float x0 = clouds[0].localPosition.x;
        StandInHost.RunFrames(1);
        Assert.Equal(x0 + 2, clouds[0].localPosition.x);
        StandInHost.RunFrames(600);
        Assert.All(clouds, c => Assert.True(c.localPosition.x <= 700));

        GameObject walker = Root("Walker", canvas, 100, 100);
        var mover = walker.AddComponent<MoveTargetHorizontal>();
        mover.LeftPosition = Node("L", canvas, -500, 0, 1, 1).transform;
        mover.RightPosition = Node("R", canvas, 500, 0, 1, 1).transform;
        (mover.durationMin, mover.durationMax, mover.delay, mover.AppearSoundNames) = (1, 1, 0.5f, new[] { "hint" });
        walker.SetActive(true);
        StandInHost.RunSeconds(0.3f, 0.05f);
        Assert.Equal(walker.transform.localScale.x < 0 ? -500 : 500, walker.transform.localPosition.x);
        Assert.False(AudioPlayer.instance.GetComponentsInChildren<AudioSource>(true).Any(s => s.isPlaying));
        StandInHost.RunSeconds(0.3f, 0.05f);
        Assert.Contains(AudioPlayer.instance.GetComponentsInChildren<AudioSource>(true), s => s.isPlaying); // the appear sound
        StandInHost.RunSeconds(0.4f, 0.05f);
        Assert.InRange(walker.transform.localPosition.x, -100, 100);

        GameObject hbd = new GameObject("HBD");
        GameObject goal = new GameObject("Goal");
        goal.transform.position = new Vector3(10, 0, 0);
        GameObject loading = new GameObject("Loading");
        loading.SetActive(false);
        SceneLoading scene = loading.AddComponent<SceneLoading>();
        (scene.HBD, scene.Destination) = (hbd.transform, goal.transform);
        GameObject cube = new GameObject("Cube", typeof(RotateCube));
        Transform nose = new GameObject("Nose").transform;
        nose.SetParent(cube.transform, false);
        nose.localPosition = new Vector3(0, 0, 1);
        loading.SetActive(true);
        StandInHost.SetAxis("Horizontal", 1);
        StandInHost.RunSeconds(2.1f, 0.1f);
        StandInHost.SetAxis("Horizontal", 0);
        Assert.True(scene.Arrival);
        Assert.Equal(goal.transform.position, hbd.transform.position);
        Assert.True(nose.position.x > 0.1f);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void AssetsGCDestroysItsAssetsOnGameGC()
    {
        using var kiosk = new Kiosk();
        AssetsGC gc = new GameObject("gc", typeof(AssetsGC)).GetComponent<AssetsGC>();
        GameObject a = new GameObject("a"), b = new GameObject("b"), c = new GameObject("c");
        gc.AddGcAsset(a, b);
        gc.AddGcAssets(new[] { c });
        new ModelBase().UpdateModel(ModelMessageType.GAME_GC);
        Assert.True(a == null && b == null && c == null);
    }

    [Fact]
    public void GameRoundModelKeepsScoreCoinsAndConfigsAndSendsItsMessages()
    {
        string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        using var kiosk = new Kiosk();
        try
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", kiosk.Folder); // Config's files go to %APPDATA%
            CommonModel model = CommonModel.getInstance();
            using var observer = new Disposer(Observe(EventName.GAME_START, EventName.GAME_SCORE_UPDATE, EventName.GAME_AUTO_UPDATE, EventName.GAME_OVER,
                EventName.GAME_FAIL, EventName.GAME_RESULT, EventName.GAME_TEST_QUIT, EventName.LEFT_PAY_COIN, EventName.Right_PAY_COIN, EventName.GAME_SETTING_ADJUST_UPDATE));
            model.Init();
            model.Start();
            model.Score = -3;
            Assert.Equal(0, model.Score);
            model.Score = 7;
            model.Auto = true;
            model.End();
            Assert.True(model.IsStarted && model.IsEnded && !model.Auto && model.Score == 7);
            model.GameOver();
            model.GameFail();
            model.GameResult();
            model.GameQuit();
            model.PayCoin(0, 2);
            model.PayCoin(1, 1);
            model.GameSettingAdjustUpdate(new GameRoundSetting { GameDuration = 90 });
            Assert.Equal(new[] { EventName.GAME_START, EventName.GAME_SCORE_UPDATE, EventName.GAME_SCORE_UPDATE, EventName.GAME_AUTO_UPDATE, EventName.GAME_AUTO_UPDATE,
                EventName.GAME_OVER, EventName.GAME_OVER, EventName.GAME_FAIL, EventName.GAME_RESULT, EventName.GAME_TEST_QUIT, EventName.LEFT_PAY_COIN, EventName.Right_PAY_COIN,
                EventName.GAME_SETTING_ADJUST_UPDATE }, messages);
            Assert.Equal((2, 1, 90f), (model.LeftCoin, model.RightCoin, model.GameSettingAdjustValue.GameDuration));
            model.Init();
            Assert.False(model.IsStarted || model.IsEnded || model.Score != 0);

            StandInHost.RunFrames(1);
            Assert.False(model.CheckClosingClick(new Vector3(100, 100)));
            Assert.True(model.CheckClosingClick(new Vector3(150, 100)));
            Assert.False(model.CheckClosingClick(new Vector3(400, 100)));
            StandInHost.RunSeconds(1.1f, 0.1f);
            Assert.False(model.CheckClosingClick(new Vector3(100, 100)));

            Transform canvas = Canvas();
            var placed = new List<Transform> { Node("p", canvas, 0, 0, 100, 100).transform };
            for (int i = 0; i < 5; i++)
            {
                Vector3 p = model.RandomPositionDonotClosing(new Rect { width = 100, height = 100 }, new Rect { width = 1000, height = 800 }, placed);
                Assert.True(Mathf.Abs(p.x) <= 450 && Mathf.Abs(p.y) <= 350);
                Assert.DoesNotContain(placed, t => Mathf.Abs(t.localPosition.x - p.x) < 100 && Mathf.Abs(t.localPosition.y - p.y) < 100);
                placed.Add(Node("p", canvas, p.x, p.y, 100, 100).transform);
            }

            Assert.Equal(120f, model.ReadGameSettingConfig().GameDuration);
            model.SaveGameSettingConfig(new GameRoundSetting { GameDuration = 45, ResultDuration = 5 });
            Assert.Equal((45f, 5f), (model.ReadGameSettingConfig().GameDuration, model.ReadGameSettingConfig().ResultDuration));
            Assert.Equal(1, model.ReadPlayConfig().PayCoin);
            Assert.Equal(1, model.NeedCoin);
            model.ReadPlayConfig().PayCoin = 3;
            model.SavePlayConfig();
            Assert.True(File.Exists(Path.Combine(kiosk.Folder, Config.APP_FOLDER, Config.PLAY_CONFIG_FILE_NAME)));

            GameObject marker = new GameObject("marker");
            model.LoadGameScene(1);
            Assert.Equal(1, model.CurrentGameIndex);
            Assert.True(marker == null);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<UIGameCenter>());
            model.Reset();
            Assert.Equal(0, model.CurrentGameIndex);
            using var again = new Kiosk(kiosk.Folder);
            Assert.Equal(3, CommonModel.getInstance().ReadPlayConfig().PayCoin);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }
    }

    sealed class Disposer : IDisposable
    {
        readonly ModelMessageObserver observer;
        public Disposer(ModelMessageObserver observer) { this.observer = observer; }
        public void Dispose() { observer.Enable = false; }
    }

    class ActionCarer : ModelMessageCarer
    {
        public int heard;
        public override string[] CareMessages { get { return null; } }
        public override MessageAction[] CareMessageActions { get { return new[] { new MessageAction(EventName.GAME_OVER, m => heard++) }; } }
    }

    [Fact]
    public void ModelMessagesReachEveryObserverWhileOneLeavesAndActionOnlyCarers()
    {
        using var kiosk = new Kiosk();
        ModelMessageObserver leaving = null;
        leaving = new ModelMessageObserver(new[] { EventName.GAME_OVER }, m => leaving.Enable = false) { Enable = true };
        int heard = 0;
        using var staying = new Disposer(new ModelMessageObserver(new[] { EventName.GAME_OVER }, m => heard++) { Enable = true });
        ActionCarer carer = new GameObject("carer").AddComponent<ActionCarer>();
        CommonModel.getInstance().GameOver();
        Assert.Equal((1, 1), (heard, carer.heard));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void PlatformCallsOnWindowsSayTheFeatureIsOff()
    {
        using var kiosk = new Kiosk();
        PlatformUtils platform = PlatformUtils.getInstance();
        Assert.False(platform.callPhoneEnable || platform.callQQEnable || platform.callWebchatEnable || platform.setClipboardEnable || platform.setVibratorEnable || platform.setWakelockEnable);
        platform.callQQ("10000");
        StandInHost.RunSeconds(0.5f);
        Assert.Contains("功能未开启", StandInHost.ScreenText());
        StandInHost.RunSeconds(3f);
        Assert.DoesNotContain("功能未开启", StandInHost.ScreenText());
        platform.setVibrator();
        platform.setWakelock(true);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void TemporaryLicenceQuitsAfterHalfAnHourToAnHourOrWhenDisabled()
    {
        using var kiosk = new Kiosk();
        StandInHost.Reset(); // the licence alone on the seat's data: an hour of the kiosk is not part of it
        new GameObject("TestRuntime", typeof(TestRuntime));
        StandInHost.RunFrames(2);
        Assert.Contains("进入临时授权", File.ReadAllText(Application.consoleLogPath));
        StandInHost.RunSeconds(1800, 10);
        Assert.False(StandInHost.QuitRequested);
        StandInHost.RunSeconds(1810, 10);
        Assert.True(StandInHost.QuitRequested);
        Assert.Contains("临时授权结束,即将退出程序", File.ReadAllText(Application.consoleLogPath));

        using var again = new Kiosk();
        GameObject licence = new GameObject("TestRuntime", typeof(TestRuntime));
        StandInHost.RunFrames(2);
        licence.SetActive(false);
        Assert.True(StandInHost.QuitRequested);
    }
}
