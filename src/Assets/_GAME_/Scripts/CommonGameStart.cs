/*
 * Plays a round-start intro on this RectTransform: the Rounds slide in from the right while
 * growing from zero scale, their parent pulses, the background fades in and two lights sweep
 * across in opposite directions. A DOTween sequence then calls TweenRoundLeave, which slides the
 * rounds out to the left and destroys this object 1.5 seconds later. Start stores each round's
 * resting position in RoundPositions, which TweenRoundLeave reads, so Start must run first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

//GameStart或GameRoundStart

public class CommonGameStart : ModelMessageCarer
{
    public RectTransform TopLight;
    public RectTransform BottomLight;

    public RectTransform[] Rounds;
    public Sprite[] RoundIndexSprites;
    private Vector3[] RoundPositions;
    private Image Bg;
    // Start is called before the frame update
    void Start()
    {
        Rect mainRect = (transform as RectTransform).rect;
        RoundPositions = new Vector3[Rounds.Length];
        Vector3 newPosition;
        // Offset that moves Rounds[0] to half this rect's width plus half its own width. For
        // example, a width of 1000 with Rounds[0] at x -200 and 100 wide gives 500 + 200 + 50 =
        // 750, so it starts at x 550; every round shifts by the same 750.
        float DeltaDistance = mainRect.width / 2 - Rounds[0].localPosition.x + Rounds[0].rect.width / 2;
        for (int i = 0; i < RoundPositions.Length; i++)
        {
            RoundPositions[i] = newPosition = Rounds[i].localPosition;
            newPosition.x += DeltaDistance;
            Rounds[i].localPosition = newPosition;
            Rounds[i].DOLocalMove(RoundPositions[i], 0.5f).SetDelay(i * 0.1f);
            Rounds[i].localScale = Vector3.zero;
            Rounds[i].DOScale(1, 0.5f).SetDelay(i * 0.1f);
        }
        Sequence mSequence = DOTween.Sequence();
        // Waits 0.5 + n*0.1 s, just after the last round's entry ends at (n-1)*0.1 + 0.5 s, before
        // pulsing the parent up and back down.
        mSequence.Append(Rounds[0].parent.DOScale(1.35f, 0.35f).SetDelay(0.5f + RoundPositions.Length * 0.1f));
        mSequence.Append(Rounds[0].parent.DOScale(1, 0.35f));
        mSequence.AppendInterval(0.35f);
        mSequence.AppendCallback(TweenRoundLeave);

        Bg = GetComponent<Image>();
        Bg.GetComponent<CanvasRenderer>().SetAlpha(0);
        Bg.CrossFadeAlpha(1, 0.5f, true);

        Vector3 _position = TopLight.localPosition;
        _position.x = -mainRect.width / 2 - TopLight.rect.width / 2;
        TopLight.localPosition = _position;
        TopLight.DOLocalMoveX(-_position.x, 2.5f).SetEase(Ease.InOutCubic);

        _position = BottomLight.localPosition;
        _position.x = mainRect.width / 2 + BottomLight.rect.width / 2;
        BottomLight.localPosition = _position;
        BottomLight.DOLocalMoveX(-_position.x, 2.5f).SetEase(Ease.InOutCubic);

        // 切换轮次，最后一个轮次显示相应的数字
        int Round = CommonModel.getInstance().CurrentGameIndex;
        if (Round > 0)
        {
            Image lastRound = Rounds[Rounds.Length - 1].GetComponent<Image>();
            // Round is used as a 1-based index here, so it must not exceed
            // RoundIndexSprites.Length.
            lastRound.sprite = RoundIndexSprites[Round - 1];
            lastRound.SetNativeSize();
        }
    }
    void TweenRoundLeave()
    {
        Rect mainRect = (transform as RectTransform).rect;
        float DeltaDistance = mainRect.width / 2 - Rounds[0].localPosition.x + Rounds[0].rect.width / 2;
        Vector3 newPosition;
        for (int i = 0; i < RoundPositions.Length; i++)
        {
            newPosition = RoundPositions[i];
            newPosition.x += DeltaDistance;
            // Sends each round to the mirror of its start x. In the example above, -200 + 750 =
            // 550 becomes -550.
            Rounds[i].DOLocalMoveX(-newPosition.x, 0.5f).SetDelay(i * 0.1f);
        }
        FadeAlpha(0, 1);
        DOTween.Sequence().AppendInterval(1.5f).AppendCallback(() => { Destroy(gameObject); });
    }
}
