/*
 * Walks the object back and forth forever along local x between the x values of LeftPosition and
 * RightPosition, keeping its y and z. Each pass picks a direction at random and jumps to the
 * starting side. It mirrors its x scale to face the way it moves, waits delay seconds, then tweens
 * linearly for a random time between durationMin and durationMax. When the tween finishes,
 * WalkComplete starts the next pass.
 */
using DG.Tweening;
using UnityEngine;

public class MoveTargetHorizontal : MonoBehaviour
{
    public Transform LeftPosition;
    public Transform RightPosition;

    public float durationMin = 40;
    public float durationMax = 45;
    public float delay = 5;
    public string[] AppearSoundNames;

    // Start is called before the frame update
    void Start()
    {
        WalkRandom();
    }
    void WalkRandom()
    {
        // Random.value lies in [0, 1], so each direction has about even odds.
        if (Random.value > 0.5)
        {
            WalkL2R();
        }
        else
        {
            WalkR2L();
        }
    }
    void WalkL2R()
    {
        float duration = Random.Range(durationMin, durationMax);
        Vector3 newPosition = transform.localPosition;
        Vector3 tragetPosition = transform.localPosition;
        newPosition.x = LeftPosition.localPosition.x;
        tragetPosition.x = RightPosition.localPosition.x;
        transform.localPosition = newPosition;
        transform.localScale = new Vector3(-1, 1, 1);
        // OnStart fires after the delay, so the appear sound plays as movement begins, not when
        // the pass is set up.
        transform.DOLocalMove(tragetPosition, duration).OnComplete(WalkComplete).SetEase(Ease.Linear).SetDelay(this.delay).OnStart(OnAppear);
    }

    private void OnAppear()
    {
        // A null or empty list plays no sound.
        if (AppearSoundNames != null && AppearSoundNames.Length > 0)
        {
            int index = Random.Range(0, AppearSoundNames.Length);
            AudioPlayer.instance.playSound(AppearSoundNames[index]);
        }
    }

    void WalkR2L()
    {
        float duration = Random.Range(durationMin, durationMax);
        Vector3 newPosition = transform.localPosition;
        Vector3 tragetPosition = transform.localPosition;
        newPosition.x = RightPosition.localPosition.x;
        tragetPosition.x = LeftPosition.localPosition.x;
        transform.localPosition = newPosition;
        transform.localScale = Vector3.one;
        transform.DOLocalMove(tragetPosition, duration).OnComplete(WalkComplete).SetEase(Ease.Linear).SetDelay(this.delay).OnStart(OnAppear);
    }
    void WalkComplete()
    {
        WalkRandom();
    }
}
