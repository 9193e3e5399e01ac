/*
 * Shows a loading bar while the selected game starts. Each time it is enabled, it fills the bar
 * linearly over the game's configured time and keeps the window topmost once per whole second.
 * Then it pauses the video, hides the window and deactivates itself, which also stops the second
 * coroutine. That coroutine reports zero cost time for the selected game at a configured interval.
 */
using lo;
using UnityEngine;
using UnityEngine.UI;

public class UIGameLoading : MonoBase
{

    public RectTransform tProgress;

    private float MaxProgressWidth;

    private float StartLoadingTime;

    protected override void Awake()
    {
        base.Awake();
        // The width at Awake is taken as 100%.
        MaxProgressWidth = tProgress.rect.width;
    }

    void Start()
    {

    }

    private void OnEnable()
    {
        StartLoadingTime = Time.time;
        tProgress.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
        StartCoroutine(LoopLoadingProgress());
        StartCoroutine(LoopSendEmptyCostTime());
    }

    System.Collections.IEnumerator LoopLoadingProgress()
    {
        var selectGame = CommonModel.getInstance().SelectGameData;
        float delay = selectGame.time;
        float topmostSetTime = -1;
        float elapsed;
        do
        {
            yield return 1;
            elapsed = Time.time - StartLoadingTime;
            // E.g. a time of 10 and 2.5 seconds elapsed give 0.25, a quarter of the full width.
            float progress = elapsed / delay;
            if (Mathf.FloorToInt(elapsed) != topmostSetTime)
            {
                topmostSetTime = Mathf.FloorToInt(elapsed);
                ScreenHelper.SetTopMost();
            }
            tProgress.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, progress * MaxProgressWidth);
        }
        while (elapsed < delay);

        GameVideoPlayer.Instance.Pause();

        ScreenHelper.HideWindow();

        yield return 1;

        gameObject.SetActive(false);
    }

    private System.Collections.IEnumerator LoopSendEmptyCostTime()
    {
        while (true)
        {
            yield return new WaitForSeconds(CommonModel.getInstance().RequestUpdateCostTimeInterval);
            GameSetting game = CommonModel.getInstance().SelectGameData;
            // Id 0 is sent when no game is selected.
            int gameId = game != null ? game.id : 0;
            HttpRequest.Instance.RequestCostTime(gameId, 0);
        }
    }

}
