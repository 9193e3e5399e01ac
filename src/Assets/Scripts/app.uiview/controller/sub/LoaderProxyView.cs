/*
 * Shows asset-loading progress on one shared overlay. getInstance creates it once from the
 * Resources prefab "LoaderProxyView", parents it to the tip layer and leaves it inactive.
 * updateLoading stores the option and progress, activates the overlay and writes the rounded
 * percentage. The timeout and hide callbacks deactivate it, while showLoading does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using common;

public class LoaderProxyView : MonoBehaviour, IAssetLoaderProxy {
    private Text text_info;
    public float delay { get { return 0f; } }
    public float timeout { get { return 60f;} }
    private AssetLoaderOption option;
    private float progress;
    
    private void Awake() {
        this.text_info = transform.Find("text_info").GetComponent<Text>();
        // If an option has already been stored when Awake runs, the newly found text is filled in
        // at once.
        if (this.option != null)
            updateProgress();
    }

    private void updateProgress() {
        if (this.text_info != null) {
            // Progress is multiplied by 100 and rounded, so 0.456 shows as 46%.
            text_info.text = string.Format("正在读取资源 {0}%", Mathf.Round(this.progress * 100));
        }
    }

    public void updateLoading(AssetLoaderOption option, float progress) {
        this.option = option;
        this.progress = progress;
        open();
        updateProgress();
    }

    public void timeoutLoading(AssetLoaderOption option) {
        close();
    }

    public void hideLoading(AssetLoaderOption option) {
        close();
    }

    /// <summary>
    /// Static, so it acts on the shared view rather than on this instance, creating the view first
    /// if needed.
    /// </summary>
    private static void open() {
        if (view == null) {
            getInstance();
        }
        if (!view.gameObject.activeSelf) {
            view.gameObject.SetActive(true);
        }
    }

    private static void close() {
        if (view != null) {
            if (view.gameObject.activeSelf) {
                view.gameObject.SetActive(false);
            }
        }
    }

    static LoaderProxyView view;

    public static LoaderProxyView getInstance() {
        if (view == null) {
            GameObject prefab = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("LoaderProxyView"), Vector3.zero, Quaternion.identity);
            LayerManager.getInstance().addChild(prefab.transform, LayerType.LAYER_TIP);
            view = prefab.GetComponent<LoaderProxyView>();
            // Kept inactive until open is called.
            prefab.SetActive(false);
        }
        return view;
    }

    public void showLoading(common.AssetLoaderOption option) {
    }
}
