/*
 * Shows one shared text tip that fades in, stays for a set time, fades out and then deactivates
 * its GameObject. On first use, open creates the view from the TipView prefab in Resources, puts
 * it on the tip layer and calls show, which sets the text and hold time and starts or reverses the
 * fade. nextState steps through none, showing, normal and hiding, and FixedUpdate drives it by
 * counting fixed time steps for both the fades and the hold.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 重要提示，该元素显示最上层时，请关闭3d摄像机。因为该元素与3D元素不存在遮挡关系，实际非最上层了。
/// <summary>
public class TipView : ModelMessageCarer
{
	private Text text_tip;

	//淡入时间
    const float FADE_DURATION = 0.3f;

    private float showDuration = 2f;

	private enum State
	{
		showing,    //淡入中
        normal,     //正常显示中
        hiding,     //淡出中
        none,       //未显示中
	};

    private State currentState = State.none;

    protected override void Awake()
    {
        base.Awake();
		text_tip = GetComponentInChildren<Text> ();
    }

	/// <summary>
	/// alpha动画
	/// </summary>
	private int alphaTweenFrame = 0;
	private float alphaTweenStep = 0;
	private float alphaTweenValue = 0;
	/// <summary>
	/// Clamps both ends to 0..1 and spreads the change over ceil(duration / fixedDeltaTime) fixed
	/// steps, at least 1; with a 0.02 s step, a 0.3 s fade takes 15 steps of about 0.067. A zero
	/// duration or equal ends set the target at once and advance the state.
	/// </summary>
	void alphaTween(float from, float to, float duration)
	{
		if (from < 0) { from = 0; }
		if (from > 1) { from = 1; }
		if (to < 0) { to = 0; }
		if (to > 1) { to = 1; }
		if (duration <= 0 || from == to)
		{
			SetAlpha(to, false);
			this.alphaTweenFrame = 0;
			this.nextState();
			return;
		}

		this.alphaTweenValue = from;
		this.alphaTweenFrame = (int)Mathf.Max(Mathf.Ceil(duration / Time.fixedDeltaTime), 1);
		this.alphaTweenStep = (to - from) / this.alphaTweenFrame;
		SetAlpha(from, false);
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
			this.currentState = State.none;
			close();
		}
	}

	/// <summary>
	/// Fixed steps left in the normal state; -1 keeps the tip up until close is called, because the
	/// countdown only moves values above 0.
	/// </summary>
	int delayFrame = 0;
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
				this.nextState ();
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

	private void show(string tip, float duration)
	{
		text_tip.text = tip;

		// 显示时间
		if (duration > 0 && duration < 0.5f)
		{
			duration = 0.5f;
		}
		this.showDuration = duration;
		this.delayFrame = duration > 0 ? (int)Mathf.Max(Mathf.Ceil(showDuration / Time.fixedDeltaTime), 1) : -1;

		// While fading out, the fade reverses from the current alpha; while showing or normal,
		// only the text and the hold count change.
		if (this.currentState == State.hiding)
		{
			this.currentState = State.showing;
			this.alphaTween(this.GetAlpha(), 1, FADE_DURATION);
		}
		else if (this.currentState == State.none)
		{
            this.nextState();
		}
	}

	static TipView view;

    public static void open(string msg, float duration=2f){

		if (view == null) {
			GameObject prefab = Resources.Load<GameObject> ("TipView");
			GameObject obj = GameObject.Instantiate (prefab, new Vector3 (0, 30f, 0), Quaternion.identity);
			LayerManager.getInstance ().addChild (obj.transform, LayerType.LAYER_TIP);
			view = obj.GetComponent<TipView> ();
		}
		if (!view.isActiveAndEnabled) {
			view.gameObject.SetActive (true);
		}
		view.show (msg, duration);
    }

    public static void close()
    {
		if (view != null && view.isActiveAndEnabled) {
			view.gameObject.SetActive (false);
		}
    }
}
