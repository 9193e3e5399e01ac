/*
 * Plays a black-screen transition around a panel open or close. A full-screen black image on the
 * tip layer fades in over 0.2 s with iTween, and displayExcutor is called with option while the
 * screen is fully black. The image then fades out, is destroyed, and PanelEffectUtil is asked for
 * the next effect. open and close play the same sequence, so option and displayExcutor must be
 * assigned before either is called; both are cleared when the effect ends.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//黑场闪入闪出
public class PanelEffectBlackFadeInOutHandler : IPanelEffectHandler
{
    /// <summary>
    /// Overlay for the current run; it is set back to null at the end, so each run builds a new
    /// one.
    /// </summary>
    RectTransform blackTransform;

    public PanelDisplayExcutor displayExcutor { get; set; }
    public PanelEffectOperation effectOperation { get; set; }
    public ResourceLoadOption option { get; set; }

    public void open()
    {
        blackFadeIn();
    }

    public void close()
    {
        blackFadeIn();
    }

    private void blackFadeIn()
    {
        // If an overlay still exists, its running tween is stopped and the fade restarts from 0.
        if (blackTransform == null)
        {
            createBlackBackground();
        }
        else
        {
            iTween.Stop(blackTransform.gameObject);
        }

        Hashtable hashtable = wrapTweenParams(0f, 1f);
        hashtable.Add("onupdate", new iTween.iTweenCallBack(onUpdate));
        hashtable.Add("oncomplete", new iTween.iTweenCallBack(onBlackFadeInComplete));

        iTween.ValueTo(blackTransform.gameObject, hashtable);
    }

    /// <summary>
    /// 0.2 s easeOutCubic tween between the two values; each step reaches onUpdate as a float.
    /// </summary>
    private Hashtable wrapTweenParams(float from, float to)
    {
        float time = 0.2f;
        return iTween.Hash("from", from, "to", to, "time", time, "easetype", iTween.EaseType.easeOutCubic);
    }

    private void setAlpha(float value)
    {
        if (blackTransform == null)
        {
            return;
        }
        blackTransform.GetComponent<CanvasRenderer>().SetAlpha(value);
    }

    private void onBlackFadeInComplete(GameObject gameobject, object param)
    {
        // The screen is fully black here, so the panel change made by displayExcutor happens out
        // of sight.
        displayExcutor(option);

        Hashtable hashtable = wrapTweenParams(1f, 0f);
        hashtable.Add("onupdate", new iTween.iTweenCallBack(onUpdate));
        hashtable.Add("oncomplete", new iTween.iTweenCallBack(onEffectComplete));

        iTween.ValueTo(blackTransform.gameObject, hashtable);
    }

    private void onUpdate(GameObject gameobject, object param)
    {
        setAlpha((float)param);
    }

    private void onEffectComplete(GameObject gameobject, object param)
    {
        // The run's state is cleared and the overlay destroyed before PanelEffectUtil starts the
        // next effect.
        GameObject go = blackTransform.gameObject;

        //清除表现元素
        option = null;
        blackTransform = null;
        displayExcutor = null;

        //进行下一个效果
        UnityEngine.Object.Destroy(go);
        PanelEffectUtil.getInstance().next();
    }

    private void createBlackBackground()
    {
        GameObject bg = new GameObject("BLACK_BACKGROUND", new Type[] { typeof(RectTransform) });
        // Kept out of the editor hierarchy and placed on the tip layer, whose raycaster init
        // removes, so the overlay does not catch clicks during the effect.
        bg.hideFlags = HideFlags.HideInHierarchy;

        blackTransform = bg.transform as RectTransform;
        blackTransform.anchorMin = new Vector2(0f, 0f);
        blackTransform.anchorMax = new Vector2(1f, 1f);
        blackTransform.pivot = new Vector2(0.5f, 0.5f);

        Image image = bg.AddComponent<Image>();
        image.color = Color.black;
            
        // Alpha starts at 0 before the image is shown, so there is no frame of solid black before
        // the fade begins.
        setAlpha(0);
        
        LayerManager.getInstance().addChild(blackTransform, LayerType.LAYER_TIP);
        blackTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (blackTransform.parent as RectTransform).rect.width);
        blackTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (blackTransform.parent as RectTransform).rect.height);
    }
}
