/*
 * Shows image tips one at a time through a single shared view, queuing requests and playing them
 * by priority. The static open creates and activates the view, then hands the tip to add, which
 * drops duplicates and starts playback only when idle. playNext takes the highest-priority tip,
 * nextState runs fade in, hold, fade out and a short wait, and FixedUpdate counts down fixed-step
 * frames for each phase. When the queue is empty, playEnd calls close, which hides the view and
 * resets it.
 */
using UnityEngine;
using UnityEngine.UI;
using component;
using System.Collections.Generic;
using System;

/// <summary>
/// 重要提示，该元素显示最上层时，请关闭3d摄像机。因为该元素与3D元素不存在遮挡关系，实际非最上层了。
/// <summary>
public class SceneTip : ModelMessageCarer {

	private List<SceneTipParams> list = new List<SceneTipParams>();

	private Image label_tip;

    //淡入时间
    const float FADE_DURATION = 0.25f;
    //等待切换下一个tip的时间
    const float WAITING_DURATION = 0.3f; 

    private enum State
    {
        showing,    //淡入中
        normal,     //正常显示中
        hiding,     //淡出中
        waiting,    //等待
        none,       //未显示中
    }

    private State currentState = State.none;

	private SceneTipParams currentOption;

	protected override void Awake() {
		base.Awake ();

		foreach (Transform item in this.GetComponentsInChildren<Transform>(true)) {
			if (item.name == "label_tip") {
				label_tip = item.GetComponent<Image> ();
			}
		}
	}

    /// <summary>
    /// Set when a tip is appended, so playNext re-sorts only when the queue has changed since its
    /// last sort.
    /// </summary>
    private bool listDirty = false;
    void add(SceneTipParams options)
    {
        if (this.currentOption != null && this.currentOption.id == options.id)
        {
            return;
        }

        // A negative delayFrame means the current tip has no duration and stays in normal until
        // close, so new tips are refused rather than queued behind it.
        if (this.delayFrame < 0)
        {
            return; //禁止叠加
        }

		foreach (var item in list)
		{
			if (item.id == options.id)
			{
				return; //防重
			}
		}

        list.Add(options);

        if (!this.listDirty)
        {
            this.listDirty = true;
        }

        // Only an idle view starts playback here; while a tip is running, playEnd takes the next
        // one from the queue when the cycle finishes.
        if (this.currentState == State.none)
        {
            this.playNext();
        }
	}

    /// <summary>
    /// 排序
    /// </summary>
    void playNext()
    {
		int length = list.Count;
		if (length > 1 && listDirty) {
			this.listDirty = false;
			list.Sort (new SceneTipCompare());
		}
		
        // The sort is ascending by priority, so the last element has the highest priority; ties
        // come out in no fixed order because List.Sort is unstable.
        SceneTipParams option = list[length - 1];
        this.currentOption = option;
        list.RemoveAt(length - 1);
        this.label_tip.sprite = ResourceUtils.getResource<Sprite>(option.path);
        this.label_tip.SetNativeSize();
        this.transform.localPosition = Vector3.zero;

        if (option.duration > 0)
        {
            // Hold time in fixed steps, rounded up and at least one: with a fixedDeltaTime of
            // 0.02, a duration of 2 gives 100 frames and 0.01 gives 1.
            this.delayFrame = (int)Mathf.Max(Mathf.Ceil(option.duration / Time.fixedDeltaTime), 1);
        }
        else
        {
            // FixedUpdate never counts -1 down to 0, so the tip holds until close or clear.
            this.delayFrame = -1;
        }
        this.nextState();
    }

    void playEnd()
    {
        if (this.currentOption != null)
        {
            this.currentOption = null;
        }
        if (this.list.Count == 0)
        {
            close();
        }
        else {
            this.playNext();
        }
    }

