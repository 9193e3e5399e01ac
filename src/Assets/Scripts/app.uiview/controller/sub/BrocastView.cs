/*
 * Scrolls broadcast messages from right to left across a strip, one text per message. New
 * BrocastOptions go into a waiting list, which is sorted by priority on the next showNext call.
 * showNext moves the last waiting entry into the showing list only once the previous text has
 * moved far enough along. Each shown text is a clone of the hidden text_tip template; when its
 * ContentSizeFitterWithEvent reports a real size, onResize records the width and places it past
 * the right edge. FixedUpdate then moves the texts, destroys those that have left, starts the next
 * one, and hides the view when nothing remains; static open/close drive one shared instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class BrocastView : ModelMessageCarer {
    /// <summary>
    /// Width of this view's own rect, read fresh on every use, so the layout follows any resizing
    /// of the strip.
    /// </summary>
    private float brocastWidth { get { return (transform as RectTransform).rect.width; } }
    private Text text_tip;
    private float brocastY;
    private float step = 1f;
    /// <summary>
    /// Sorted ascending by BrocastCompare, so the entry taken from the end has the highest priority
    /// and, among equal priorities, the lowest index.
    /// </summary>
    private List<BrocastOption> waitingOptions = new List<BrocastOption>();
    private List<BrocastOption> showingOptions = new List<BrocastOption>();
    /// <summary>
    /// Set by add and cleared once showNext has sorted, so the list is sorted only after new
    /// entries arrive.
    /// </summary>
    private bool listDirty;

    protected override void Awake() {
        base.Awake();
        foreach (Transform t in GetComponentsInChildren<Transform>(true)) {
            switch (t.name) {
                case "text_tip":
                    text_tip = t.GetComponent<Text>();
                    text_tip.text = "";
                    text_tip.gameObject.SetActive(false);
                    break;
            }
        }
        // All clones reuse the template's y, so every message runs along the same line.
        brocastY = text_tip.transform.localPosition.y;
        text_tip.transform.GetComponent<ContentSizeFitterWithEvent>().onResize += onResize;
        // The view fades in each time it awakes.
        FadeAlpha(0f, 1f, 0.5f);
    }
    
    /// <summary>
    /// Fires for any resized text, but only the first non-zero size of a text that is showing and
    /// not yet inited is used; later resizes are ignored.
    /// </summary>
    private void onResize(Transform transform) {        
        RectTransform textTransform = transform as RectTransform;
        if (textTransform == null || textTransform.rect.width == 0 || textTransform.rect.height == 0) return;
        foreach (BrocastOption option in showingOptions) {
            if (option.text.rectTransform == textTransform && !option.inited) {
                option.inited = true;
                option.textWidth = textTransform.rect.width;
                // Puts the text past the right edge with a 50-unit gap; with a strip 800 wide and
                // a text 200 wide, x = 400 + 100 + 50 = 550.
                option.text.rectTransform.localPosition = new Vector3(brocastWidth / 2 + option.textWidth / 2 + 50f, brocastY, 0);
                return;
            }
        }
    }

    private void Start() {
    }

    private void FixedUpdate() {
        int showingCount = showingOptions.Count;
        if (showingCount == 0) return;
        for (int i = 0; i < showingCount; i++) {
            BrocastOption showingOption = showingOptions[i];
            // Texts that have not yet had a size are left still, because their width is not known
            // yet.
            if (!showingOption.inited) continue;
            // Leaves once fully past the left edge: with widths 200 and 800 this is x <= -500.
            if (showingOption.text.rectTransform.localPosition.x <= -(showingOption.textWidth + brocastWidth) / 2f) {
                showingCount--;
                showingOptions.RemoveAt(i);
                // Stepping i and showingCount back keeps the loop on the element that slid into
                // slot i after the removal.
                i--;
                Destroy(showingOption.text.gameObject);
            } else {
                showingOption.text.rectTransform.Translate(new Vector3(-step, 0, 0));
            }
        }
        if (waitingOptions.Count > 0) {
            if (showingCount > 0) {
                // Only the newest shown text decides the spacing, since it is the one furthest to
                // the right.
                if (showNextEnable(showingOptions[showingCount-1])) {
                    showNext();
                }
            } else {
                showNext();
            }
        }
        if (showingOptions.Count == 0 && waitingOptions.Count == 0) {
            this.gameObject.SetActive(false);
        }
    }

    private bool showNextEnable(BrocastOption option) {
        if (!option.inited) return false;
        // The next text may start once this one's right edge plus its distance lies inside the
        // strip; with distance 100, width 200 and a strip 800 wide, this needs x < 200.
        return option.text.rectTransform.localPosition.x + option.distance + option.textWidth/2f < brocastWidth/2;
    }

    public void add(BrocastOption option) {
        if (!listDirty) listDirty = true;
        this.waitingOptions.Add(option);
        // Tries to show the new message at once; if spacing blocks it, FixedUpdate retries every
        // tick.
        showNext();
    }

    private void showNext() {
        int waitingCount = this.waitingOptions.Count;
        int showingCount = this.showingOptions.Count;
        if (waitingCount > 1 && listDirty) {
            listDirty = false;
            waitingOptions.Sort(new BrocastCompare());
        }
        if (showingCount > 0) {
            BrocastOption lastOption = this.showingOptions[this.showingOptions.Count - 1];
            if (!showNextEnable(lastOption)) return;
        }
        if (waitingCount > 0) {
            // Takes the last entry, which is the next one by sort order.
            BrocastOption option = this.waitingOptions[waitingCount - 1];
            this.waitingOptions.Remove(option);
            this.showingOptions.Add(option);
            Text tip = Instantiate<Text>(text_tip);
            // The clone gets its own resize handler so onResize can find its rect once the text
            // has been laid out.
            tip.transform.GetComponent<ContentSizeFitterWithEvent>().onResize += onResize;
            option.text = tip;
            tip.text = option.msg;
            tip.transform.SetParent(this.transform, false);
            tip.gameObject.SetActive(true);
        }
    }
    
    protected void OnDestroy() {
        Destroy(this.text_tip.gameObject);
    }

    /// <summary>
    /// Drops queued messages and destroys every text on screen, leaving the template untouched.
    /// </summary>
    private void clear() {
        listDirty = false;
        if (waitingOptions.Count > 0) {
            waitingOptions.Clear();
        }
        while (showingOptions.Count > 0) {
            BrocastOption option = this.showingOptions[0];
            showingOptions.RemoveAt(0);
            Destroy(option.text.gameObject);
        }
    }

    static BrocastView view;

    /// <summary>
    /// Builds the view from the "BrocastView" resource on first use and puts it on the tip layer.
    /// It reactivates the view if FixedUpdate hid it, then queues the message.
    /// </summary>
    public static void open(BrocastOption option) {
        if (view == null) {
            GameObject prefab = Instantiate<GameObject>(Resources.Load<GameObject>("BrocastView"), new Vector3(0, -125, 0), Quaternion.identity);
            LayerManager.getInstance().addChild(prefab.transform, LayerType.LAYER_TIP);
            view = prefab.GetComponent<BrocastView>();
        }
        if (!view.isActiveAndEnabled) {
            view.gameObject.SetActive(true);
        }
        view.add(option);
    }

    /// <summary>
    /// Hides the view and clears it; the instance itself is kept for the next open.
    /// </summary>
    public static void close() {
        if (view != null) {
            if (view.isActiveAndEnabled) {
                view.gameObject.SetActive(false);
            }
            view.clear();
        }
    }
}

public class BrocastOption {

    /// <summary>
    /// Shared counter that gives each option its creation order, used to break ties between equal
    /// priorities.
    /// </summary>
    private static int nextIndex = 0;

    public int index { get; private set; }
    public int priority = 0;
    public string msg;
    /// <summary>
    /// Gap that must open after this text before the next message starts.
    /// </summary>
    public int distance = 100;
    /// <summary>
    /// Set by the view when the message is shown; inited and textWidth follow once its size is
    /// known.
    /// </summary>
    public Text text;
    public bool inited;
    public float textWidth;

    public BrocastOption(string msg, int priority = 0, int distance = 100) {
        index = nextIndex++;
        this.priority = priority;
        this.msg = msg;
        this.distance = distance;
    }
}

public class BrocastCompare : IComparer<BrocastOption> {
    public int Compare(BrocastOption a, BrocastOption b) {
        if (a.priority > b.priority) return 1;
        if (a.priority < b.priority) return -1;
        // Older options (smaller index) sort later, so they are taken first from the end of the
        // list.
        if (a.index > b.index) return -1;
        if (a.index < b.index) return 1;
        return 0;
    }
}
