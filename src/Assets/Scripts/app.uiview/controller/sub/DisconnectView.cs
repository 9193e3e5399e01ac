/*
 * Shows a single shared view from the "DisconnectView" resource on the tip layer. open creates it
 * on first use or reactivates it. A click on its Button, or a call to close, hides it while
 * keeping the instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using common;

public class DisconnectView : MonoBehaviour {
    private Button btn;

    private void Awake() {
        btn = transform.GetComponent<Button>();
        btn.onClick.AddListener(clickHandler);
    }

    private void clickHandler() {
        close();
    }

    private static DisconnectView view;

    public static void open() {
        if (view == null) {
            GameObject prefab = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("DisconnectView"), Vector3.zero, Quaternion.identity);
            LayerManager.getInstance().addChild(prefab.transform, LayerType.LAYER_TIP);
            view = prefab.GetComponent<DisconnectView>();
        }
        if (!view.isActiveAndEnabled) {
            view.gameObject.SetActive(true);
        }
    }

    public static void close() {
        if (view != null) {
            if (view.isActiveAndEnabled) {
                view.gameObject.SetActive(false);
            }
        }
    }
}
