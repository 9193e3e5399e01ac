// Part of the stand-in for the Unity engine: cameras, sprites, and audio, video, particles and animators as plain clocks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An orthographic camera (size 5): enough to turn world points into screen points.</summary>
    public sealed class Camera : Behaviour
    {
        [SerializeField] private float m_OrthographicSize = 5f;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float aspect = Screen.height == 0 ? 1f : Screen.width / (float)Screen.height;
            float x = (local.x / (m_OrthographicSize * aspect) + 1f) * 0.5f * Screen.width;
            float y = (local.y / m_OrthographicSize + 1f) * 0.5f * Screen.height;
            return new Vector3(x, y, local.z);
        }
    }

    public sealed class SpriteRenderer : Component
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    /// <summary>Plays clips as clocks: isPlaying stays true for the clip's length.</summary>
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_Volume = 1f;
        private bool playing;
        private float delay;
        private float position;
        private readonly List<float> oneShots = new List<float>();

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool isPlaying { get { return playing || oneShots.Count > 0; } }

        /// <summary>The playback position in seconds.</summary>
        public float time { get { return position; } set { position = Math.Max(0f, value); } }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            if (m_Clip is null) return;
            this.delay = Math.Max(0f, delay);
            position = 0f;
            playing = true;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip is null || !isActiveAndEnabled) return;
            oneShots.Add(clip.length);
        }

        public void Stop()
        {
            playing = false;
            position = 0f;
            oneShots.Clear();
        }

        internal override void EngineEnable() { if (m_PlayOnAwake) Play(); }
        internal override void EngineDisable() { Stop(); }

        internal override void EngineTick(float dt)
        {
            for (int i = oneShots.Count - 1; i >= 0; i--)
            {
                oneShots[i] -= dt;
                if (oneShots[i] <= 0f) oneShots.RemoveAt(i);
            }
            if (!playing) return;
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f) return;
                dt = -delay;
                delay = 0f;
            }
            position += dt;
            float length = m_Clip is null || m_Clip.destroyed ? 0f : m_Clip.length;
            if (position < length) return;
            if (m_Loop && length > 0f) position %= length;
            else Stop();
        }
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>The system's main settings.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get { return system.m_Duration; } }
        }

        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Looping = true;
        [SerializeField] private bool m_PlayOnAwake = true;
        private bool playing;
        private float elapsed;

        public MainModule main { get { return new MainModule(this); } }
        public bool isPlaying { get { return playing; } }

        /// <summary>Seconds into the current cycle (0..duration).</summary>
        public float time { get { return elapsed; } }

        public void Play()
        {
            if (playing) return;
            playing = true;
            elapsed = 0f;
        }

        internal override void EngineEnable() { if (m_PlayOnAwake) Play(); }
        internal override void EngineDisable() { playing = false; elapsed = 0f; }

        internal override void EngineTick(float dt)
        {
            if (!playing) return;
            elapsed += dt;
            if (elapsed < m_Duration) return;
            if (m_Looping && m_Duration > 0f) elapsed %= m_Duration;
            else
            {
                elapsed = m_Duration;
                playing = false;
            }
        }
    }

    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;

        public AnimationEvent() { }
    }

    /// <summary>A state's clip: its events call the named methods on the animated object.</summary>
    public sealed class AnimationClip : Object
    {
        private readonly List<AnimationEvent> added = new List<AnimationEvent>();

        /// <summary>A copy of the clip's events, as Unity gives.</summary>
        public AnimationEvent[] events { get { return added.ToArray(); } }

        public void AddEvent(AnimationEvent evt) { if (evt != null) added.Add(evt); }
    }

    public struct AnimatorClipInfo
    {
        private readonly AnimationClip animationClip;

        internal AnimatorClipInfo(AnimationClip clip) { animationClip = clip; }

        public AnimationClip clip { get { return animationClip; } }
    }

    public struct AnimatorStateInfo
    {
        private readonly float stateLength;
        private readonly float stateTime;
        private readonly int hash;

        internal AnimatorStateInfo(float length, float normalizedTime, int hash)
        {
            stateLength = length;
            stateTime = normalizedTime;
            this.hash = hash;
        }

        public float length { get { return stateLength; } }
        /// <summary>Cycles played: the integer part counts loops, the fraction is the progress.</summary>
        public float normalizedTime { get { return stateTime; } }
        public int shortNameHash { get { return hash; } }
    }

    /// <summary>Runs one state at a time; the first state starts when the Animator is enabled.</summary>
    public sealed class Animator : Behaviour
    {
        /// <summary>A state as a prefab lists it: {"name": "Explode", "length": 0.8, "loop": false}.</summary>
        [Serializable]
        internal sealed class State
        {
            [SerializeField] internal string name = "State";
            [SerializeField] internal float length = 1f;
            [SerializeField] internal bool loop;
            /// <summary>Made with the state and shared by the copies of its prefab, as Unity's clips are assets.</summary>
            [SerializeField] internal AnimationClip clip = new AnimationClip();

            internal AnimationClip Clip { get { clip.name = name; return clip; } }
        }

        [SerializeField] private List<State> m_States = new List<State>();
        private State current;
        private float seconds;

        internal static int Hash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)(h & 0x7FFFFFFF) | 1;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (current == null) return new AnimatorStateInfo(0f, 0f, 0);
            float len = current.length;
            return new AnimatorStateInfo(len, len > 0f ? seconds / len : 0f, Hash(current.name));
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return current == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(current.Clip) };
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            State s = m_States.Find(x => Hash(x.name) == stateNameHash);
            if (s == null) { Debug.LogError("Animator.Play: no state with hash " + stateNameHash); return; }
            current = s;
            seconds = float.IsInfinity(normalizedTime) ? 0f : normalizedTime * s.length;
        }

        internal override void EngineEnable()
        {
            current = m_States.Count > 0 ? m_States[0] : null;
            seconds = 0f;
        }

        internal override void EngineTick(float dt)
        {
            if (current == null) return;
            float before = seconds;
            seconds += dt;
            State s = current;
            AnimationClip clip = s.Clip;
            foreach (AnimationEvent e in clip.events)
            {
                if (Passed(e.time, before, seconds, s)) Fire(e.functionName);
                if (!ReferenceEquals(current, s) || destroyed) return;
            }
        }

        /// <summary>Whether the clip time t was reached in (before, after] (each cycle when looping).</summary>
        private static bool Passed(float t, float before, float after, State s)
        {
            if (!s.loop || s.length <= 0f) return t > before && t <= after || (before == 0f && t == 0f);
            for (float cycle = (float)Math.Floor(before / s.length) * s.length; cycle <= after; cycle += s.length)
            {
                float at = cycle + t;
                if (at > before && at <= after) return true;
            }
            return false;
        }

        private void Fire(string functionName)
        {
            if (string.IsNullOrEmpty(functionName)) return;
            foreach (Component c in gameObject.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) Engine.SendWithArgument(c, functionName, null);
        }
    }
}

