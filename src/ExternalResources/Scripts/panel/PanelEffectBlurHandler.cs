/*
 * Plays a camera blur transition around showing or hiding a panel: the blur on the Main Camera's
 * BlurOptimized component ramps up, the display callback runs at full blur, then the blur ramps
 * back down and the handler resets itself. Open also grows the first panel listed in
 * option.closePrefabsWhenAdded, and the shown panel then shrinks from that size back to 1. Each
 * step is chained through iTween callbacks, so option and displayExcutor must be set before open
 * or close and stay set until onEffectComplete clears them and asks PanelEffectUtil for the next
 * effect.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityStandardAssets.ImageEffects;

public class PanelEffectBlurHandler : IPanelEffectHandler
{
    /// <summary>
    /// Seconds for each blur tween; the scale tweens take 0.05 s less, so 0.15 s with this default.
    /// </summary>
    private float duration = 0.2f;
    //缩放过程持续时间
    private float scaleUpper = 1.2f;
    /// <summary>
    /// Set only when scaleUp found a panel to scale, which tells onBlurFadeInComplete to also
    /// shrink the shown panel.
    /// </summary>
    private bool hasScaleAnimation;
    private BlurOptimized blurOptimized;
    public PanelDisplayExcutor displayExcutor
    {
        get;
        set;
    }

    public PanelEffectOperation effectOperation
    {
        get;
        set;
    }


    public ResourceLoadOption option
    {
        get;
        set;
    }

    public void open()
    {
        blurFadeIn();
        //直接使用current的scale值可能会不正确
        if (scaleUpper != 1) {
            scaleUp();
        }
    }

    /// <summary>
    /// Closing runs the same blur-in, callback and blur-out sequence without any scaling; what
    /// happens to the panel is left to displayExcutor.
    /// </summary>
    public void close()
    {
        blurFadeIn();
    }

    private void blurFadeIn()
    {
        if (blurOptimized == null)
        {
            createBlurOptimized();
        }
        else
        {
            // Stops any blur tween still running from an earlier effect, so the new one restarts
            // from 0.
            iTween.Stop(blurOptimized.gameObject);
        }
        Hashtable hash = wrapBlurTweenParams(0, 1);
        hash.Add("onupdate", new iTween.iTweenCallBack(onUpdate));
        hash.Add("oncomplete", new iTween.iTweenCallBack(onBlurFadeInComplete));
        iTween.ValueTo(blurOptimized.gameObject, hash);
    }


    private void scaleUp() {

        // Only the first listed prefab is scaled; a null or empty list, or no matching child,
        // leaves hasScaleAnimation false.
        string[] prefabNames = option.closePrefabsWhenAdded;
        
        if (prefabNames != null && prefabNames.Length > 0) {
            GameObject target = LayerManager.getInstance().getChildByPrefab(prefabNames[0]);
            if (target != null) {
                iTween.Stop(target);
                Hashtable hash = wrapScaleUpTweenParams(target);
                hash.Add("oncomplete", new iTween.iTweenCallBack(onScaleUpComplete));
                iTween.ScaleTo(target, hash);
                hasScaleAnimation = true;
            }

        }  
    }

    /// <summary>
    /// Snaps the outgoing panel back to scale 1 as soon as it has grown to scaleUpper.
    /// </summary>
    private void onScaleUpComplete(GameObject gameobject, object param) {
        if (gameobject.transform.localScale.x != 1 ||
            gameobject.transform.localScale.y != 1) 
        {
            gameobject.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Forces the panel to scale 1 first, so the tween always runs from 1 to scaleUpper whatever
    /// scale an interrupted tween left behind.
    /// </summary>
    private Hashtable wrapScaleUpTweenParams(GameObject gameobject) {
        float target = 1;
        float time = duration - 0.05f;
        Hashtable hash = iTween.Hash("scale", Vector3.one * scaleUpper, "time", time, "easetype",
            iTween.EaseType.easeInCubic);
        if (gameobject.transform.localScale.x != target ||
            gameobject.transform.localScale.y != target) {
            gameobject.transform.localScale = Vector3.one * target;
        }
        return hash;
    }

    /// <summary>
    /// Starts the shown panel at scaleUpper so it eases out from 1.2 down to 1 with the default
    /// values.
    /// </summary>
    private Hashtable wrapScaleDownTweenParams() {
        GameObject gameobject = option.gameObject;
        float current = scaleUpper;
        float time = duration - 0.05f;
        Hashtable hash = iTween.Hash("scale", Vector3.one , "time", time, "easetype", iTween.EaseType.easeOutCubic);
        if (gameobject.transform.localScale.x != current ||
            gameobject.transform.localScale.y != current) {
            gameobject.transform.localScale = Vector3.one * current;
        }
        return hash;
    }

    private Hashtable wrapBlurTweenParams(float from, float to) {
        float time = duration;
        return iTween.Hash("from", from, "to", to, "time", time, "easetype",
            iTween.EaseType.linear);
    }

    private void setAlpha(float value)
    {

        if (blurOptimized == null)
        {
            return;
        }
        // Maps the tween value 0..1 onto the blur: blurSize 0..10 and iterations 1..4; for example
        // 0.5 gives size 5 and round(2)+1 = 3 iterations, while 1 gives 5, capped to 4.
        blurOptimized.blurSize = value*10;
        blurOptimized.blurIterations = Math.Min(4, (int)Math.Round(value * 4) + 1);
    }

    private void onBlurFadeInComplete(GameObject gameobject, object param)
    {   
        // Runs at full blur, so the panel change is masked by the blur before it fades out.
        displayExcutor(option);
        Hashtable hash = wrapBlurTweenParams(1, 0);
        hash.Add("onupdate", new iTween.iTweenCallBack(onUpdate));
        hash.Add("oncomplete", new iTween.iTweenCallBack(onEffectComplete));
        iTween.ValueTo(blurOptimized.gameObject, hash);

        if (hasScaleAnimation)
        {
            iTween.ScaleTo(option.gameObject, wrapScaleDownTweenParams());
        }


    }

    private void onUpdate(GameObject gameobject, object param)
    {
        setAlpha((float)param);
    }

    private void onEffectComplete(GameObject gameobject,object param)
    {
        // Resets all per-effect state so the handler can run the next open or close, and removes
        // the BlurOptimized component from the camera.
        option = null;
        hasScaleAnimation = false;
        displayExcutor = null;
        if (blurOptimized!=null)
        {
            UnityEngine.Object.Destroy(blurOptimized);
            blurOptimized = null;
        }
        PanelEffectUtil.getInstance().next();
    }

    /// <summary>
    /// Reuses a BlurOptimized already on the object named Main Camera, or adds one that starts with
    /// no blur (size 0, one iteration) and downsample 2.
    /// </summary>
    private void createBlurOptimized()  {
        if (blurOptimized == null) {
            GameObject camera = GameObject.Find("Main Camera");
            blurOptimized = camera.GetComponent<BlurOptimized>();
            if (blurOptimized == null) {
                blurOptimized = camera.AddComponent<BlurOptimized>();
                blurOptimized.blurShader = Shader.Find("Hidden/FastBlur");
                blurOptimized.downsample = 2;
                blurOptimized.blurSize = 0;
                blurOptimized.blurIterations = 1;
            }
            
        }
            
    }
}
