/*
 * Plays the ParticleSystem on the same object whenever it is enabled and runs callbacks registered
 * by playback time. When this frame's deltaTime would carry playback to main.duration, it flushes
 * any key frames still left and calls completeHandler. It then disables or destroys the object if
 * those flags are set. Key frames are sorted lazily, with the class itself as comparer. Disabling
 * clears them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate void ParticleEffectCompleteHandler(ParticleEffect effect);
public delegate void ParticleEffectKeyFrameHandler(ParticleEffect effect, object param);

public class ParticleEffect : MonoBehaviour, IComparer<ParticleEffectKeyFrame>
{
    private List<ParticleEffectKeyFrame> KeyFrames = new List<ParticleEffectKeyFrame>();
    private ParticleSystem particle;
    public ParticleEffectCompleteHandler completeHandler;
    public bool AutoDisable;
    public bool AutoDestroy;
    private bool KeyFrameListDirty = false;

    private void Awake()
    {
        particle = GetComponent<ParticleSystem>();
    }
    private void OnEnable()
    {
        // particle is cached in Awake, which Unity runs before the first OnEnable.
        if (!particle.isPlaying)
        {
            particle.Play();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!particle.isPlaying)
        {
            return;
        }
        // Sorting happens only after AddKeyFrame, so frames added from a callback are ordered on
        // the next Update.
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
            for (int i = 0; i < KeyFrames.Count; i++)
            {
                ParticleEffectKeyFrame keyFrame = KeyFrames[i];
                // A key frame fires when its time falls in (particle.time, particle.time +
                // deltaTime], or at once if its time is 0. For example, with time 0.9 and
                // deltaTime 0.016, it fires while particle.time is in [0.884, 0.9). Because the
                // list is sorted, stopping at the first frame not due leaves every later one for
                // future frames.
                if (keyFrame.time != 0 && (particle.time >= keyFrame.time || particle.time + Time.deltaTime < keyFrame.time))
                {
                    break;
                }
                // Stepping i back keeps the loop on the element that moved into this slot after
                // the removal.
                KeyFrames.RemoveAt(i--);
                if (keyFrame.callback != null)
                    keyFrame.callback(this, keyFrame.callbackParam);
            }
        }

        if (particle.time < particle.main.duration)
        {
            // Completion runs on the last frame before duration. For example, with duration 2,
            // time 1.99 and deltaTime 0.02 it fires, and on the next frame time is no longer below
            // duration.
            if (particle.time + Time.deltaTime >= particle.main.duration)
            {
                if (KeyFrames.Count > 0)
                {
                    while (KeyFrames.Count > 0)
                    {
                        ParticleEffectKeyFrame keyframe = KeyFrames[0];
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
        }
    }

    public float duration
    {
        get
        {
            return particle.main.duration;
        }
    }

    /// <summary>
    /// time is compared with ParticleSystem.time in seconds. A time of 0 fires on the next playing
    /// frame.
    /// </summary>
    public void AddKeyFrame(float time, ParticleEffectKeyFrameHandler callback, object callbackParam = null)
    {
        KeyFrameListDirty = true;
        ParticleEffectKeyFrame keyFrame = new ParticleEffectKeyFrame();
        keyFrame.time = time;
        keyFrame.callback = callback;
        keyFrame.callbackParam = callbackParam;
        KeyFrames.Add(keyFrame);
    }

    private void OnDisable()
    {
        // This runs after the end-of-playback flush when AutoDisable is set, so no pending
        // callback is lost there.
        ClearKeyFrames();
    }
    public void ClearKeyFrames()
    {
        KeyFrames.Clear();
    }

    /// <summary>
    /// Orders key frames ascending by time. List.Sort is not stable, so frames with equal times may
    /// run in any order.
    /// </summary>
    public int Compare(ParticleEffectKeyFrame x, ParticleEffectKeyFrame y)
    {
        if (x.time < y.time)
        {
            return -1;
        }
        else if (x.time > y.time)
        {
            return 1;
        }
        return 0;
    }
}
public class ParticleEffectKeyFrame
{
    public float time;
    public ParticleEffectKeyFrameHandler callback;
    public object callbackParam;
}
