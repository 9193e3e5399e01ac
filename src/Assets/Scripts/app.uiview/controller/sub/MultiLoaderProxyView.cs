/*
 * Shows resource-loading progress as a percentage for the IMultiLoaderProxy interface. showLoading
 * and hideLoading open and remove the "MultiLoaderProxyView" panel on the modal layer, ignoring
 * the name passed in. updateLoading folds per-item progress into one overall figure before it is
 * displayed.
 */
using UnityEngine;
using UnityEngine.UI;
using common;

public class MultiLoaderProxyView : MonoBehaviour, IMultiLoaderProxy {
    private Text text_info;
    public float delay { get { return 0.1f; } }
    public float completeDelay { get { return 0.3f; } }
    private float progress;
    
    private void Awake() {
        this.text_info = transform.Find("text_info").GetComponent<Text>();
        // Draws the starting value so the panel opens showing 0%.
        updateProgress();
    }

    private void updateProgress() {
        if (this.text_info != null) {
            text_info.text = string.Format("正在读取资源 {0}%", Mathf.Round(this.progress * 100));
        }
    }

    private static void open() {
        LayerManager.getInstance().addChildWithPrefab(new PanelOpenOption("MultiLoaderProxyView"),null,LayerType.LAYER_MODAL);
    }

    private static void close() {
        LayerManager.getInstance().removeChildWithPrefab("MultiLoaderProxyView",false);
    }

    public static MultiLoaderProxyView getInstance() {
        // Returns the panel if it is already open. Otherwise it adds one through
        // addChildWithPrefab, at once calls removeChildWithPrefab with false, and returns the
        // component it added.
        MultiLoaderProxyView view = LayerManager.getInstance().getChildByPrefab<MultiLoaderProxyView>("MultiLoaderProxyView");
        if (view == null) {
            view = LayerManager.getInstance().addChildWithPrefab<MultiLoaderProxyView>(new PanelOpenOption("MultiLoaderProxyView", null, false),null,LayerType.LAYER_MODAL);
            LayerManager.getInstance().removeChildWithPrefab("MultiLoaderProxyView",false);
        }
        return view;
    }

    public void showLoading(string name) {
        open();
    }

    public void updateLoading(float progress,int currentIndex,int total,string name) {
        // The last item at full progress is pinned to exactly 1 so the text reaches 100%.
        if (currentIndex + 1 == total && progress == 1) {
            this.progress = 1;
        } else {
            // Overall progress is (currentIndex + progress) / total; with total 4, currentIndex 1
            // and progress 0.6 this gives 0.4, shown as 40%.
            this.progress = progress / total + (float)currentIndex / total;
        }
        updateProgress();
    }

    public void hideLoading(string name) {
        close();
    }
}
