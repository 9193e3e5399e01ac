/*
 * Extends the sprite effect with callbacks at chosen points of the animation. AddKeyFrame queues
 * callbacks keyed by normalized time and marks the list dirty; Update sorts the list by time
 * through Compare, then fires and removes each key frame whose time falls in the coming frame.
 * When the clip's end event calls AnimationEnd, any key frames still left are fired, then
 * completeHandler runs, then the object is disabled or destroyed. Disabling clears the list
 * through OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate void SpriteEffectCompleteHandler(SpriteEffectWithCallback effect);
public delegate void SpriteEffectKeyFrameHandler(SpriteEffectWithCallback effect, object param);

public class SpriteEffectWithCallback : MonoBehaviour, IComparer<SpriteEffectKeyFrame>
{
    private List<SpriteEffectKeyFrame> KeyFrames = new List<SpriteEffectKeyFrame>();
    public SpriteEffectCompleteHandler completeHandler;
    public bool AutoDisable;
    public bool AutoDestroy;
    private Animator animator;
    private AnimatorStateInfo stateInfo;
    private bool KeyFrameListDirty = false;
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
        if (KeyFrames.Count > 0)
        {
            // Flushes key frames still pending when the clip ends, in list order, so none is
            // skipped.
            while (KeyFrames.Count > 0)
            {
                SpriteEffectKeyFrame keyframe = KeyFrames[0];
                KeyFrames.RemoveAt(0);
                if (keyframe.callback != null)
                    keyframe.callback(this, keyframe.callbackParam);
            }

        }
        if (completeHandler != null)
        {
            completeHandler(this);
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
        if (stateInfo.shortNameHash > 0)
        {
            animator.Play(stateInfo.shortNameHash, 0, 0f);
        }

    }

    private void OnDisable()
    {
        ClearKeyFrames();
    }

    public float duration
    {
        get
        {
            // A zero length is taken as not yet read, for example before Start, so the animator is
            // queried again.
            if (stateInfo.length == 0)
            {
                stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            }
            return stateInfo.length;
        }
    }
    void Update()
    {
        if (!animator.enabled)
        {
            return;
        }
        // Sorting waits until the next Update, so several AddKeyFrame calls cost one sort.
        // Ascending order lets the loop below stop at the first key frame that is not yet due.
        if (KeyFrameListDirty)
        {
            KeyFrameListDirty = false;
            if (KeyFrames.Count > 1)
            {
                KeyFrames.Sort(this);
            }
        }
        if (KeyFrames.Count > 0)
        {
            stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            for (int i = 0; i < KeyFrames.Count; i++)
            {
                SpriteEffectKeyFrame keyFrame = KeyFrames[i];
                // A key frame at time 0 fires at once; any other fires only if normalizedTime <
                // time <= normalizedTime + deltaTime/length. For example, a 2 s length and 0.02 s
                // deltaTime give a step of 0.01: at 0.495 a key frame at 0.5 fires, at 0.48 it
                // waits.
                if (keyFrame.time != 0 && (stateInfo.normalizedTime >= keyFrame.time || stateInfo.normalizedTime + Time.deltaTime / stateInfo.length < keyFrame.time))
                {
                    break;
                }
                // The key frame is removed before its callback runs, and i-- lets the next item,
                // now at this index, be checked. A callback that adds or clears key frames
                // therefore never sees this one again.
                KeyFrames.RemoveAt(i--);
                if (keyFrame.callback != null)
                    keyFrame.callback(this, keyFrame.callbackParam);
            }
        }
        
    }

    public void AddKeyFrame(float time, SpriteEffectKeyFrameHandler callback, object callbackParam = null)
    {
        KeyFrameListDirty = true;
        SpriteEffectKeyFrame keyFrame = new SpriteEffectKeyFrame();
        keyFrame.time = time;
        keyFrame.callback = callback;
        keyFrame.callbackParam = callbackParam;
        KeyFrames.Add(keyFrame);
    }

    public void ClearKeyFrames()
    {
        KeyFrames.Clear();
    }
    /// <summary>
    /// Orders key frames by ascending time. List.Sort is not stable, so key frames with equal times
    /// may fire in any order.
    /// </summary>
    public int Compare(SpriteEffectKeyFrame x, SpriteEffectKeyFrame y)
    {
        if(x.time < y.time)
        {
            return -1;
        }
        else if(x.time > y.time)
        {
            return 1;
        }
        return 0;
    }
}
public class SpriteEffectKeyFrame
{
    public float time;
    public SpriteEffectKeyFrameHandler callback;
    public object callbackParam;
}
