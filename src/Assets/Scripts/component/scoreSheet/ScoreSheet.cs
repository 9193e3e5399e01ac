/*
 * Shows a score through the SpriteSheet on the same GameObject and, unless told not to, shrinks
 * the object away and destroys it shortly afterwards. UpdateScore writes the centred value and may
 * start AutoRemove, which waits 0.5 s and calls ScaleToClean. That iTween scale to zero then calls
 * OnScaleToCleanCompleted, which destroys the object about 0.8 s after the update with the default
 * times.
 */
using System.Collections;
using System.Collections.Generic;
using component;
using UnityEngine;

public class ScoreSheet : MonoBehaviour {

    private SpriteSheet scoreSheet;
    
    private void Awake()
    {
        scoreSheet = GetComponent<SpriteSheet>();
    }

    /// <summary>
    /// Each call with autoDestroy starts its own timer, so the earliest call decides when the
    /// object goes.
    /// </summary>
    public void UpdateScore(int score, bool autoDestroy = true)
    {
        scoreSheet.setValue(score, AlignType.CENTER, true);
        if(autoDestroy)
        {
            StartCoroutine(AutoRemove());  
        }
    }
    
    IEnumerator AutoRemove()
    {
        yield return new WaitForSeconds(0.5f);
        ScaleToClean();
    }

    private void MoveUp(float offsetY, float duration = 0.3f)
    {
        Vector3 target = transform.localPosition + new Vector3(0f, offsetY, 0f);
        Hashtable move = iTween.Hash("position", target, "isLocal", true, "time", duration, "easetype", iTween.EaseType.easeInOutCubic);
        iTween.MoveTo(gameObject, move);
    }

    private void ScaleUp(float duration = 0.3f)
    {
        Hashtable scaleUp = iTween.Hash("scale", Vector3.one, "time", duration, "easetype", iTween.EaseType.easeInOutCubic);
        // Scale is reset to zero first so the tween always grows from nothing.
        transform.localScale = Vector3.zero;
        iTween.ScaleTo(gameObject, scaleUp);
    }

    public void ScaleToClean(float duration = 0.3f)
    {
        Hashtable scaleDown = iTween.Hash("scale", Vector3.zero, "time", duration, "easetype", iTween.EaseType.easeInBack);
        scaleDown.Add("oncomplete", new iTween.iTweenCallBack(OnScaleToCleanCompleted));
        iTween.ScaleTo(gameObject, scaleDown);
    }

    private void OnScaleToCleanCompleted(GameObject gameObject, object param)
    {
        if(this.gameObject == null)
        {
            return;
        }
        Destroy(this.gameObject);
    }
}