    /// <summary>
    /// alpha动画
    /// </summary>
    private int alphaTweenFrame = 0;
    private float alphaTweenStep = 0;
    private float alphaTweenValue = 0;
    void alphaTween(float from, float to, float duration)
    {
        if (from < 0) { from = 0; }
        if (from > 1) { from = 1; }
        if (to < 0) { to = 0; }
        if (to > 1) { to = 1; }
        // With nothing to animate, the target alpha is applied at once and nextState is called
        // directly, so the cycle moves on without waiting for a tick.
        if (duration <= 0 || from == to)
        {
            this.SetAlpha(to, false);
            this.alphaTweenFrame = 0;
            this.nextState();
            return;
        }

        this.alphaTweenValue = from;
        this.alphaTweenFrame = (int)Mathf.Max(Mathf.Ceil(duration / Time.fixedDeltaTime), 1);
        // With a fixedDeltaTime of 0.02, the 0.25 fade takes ceil(12.5) = 13 frames, each changing
        // alpha by 1/13.
        this.alphaTweenStep = (to - from) / this.alphaTweenFrame;
        this.SetAlpha(from, false);
    }

    private void nextState()
    {
        if (this.currentState == State.none)
        {
            this.currentState = State.showing;
            this.alphaTween(0, 1, FADE_DURATION);
        }
        else if (this.currentState == State.showing)
        {
            this.currentState = State.normal;
        }
        else if (this.currentState == State.normal)
        {
            this.currentState = State.hiding;
            this.alphaTween(1, 0, FADE_DURATION);
        }
        else if (this.currentState == State.hiding)
        {
            // Clearing this here lets a tip with the same id be queued again during the wait.
            this.currentOption = null;
            // Truncated rather than rounded up; if the result is 0, the first waiting tick
            // advances at once.
            this.waitingFrame = (int)(WAITING_DURATION / Time.fixedDeltaTime);
            this.currentState = State.waiting;
        }
        else if (this.currentState == State.waiting)
        {
            this.currentState = State.none;
            // State is set to none before playEnd so that the nextState call inside playNext
            // starts the next fade-in.
            this.playEnd();
        }
    }

    int delayFrame = 0;
    int waitingFrame = 0;
    private void FixedUpdate()
    {
        if (this.currentState == State.none)
        {
            return;
        }
        else if (this.currentState == State.normal)
        {
            if (this.delayFrame > 0)
            {
                this.delayFrame--;
            }
            if (this.delayFrame == 0)
            {
                this.nextState();
            }
        }
        else if (this.currentState == State.waiting)
        {
            if (this.waitingFrame > 0)
            {
                this.waitingFrame--;
            }
            if (this.waitingFrame == 0)
            {
                this.nextState();
            }
        }
        else if (this.currentState == State.showing || this.currentState == State.hiding)
        {

            if (this.alphaTweenFrame > 0)
            {
                this.alphaTweenFrame--;
                this.alphaTweenValue += this.alphaTweenStep;
                this.alphaTweenValue = Mathf.Max(Mathf.Min(this.alphaTweenValue, 1), 0);
                this.SetAlpha(alphaTweenValue, false);
            }

            if (this.alphaTweenFrame == 0)
            {
                this.nextState();
            }
        }
    }

    void clear()
    {
        if (this.currentOption != null)
        {
            this.currentOption = null;
        }

        if (this.currentState != State.none)
        {
            this.currentState = State.none;
        };

		if (list.Count > 0)
		{
			list.Clear();
		}
        // Resetting delayFrame from -1 lets add accept tips again after close.
        delayFrame = 0;
    }

	protected void OnDestroy()
	{
		clear ();
	}

    static SceneTip view;

    public static void open(SceneTipParams options)
	{
		if (view == null)
		{
            GameObject prefab = Resources.Load<GameObject>("SceneTipView");
            GameObject obj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            view = obj.GetComponent<SceneTip>();
            LayerManager.getInstance().addChild(obj.transform, LayerType.LAYER_SECOND);
        }
		if (!view.isActiveAndEnabled) {
			view.gameObject.SetActive (true);
		}

        view.add (options);
	}

	public static void close()
	{
		if (view != null) {
			if (view.isActiveAndEnabled) {
				view.gameObject.SetActive (false);
			}
			view.clear ();
		}
	}

	public static bool isOpen
	{
		get {
			// FindObjectOfType skips inactive objects, so this is false once close has deactivated
			// the view.
			return FindObjectOfType<SceneTip> () != null;
		}
	}
}
