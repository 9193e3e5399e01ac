/*
 * One shared connection overlay, created from the Resources prefab "LoadingView" under the tip
 * layer. For a DISCONNECT command, show displays the disconnected label and starts a 3-second
 * countdown that hides the view. Any other command shows the connecting label and cancels that
 * countdown. showTimeout shows the view again for "onConnect" and otherwise closes it and displays
 * a timeout tip.
 */
using UnityEngine;
using UnityEngine.UI;
using common;

public class LoadingView : MonoBehaviour {
    private GameObject label_connecting;
    private GameObject label_disconnected;
    private bool _connectingVisible = true;

    private void Awake() {
        // Searches every descendant, inactive ones included, for the two labels by name.
        foreach (Transform child in transform.GetComponentsInChildren<Transform>(true)) {
            switch (child.name) {
                case "label_connecting":
                    label_connecting = child.gameObject;
                    break;
                case "label_disconnected":
                    label_disconnected = child.gameObject;
                    break;
            }
        }
        connectingVisible = _connectingVisible;
    }

    public void show(string cmd) {
        if (cmd == LoadingProxy.DISCONNECT) {
			addTimer ();
            connectingVisible = false;
        } else {
			removeTimer ();
            connectingVisible = true;
        }
        open();
    }

    private bool connectingVisible {
        set {
            // Unchanged values are ignored. Before Awake has found the labels only the flag is
            // stored; otherwise the two labels are toggled opposite to each other.
            if (value == _connectingVisible) return;
            _connectingVisible = value;
            if (label_connecting == null) return;
            if (label_connecting.activeSelf != value) {
                label_connecting.SetActive(value);
                label_disconnected.SetActive(!value);
            }
        }

        get {
            return _connectingVisible;
        }
    }

	private int  timerId;
	private void addTimer(){
		// A timerId of 0 means no countdown is running, so repeated disconnects do not restart it.
		if (this.timerId == 0) {
			this.timerId = TimerUtils.getInstance ().setCountdown (3f, this.countdownOverHandler, null,1, 1);
		}
	}

	private void removeTimer(){
		if (this.timerId > 0) {
			TimerUtils.getInstance ().removeTimer (this.timerId);
			timerId = 0;
		}
	}

	private void countdownOverHandler(){
		// Cleared before hiding so a later disconnect can start a new countdown.
		this.timerId = 0;
		this.hide ();
	}

    public void showTimeout(string cmd) {

        if (cmd == "onConnect") {
            show("onConnect");
        } else {
            close();
            TipView.open("连接超时", 2f);
        }
    }

    public void hide() {
        close();
    }

    private void open() {
        if (view == null) {
            getInstance();
        }
        if (!view.gameObject.activeSelf) {
            view.gameObject.SetActive(true);
        }
    }

    private void close() {
        if (view != null) {
            if (view.gameObject.activeSelf) {
                view.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shared by every caller through getInstance; open and close act on this instance.
    /// </summary>
    static LoadingView view;

    public static LoadingView getInstance() {
        if (view == null) {
            GameObject prefab = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("LoadingView"), Vector3.zero, Quaternion.identity);
            LayerManager.getInstance().addChild(prefab.transform, LayerType.LAYER_TIP);
            view = prefab.GetComponent<LoadingView>();
            prefab.SetActive(false);
        }
        return view;
    }
}
