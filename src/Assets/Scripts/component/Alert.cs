/*
 * Shows a modal or non-modal dialog built from an "Alert" prefab, with a tip text, any mix of OK,
 * Cancel, Yes and No buttons and an optional checkbox. The static show instantiates the prefab,
 * places it on the tip layer through LayerManager and calls showView, which sets the tip, the
 * button flags and the close callback. Awake runs during Instantiate when the prefab is active: it
 * finds child controls by name, wires the click listeners and copies any text cached by the
 * property setters into the labels. A button click destroys the dialog and passes that button's
 * flag to the callback, plus CHECK when the checkbox is shown and ticked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace component
{
	public class Alert:MonoBehaviour
	{
		/// <summary>
		/// The handler receives the pressed button's constant, OR'd with CHECK when the checkbox is
		/// visible and ticked; for example, OK pressed with a ticked box gives 0x0011.
		/// </summary>
		public delegate void AlertCloseHandler(int flags);

		/// <summary>
		/// This is a multicast delegate that showView extends with +=, so each showView call on the
		/// same dialog adds one more handler.
		/// </summary>
		private AlertCloseHandler closeHandler;

		/** 显示OK按钮，如果单独使用，表示普通alert，如果和CANCEL一起使用，表示confim alert。 */
		public const int OK = 0x0001;
		/** 显示取消按钮。和OK一起使用表示Confirm类型的Alert。*/
		public const int CANCEL = 0x0002;
		/** 显示YES按钮。 */
		public const int YES = 0x0004;
		/** 显示NO按钮。*/
		public const int NO = 0x0008;
		/** 用于文字处理中的。当设置了此按钮时，通常会有一个checkbox对应的label，问你是否要应用此样式到段落。*/
		public const int CHECK = 0x0010;
		/** 非模态窗口。*/
		public const int NONMODAL = 0x0020;	

		// UI visual container references
		private Text text_tip;
		/// <summary>
		/// This is the modal backdrop, hidden only when NONMODAL is set.
		/// </summary>
		private GameObject bg;
		private Text text_canfirm;
		private Text text_cancel;
		private Button btn_canfirm;
		private Button btn_cancel;
		private Text text_yes;
		private Text text_no;
		private Button btn_yes;
		private Button btn_no;
		private Toggle toggle_check;
		private Text text_check;

		
		/// <summary>
		/// Taken from the confirm button in Awake; every laid-out button keeps this y, so only x
		/// changes.
		/// </summary>
		private float buttonY;

		/// <summary>
		/// 3 is OK | CANCEL, the same as show's default.
		/// </summary>
		private int _buttonFlags = 3;
		private string _textCanfirm;
		/// <summary>
		/// The value is cached, and the label is written only once it has been found; Awake copies
		/// the cached value, so text set before Awake still shows.
		/// </summary>
		public string textCanfirm{
			get{
				return _textCanfirm;
			}set{
				_textCanfirm = value;
				if(text_canfirm != null) {
					text_canfirm.text = value;
				}
			}
		}
		private string _textCancel;
		public string textCancel {
			get {
				return _textCancel;
			} set {
				_textCancel = value;
				if (text_cancel != null) {
					text_cancel.text = value;
				}
			}
		}

		private string _textYes;
		public string  textYes {
			get {
				return _textYes;
			} set {
				_textYes = value;
				if (text_yes != null) {
					text_yes.text = value;
				}
			}
		}

		private string _textNo;
		public string textNo {
			get {
				return _textNo;
			} set {
				_textNo = value;
				if (text_no != null) {
					text_no.text = value;
				}
			}
		}

		private void Awake()
		{
			// Passing true includes inactive children, so buttons hidden in the prefab are still
			// found.
			Transform[] displayChild = this.GetComponentsInChildren<Transform> (true);

			foreach (Transform trans in displayChild) {
				switch (trans.name) {
				case "ModalPanelBg":
					bg = trans.gameObject;
					break;
				case "text_tip":
					text_tip = trans.GetComponent<Text>();
					break;
				case "text_check":
					text_check = trans.GetComponent<Text> ();
					break;
				case "text_canfirm":
					text_canfirm = trans.GetComponent<Text> ();
					break;
				case "text_cancel":
					text_cancel = trans.GetComponent<Text> ();
					break;
				case "btn_canfirm":
					btn_canfirm = trans.GetComponent<Button> ();
					btn_canfirm.onClick.AddListener (canfirmClickHandler);
					break;
				case "btn_cancel":
					btn_cancel = trans.GetComponent<Button> ();
					btn_cancel.onClick.AddListener (cancelClickHandler);
					break;
				case "text_yes":
					text_yes = trans.GetComponent<Text> ();
					break;
				case "text_no":
					text_no = trans.GetComponent<Text> ();
					break;
				case "btn_yes":
					btn_yes = trans.GetComponent<Button> ();
					btn_yes.onClick.AddListener (yesClickHandler);
					break;
				case "btn_no":
					btn_no = trans.GetComponent<Button> ();
					btn_no.onClick.AddListener (noClickHandler);
					break;
				case "toggle_check":
					toggle_check = trans.GetComponent<Toggle> ();
					toggle_check.onValueChanged.AddListener (toggleChangeHandler);
					break;
				}
			}
			// Awake relies on a child named btn_canfirm here, and the blocks below dereference the
			// other named controls in the same way.
			buttonY = btn_canfirm.transform.localPosition.y;

			if (textCanfirm != null) {
				text_canfirm.text = textCanfirm;
			}
			if (textCancel != null) {
				text_cancel.text = textCancel;
			}
			if (textYes != null) {
				text_yes.text = textYes;
			}
			if (textNo != null) {
				text_no.text = textNo;
			}
			if (textTip != null) {
				text_tip.text = textTip;
			}
			if (textCheck != null) {
				text_check.text = textCheck;
			}
			// Writing isOn fires toggleChangeHandler, which only stores the same value again.
			if(toggle_check.isOn != checkIsOn) {
				toggle_check.isOn = checkIsOn;
			}
			// Applies the default flags or flags set before Awake; earlier calls returned early
			// because btn_canfirm was still null.
			updateButtonFlags();
		}
		/// <summary>
		/// Defaults to true, so CHECK is reported as ticked unless the user unticks the box.
		/// </summary>
		private bool _checkIsOn = true;

		/// <summary>
		/// Writes the field rather than checkIsOn, so a user click does not set the toggle again.
		/// </summary>
		private void toggleChangeHandler(bool isOn)
		{
			_checkIsOn = isOn;
		}

		private string _textTip;
		public string textTip {
			get {
				return _textTip;
			} set {
				_textTip = value;
				if (text_tip != null) {
					text_tip.text = value;
				}
			}
		}

		private string _textCheck;

		public string textCheck {
			get {
				return _textCheck;
			} set {
				_textCheck = value;
				if(text_check != null) {
					text_check.text = value;
				}
			}
		}

		public bool checkIsOn {
			get {
				return _checkIsOn;
			} set {
				_checkIsOn = value;
				if(toggle_check != null) {
					toggle_check.isOn = value;
				}
			}
		}

		/// <summary>
		/// The setter lays the buttons out again at once; before Awake, updateButtonFlags returns
		/// without doing anything.
		/// </summary>
		public int buttonFlags {
			get {
				return _buttonFlags;
			} set {
				_buttonFlags = value;
				updateButtonFlags();
			}
		}

		/// <summary>
		/// Shows or hides each control by its bit, then centres the visible buttons in one row in
		/// the order OK, YES, CANCEL, NO. With width 160, gap 40 and two buttons, total is 400, so
		/// slot 0 sits at 200*0.5-200 = -100 and slot 1 at 100.
		/// </summary>
		private void updateButtonFlags()
		{
			if (btn_canfirm == null) {
				return;
			}

			int btnCount = 0;

			bool isOk = ((buttonFlags & OK) == OK);
			bool isCancel = ((buttonFlags & CANCEL) == CANCEL);
			bool isYes = ((buttonFlags & YES) == YES);
			bool isNo = ((buttonFlags & NO) == NO);
			bool isNonModal = ((buttonFlags & NONMODAL) == NONMODAL);
			bool isCheck = ((buttonFlags & CHECK) == CHECK);

			btn_canfirm.gameObject.SetActive (isOk);
			btn_cancel.gameObject.SetActive (isCancel);
			btn_yes.gameObject.SetActive (isYes);
			btn_no.gameObject.SetActive (isNo);
			bg.SetActive(isNonModal == false);
			toggle_check.gameObject.SetActive(isCheck);
			if (isOk) {
				btnCount ++;
			}
			if (isCancel) {
				btnCount ++;
			}
			if (isYes) {
				btnCount ++;
			}
			if (isNo) {
				btnCount ++;
			}
			// With no buttons visible, there is nothing to position.
			if (btnCount == 0) {
				return;
			}

			// The gap shrinks to 10 only when all four buttons are shown.
			int gap = btnCount > 3 ? 10 : 40;
			int displayIndex = 0;
			// Every button is spaced using the confirm button's width.
			float width = (btn_canfirm.transform as RectTransform).rect.width;
			float total = (width + gap) * btnCount;
			if (isOk) {
				btn_canfirm.transform.localPosition = new Vector3 ((width + gap) * (displayIndex + 0.5f) - total / 2, buttonY, 0);
				displayIndex ++;
			}
			if (isYes) {
				btn_yes.transform.localPosition = new Vector3 ((width + gap) * (displayIndex + 0.5f) - total / 2, buttonY, 0);
				displayIndex ++;
			}
			if (isCancel) {
				btn_cancel.transform.localPosition = new Vector3 ((width + gap) * (displayIndex + 0.5f) - total / 2, buttonY, 0);
				displayIndex ++;
			}
			if (isNo) {
				btn_no.transform.localPosition = new Vector3 ((width + gap) * (displayIndex + 0.5f) - total / 2, buttonY, 0);
				displayIndex ++;
			}
		}

		/**
		 * 显示Alert
		 * @param tip 提示内容
		 * @param closeHandler 回调函数。
		 * @param flags 标记。表明显示的button，和窗口类型。
		 **/
		private void showView (string tip, AlertCloseHandler closeHandler, int flags)
		{
			// Goes through the property so the label updates, since Awake has already run when
			// show calls this.
			textTip = tip;
			buttonFlags = flags;
			if (closeHandler != null) {
				this.closeHandler += closeHandler;
			}
		}

		/// <summary>
		/// Returns CHECK only when the checkbox is part of this dialog and is ticked; otherwise it
		/// returns 0.
		/// </summary>
		private int checkFlag {
			get {
				int result = 0;
				if ((buttonFlags & CHECK) == CHECK) {
					result = checkIsOn ? CHECK : 0;
				}
				return result;
			}
		}

		/** 鼠标点击确定按钮，立即关闭窗口，如果传递了callback，则也会调用 */
		private void canfirmClickHandler ()
		{
			// Unity defers Destroy to the end of the frame, so checkFlag and the fields can still
			// be read while the callback runs.
			close();
			if (closeHandler != null) {
				closeHandler(OK | checkFlag);
			}
		}

		/** 鼠标点击取消按钮，立即关闭窗口，如果传递了callback，则也会调用 */
		private void cancelClickHandler ()
		{
			close();
			if (closeHandler != null) {
				closeHandler(CANCEL | checkFlag);
			}
		}

		/** 鼠标点击同意按钮，立即关闭窗口，如果传递了callback，则也会调用 */
		private void yesClickHandler ()
		{
			close();
			if (closeHandler != null) {
				closeHandler(YES | checkFlag);
			}
		}

		/** 鼠标点击NO按钮，立即关闭窗口，如果传递了callback，则也会调用 */
		private void noClickHandler ()
		{
			close();
			if (closeHandler != null) {
				closeHandler(NO | checkFlag);
			}
		}

		void Start ()
		{
			
		}

		/** 关闭并销毁窗口 */
		public void close ()
		{	
			GameObject.Destroy (this.gameObject);
		}

		/** 静态函数简易版，直接显示一个窗口 **/
		public static Alert show (string tip, AlertCloseHandler closeHandler = null, int buttonFlags = OK | CANCEL ) 	
		{
			// Loads the prefab named "Alert" from a Resources folder.
			GameObject alertObject = GameObject.Instantiate (Resources.Load<GameObject> ("Alert"), Vector3.zero, Quaternion.identity);
			Alert alert = alertObject.GetComponent<Alert> ();

			LayerManager.getInstance ().addChild (alertObject.transform, LayerType.LAYER_TIP);
			alert.showView(tip, closeHandler, buttonFlags);
			// The returned instance lets callers change labels such as textYes afterwards, and the
			// setters update the visible text immediately.
			return alert;
		}

	}
}