namespace UnityEngine.Video
{
    /// <summary>Plays a video as a clock: `started` on play, `loopPointReached` after the clip's length (StandInHost.VideoLength).</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        [SerializeField] private string m_Url = "";
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Looping;
        [SerializeField] private RenderTexture m_TargetTexture;
        private bool playing, paused, startPending, prepared;
        private float position;

        public event EventHandler started;
        public event EventHandler loopPointReached;

        /// <summary>Setting a new url on an enabled player that plays on awake starts it.</summary>
        public string url
        {
            get { return m_Url; }
            set
            {
                if (m_Url == value) return;
                m_Url = value ?? "";
                prepared = false;
                if (playing || (m_PlayOnAwake && isActiveAndEnabled)) { playing = false; Play(); }
            }
        }

        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public bool isPaused { get { return paused; } }
        public uint width { get { return prepared ? (uint)StandInHost.VideoWidth : 0u; } }
        public uint height { get { return prepared ? (uint)StandInHost.VideoHeight : 0u; } }

        public void Play()
        {
            if (paused) { paused = false; return; }
            if (playing || string.IsNullOrEmpty(m_Url)) return;
            playing = true;
            position = 0f;
            startPending = true;
        }

        public void Pause()
        {
            if (playing) paused = true;
        }

        internal override void EngineEnable() { if (m_PlayOnAwake) Play(); }

        internal override void EngineDisable()
        {
            playing = paused = startPending = false;
            position = 0f;
        }

        internal override void EngineTick(float dt)
        {
            if (!playing || paused) return;
            if (startPending)
            {
                startPending = false;
                prepared = true;
                started?.Invoke(this);
                return;
            }
            position += dt;
            if (position < StandInHost.VideoLength) return;
            position = 0f;
            if (!m_Looping) playing = false;
            loopPointReached?.Invoke(this);
        }
    }
}
