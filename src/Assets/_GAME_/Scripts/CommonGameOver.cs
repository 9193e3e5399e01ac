/*
 * Fades this object's Image and its first child's Image in over half a second, then pulses the
 * child between scale 1 and 1.1 every half second. Alongside, GameOver waits 3 seconds, calls
 * FadeAlpha, waits 1 more second and destroys the object. Destroying the object also ends the
 * endless pulse loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
//GameOver或GameWin，有3秒停留，请注意
public class CommonGameOver : ModelMessageCarer
{
    void Start()
    {
        StartCoroutine(GameOver());
        StartCoroutine(ScaleOver());
    }
    IEnumerator ScaleOver()
    {
        Image over = transform.GetChild(0).GetComponent<Image>();
        // A zero-length fade snaps alpha to 0, so the next call fades in from fully transparent.
        over.CrossFadeAlpha(0, 0, true);
        over.CrossFadeAlpha(1, 0.5f, true);
        float duration = 0.5f;
        while (true)
        {
            over.transform.DOScale(1.1f, duration);
            yield return new WaitForSeconds(duration);
            over.transform.DOScale(1f, duration);
            yield return new WaitForSeconds(duration);
        }
    }
    IEnumerator GameOver()
    {
        Image bg = GetComponent<Image>();
        bg.CrossFadeAlpha(0, 0, true);
        bg.CrossFadeAlpha(1, 0.5f, true);
        yield return new WaitForSeconds(3);
        FadeAlpha(0, 0.5f);
        yield return new WaitForSeconds(1);
        GameObject.Destroy(gameObject);
        yield break;
    }
}
