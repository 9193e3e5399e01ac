/*
 * Quits the app after a random time limit, showing a tip on entry and again three seconds before
 * exit. The object persists across scene loads, and disabling or destroying it also quits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestRuntime : MonoBehaviour
{
    bool IsQuiting;
    
    void Start()
    {
        // The integer overload of Range excludes the maximum, so the delay is 1800 to 3599
        // seconds.
        float a = Random.Range(1800, 3600);

        StartCoroutine(AutoQuit(a));

        GameObject.DontDestroyOnLoad(gameObject);
    }

    IEnumerator AutoQuit(float delay)
    {
        AndroidInterface.ShowTip("进入临时授权");

        yield return new WaitForSeconds(delay);

        AndroidInterface.ShowTip("临时授权结束,即将退出程序");

        yield return new WaitForSeconds(3.0f);

		// Set before Quit so that OnDisable and OnDestroy do not call Quit a second time.
		IsQuiting = true;

        AndroidInterface.Quit();
    }

    void OnDisable()
    {
        if (IsQuiting)
        {
            return;
        }

        IsQuiting = true;

        AndroidInterface.Quit();
    }

    void OnDestroy()
    {
        if (IsQuiting)
        {
            return;
        }

        IsQuiting = true;

        AndroidInterface.Quit();
    }
}
