/*
 * Makes a background Button dismiss its modal: a click asks the IModalView on the direct parent,
 * if there is one, to remove its modal.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModalPanelBg : MonoBehaviour {
    private Button btn;

    private void Start() {
        // Without a Button on this object, no click handler is attached.
        btn = GetComponent<Button>();
        if (btn != null) {
            btn.onClick.AddListener(clickHandler);
        }
    }

    private void clickHandler() {
        Transform parent = transform.parent;
        if (parent != null) {
            IModalView modalView = parent.GetComponent<IModalView>();
            if (modalView != null) {
                modalView.removeModal();
            }
        }
    }

}
