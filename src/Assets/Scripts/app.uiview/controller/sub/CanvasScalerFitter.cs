/*
 * Keeps the CanvasScaler on this object in ScaleWithScreenSize mode and picks whether to match
 * width or height by comparing the screen's aspect ratio with the reference resolution. This runs
 * once in Awake and again on every size change reported by a ContentSizeFitterWithEvent, which is
 * added if it is missing. Through the ModelMessageCarer base it also handles the fullscreen enter
 * and exit messages by switching the window resolution.
 */
using UnityEngine;
using UnityEngine.UI;
using common;

public class CanvasScalerFitter : ModelMessageCarer {
    private UnityEngine.UI.CanvasScaler canvasScaler;

    public override string[] CareMessages {
        // These are the only message types UpdateData handles.
        get { return new string[]{"FULLSCREEN_EXIT", "FULLSCREEN_ENTER"}; }
    }

    public override void UpdateData(string type) {
        switch (type) {
            
            case "FULLSCREEN_EXIT":
                // Leaving fullscreen only acts when the screen is currently fullscreen, and the
                // window then takes the reference resolution, truncated to whole pixels.
                if (!Screen.fullScreen) return;
                Vector2 referenceResolution = canvasScaler.referenceResolution;
                Screen.SetResolution((int)referenceResolution.x, (int)referenceResolution.y, false);
                break;
            case "FULLSCREEN_ENTER":
                // Entering fullscreen uses the monitor's current resolution.
                if (!Screen.fullScreen) Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
                break;
        }
    }

    protected override void Awake() {
        base.Awake();
        canvasScaler = transform.GetComponent<UnityEngine.UI.CanvasScaler>();
        ContentSizeFitterWithEvent resizer = this.gameObject.GetComponent<ContentSizeFitterWithEvent>();
        if (resizer == null) {
            resizer = this.gameObject.AddComponent<ContentSizeFitterWithEvent>();
        }
        resizer.onResize += onResize;
        // The first call sets the scaler before any resize event arrives.
        resize();
    }

    private void onResize(Transform transform) {
        resize();
    }

    private void resize() {
        Vector2 referenceResolution = canvasScaler.referenceResolution;
        if (canvasScaler.uiScaleMode != UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize) {
            canvasScaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
        }
        // If the screen is wider than the reference it matches height (1), and if narrower it
        // matches width (0); e.g. 1920x1080 against 1280x960 gives 1.78 > 1.33, so 1. Equal ratios
        // leave the value as it was.
        if ((float)Screen.width/Screen.height > referenceResolution.x/referenceResolution.y) {
            if (canvasScaler.matchWidthOrHeight != 1f) {
                canvasScaler.matchWidthOrHeight = 1;
            }
        } else if ((float)Screen.width/Screen.height < referenceResolution.x/referenceResolution.y) {
            if (canvasScaler.matchWidthOrHeight != 0f) {
                canvasScaler.matchWidthOrHeight = 0f;
            }
        }
    }
}
