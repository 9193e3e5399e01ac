/*
 * Plays a sprite animation once and, when its clip ends, reports to CompleteCallback and can then
 * disable or destroy the object. Start attaches an AnimationEnd event to the current clip on layer
 * 0, and Unity calls AnimationEnd through that event.
 */
using UnityEngine;

public class SpriteEffect : MonoBehaviour
{
    public bool AutoDisable;
    public bool AutoDestroy;
    public AnimationEndCallback CompleteCallback;
    private Animator animator;
    private AnimatorStateInfo stateInfo;
    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    // Start is called before the frame update
    void Start()
    {
        stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        AnimatorClipInfo[] infos = animator.GetCurrentAnimatorClipInfo(0);
        AnimatorClipInfo info = infos[infos.Length - 1];
        AnimationEvent _event = new AnimationEvent();
        // The event is placed at the state's length in seconds, the end of one play-through.
        _event.time = stateInfo.length;
        _event.functionName = "AnimationEnd";
        //动画片段是共用的，只加一次结束事件
        if (!System.Array.Exists(info.clip.events, e => e.functionName == _event.functionName))
        {
            info.clip.AddEvent(_event);
        }
    }

    void AnimationEnd()
    {
        if (CompleteCallback != null)
        {
            CompleteCallback(gameObject);
        }
        if (AutoDisable)
        {
            gameObject.SetActive(false);
        }
        if (AutoDestroy)
        {
            GameObject.Destroy(gameObject);
        }
    }
    private void OnEnable()
    {
        stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        // Restarts the current state from normalized time 0 on each enable (only when the hash is
        // positive), so a re-enabled effect replays from its start.
        if (stateInfo.shortNameHash > 0)
        {
            animator.Play(stateInfo.shortNameHash, 0, 0f);
        }

    }

}
public delegate void AnimationEndCallback(GameObject _gameObject);
