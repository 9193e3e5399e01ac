/*
 * Plays background music and sound effects through two AudioSources on one lazily created
 * GameObject, and plays sequences of clips through MultiSound. Track changes, mute and pause all
 * go through volume fades driven by TimerUtils countdowns. A fade down ends in
 * volumnFadeDownComplete, which either stops the track and saves its position (muted or paused) or
 * starts currentBackgroundMusic at volume 0 and fades it up. mute and pause share the saved
 * position, and each changes playback only while the other is off. Clips come from ResourceUtils.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    public class AudioUtils
    {
        private GameObject audioObject;
        private AudioSource bgAudio;
        private AudioSource soundAudio;
        /// <summary>
        /// Id of the running fade timer, 0 when no fade is active; at most one fade runs at a time.
        /// </summary>
        private int volumnTimerId;
        private const float volumnFadeUpDuration = 1.0f;
        private const float volumnFadeDownDuration = 0.5f;
        private static AudioUtils instance = new AudioUtils();
        /// <summary>
        /// Target background volume; fades step toward it rather than toward a fixed 1.
        /// </summary>
        private float _volumnBg = 1.0f;
        private float _volumnSound = 1.0f;
        private string currentBackgroundMusic;
        private bool _mute;
        private bool _pause;
        /// <summary>
        /// Playback time that playBgm starts from; it is set by playBackgroundMusic and when music
        /// stops for mute or pause, so unmuting resumes where the track stopped.
        /// </summary>
        private float position;

        public bool vibrator { get; set; }
            
        /// <summary>
        /// Clamped to 0..1. While a fade runs, the source volume is left alone because the fade
        /// steps read volumnBg as their target. Setting 0 mutes and any higher value unmutes: 0
        /// fades the music out and stops it, and a later 0.3 restarts it from the saved position.
        /// </summary>
        public float volumnBg
        {
            get
            {
                return _volumnBg;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                else if (value > 1)
                {
                    value = 1;
                }
                _volumnBg = value;
                if (volumnTimerId == 0 && bgAudio != null)
                {
                    bgAudio.volume = value;
                }
                if (value == 0)
                {
                    mute = true;
                }
                else
                {
                    mute = false;
                }
            }
        }

        public float volumnSound
        {
            get
            {
                return _volumnSound;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                else if (value > 1)
                {
                    value = 1;
                }
                _volumnSound = value;
                if (soundAudio != null)
                {
                    soundAudio.volume = value;
                }
            }
        }

        /// <summary>
        /// Only a change of value acts. Muting fades the music down and stops it; unmuting replays
        /// the remembered track from the saved position. While paused, only the flag is stored.
        /// </summary>
        public bool mute
        {
            get
            {
                return _mute;
            }
            set
            {
                if (_mute == value)
                {
                    return;
                }
                _mute = value;
                if (pause)
                {
                    return;
                }
                if (_mute)
                {
                    if (bgAudio != null && bgAudio.isPlaying)
                    {
                        volumnFadeDown();
                    }
                }
                else
                {
                    playBackgroundMusic(currentBackgroundMusic, position);
                }
            }
        }

        /// <summary>
        /// Mirrors mute: pausing fades down and stops the music, and resuming replays it from
        /// position; while muted, only the flag changes.
        /// </summary>
        public bool pause
        {
            get
            {
                return _pause;
            }
            set
            {
                if (_pause == value)
                {
                    return;
                }
                _pause = value;
                if (mute)
                {
                    return;
                }
                if (_pause)
                {
                    if (bgAudio != null && bgAudio.isPlaying)
                    {
                        volumnFadeDown();
                    }
                }
                else
                {
                    playBackgroundMusic(currentBackgroundMusic, position);
                }
            }
        }

        public static AudioUtils getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Asking for the track already playing does nothing. Otherwise the path and start position
        /// are stored even when muted, so unmuting plays them. If another track is playing, it
        /// fades down and volumnFadeDownComplete starts the new one; if nothing is playing, the new
        /// track starts at volume 0 and fades up.
        /// </summary>
        public void playBackgroundMusic(string path, float position = 0)
        {
            if (currentBackgroundMusic == path && bgAudio != null && bgAudio.isPlaying)
            {
                return;
            }
            currentBackgroundMusic = path;
            this.position = position;
            if (mute)
            {
                return;
            }
            if (bgAudio == null)
            {
                createBgSouce();
            }
            if (bgAudio.isPlaying)
            {
                volumnFadeDown();
            }
            else
            {
                if (currentBackgroundMusic != null)
                {
                    playBgm(currentBackgroundMusic, 0);
                    volumnFadeUp();
                }
            }
        }

        /// <summary>
        /// Starts the clip after a 0.1 second delay at the given volume, from the stored position;
        /// a position of 0 or below starts from the beginning.
        /// </summary>
        private void playBgm(string path, float volumn = 1f)
        {
            if (mute)
            {
                return;
            }
            bgAudio.clip = getAudioClip(path);
            bgAudio.volume = volumn;
            bgAudio.PlayDelayed(0.1f);
            if (position > 0)
            {
                bgAudio.time = position;
            }
            else
            {
                bgAudio.time = 0;
            }
        }

        /// <summary>
        /// Replaces any running fade, so a fade up in progress is cut off and the volume ramps down
        /// from wherever it is.
        /// </summary>
        private void volumnFadeDown()
        {
            if (volumnTimerId > 0)
            {
                TimerUtils.getInstance().removeTimer(volumnTimerId);
            }
            volumnTimerId = TimerUtils.getInstance().setCountdown(volumnFadeDownDuration, volumnFadeDownComplete, volumnFadeDownUpdate, Time.fixedDeltaTime);
        }

        private void volumnFadeUp()
        {
            if (volumnTimerId > 0)
            {
                TimerUtils.getInstance().removeTimer(volumnTimerId);
            }
            volumnTimerId = TimerUtils.getInstance().setCountdown(volumnFadeUpDuration, volumnFadeUpComplete, volumnFadeUpUpdate, Time.fixedDeltaTime);
        }

        /// <summary>
        /// Steps the volume by volumnBg divided by the number of fixed steps in the fade. Example:
        /// volumnBg 0.8 over 1.0 s with fixedDeltaTime 0.02 gives 50 steps of 0.016. On reaching
        /// the target, the timer is removed and completion is called directly.
        /// </summary>
        private void volumnFadeUpUpdate(float remains)
        {
            bgAudio.volume = Mathf.Min(volumnBg, bgAudio.volume + volumnBg / (volumnFadeUpDuration / Time.fixedDeltaTime));
            if (bgAudio.volume >= volumnBg)
            {
                TimerUtils.getInstance().removeTimer(volumnTimerId);
                volumnFadeUpComplete();
            }
        }

        private void volumnFadeUpComplete()
        {
            volumnTimerId = 0;
        }

        /// <summary>
        /// Uses the same step scheme over 0.5 s, e.g. 25 steps of 0.032 for volumnBg 0.8 and
        /// fixedDeltaTime 0.02.
        /// </summary>
        private void volumnFadeDownUpdate(float remains)
        {
            bgAudio.volume = Mathf.Max(0, bgAudio.volume - volumnBg / (volumnFadeDownDuration / Time.fixedDeltaTime));
            if (bgAudio.volume <= 0)
            {
                TimerUtils.getInstance().removeTimer(volumnTimerId);
                volumnFadeDownComplete();
            }
        }

        /// <summary>
        /// Ends every fade down. With mute or pause set, the track stops and its time is kept in
        /// position; otherwise the fade was a track change, and the remembered track starts quietly
        /// and fades up.
        /// </summary>
        private void volumnFadeDownComplete()
        {
            volumnTimerId = 0;
            if (mute || pause)
            {
                if (bgAudio.isPlaying)
                {
                    position = bgAudio.time;
                    bgAudio.Stop();
                }
            }
            else
            {
                if (currentBackgroundMusic != null)
                {
                    playBgm(currentBackgroundMusic, 0);
                    volumnFadeUp();
                }
            }
        }

        /// <summary>
        /// Plays a one-shot effect at volumnSound and does nothing when that volume is 0. A call
        /// with only a path resolves to this overload rather than to the one with optional
        /// parameters.
        /// </summary>
        public void playSound(string path)
        {
            if (volumnSound <= 0)
            {
                return;
            }
            if (soundAudio == null)
            {
                createSoundSouce();
            }
            AudioClip clip = getAudioClip(path);
            if (clip != null)
            {
                soundAudio.PlayOneShot(clip, volumnSound);
            }
        }

        /// <summary>
        /// With loop set, the shared sound source plays the clip as its own looping clip from time,
        /// replacing any earlier loop; otherwise the clip plays as a one-shot.
        /// </summary>
        public void playSound(string path, bool loop = false, float time = 0)
        {
            if (volumnSound <= 0)
            {
                return;
            }
            if (soundAudio == null)
            {
                createSoundSouce();
            }
            AudioClip clip = getAudioClip(path);
            if (clip != null)
            {
                if (loop)
                {
                    soundAudio.loop = true;
                    soundAudio.clip = clip;
                    soundAudio.time = time;
                    soundAudio.Play();
                }
                else
                {
                    soundAudio.PlayOneShot(clip, volumnSound);
                }
            }
        }

        /// <summary>
        /// quit stops the source at once; otherwise only looping is turned off, so the current pass
        /// of the clip finishes.
        /// </summary>
        public void stopLoopSound(bool quit = true)
        {
            if (soundAudio != null)
            {
                if (quit)
                {
                    soundAudio.Stop();
                }
                else
                {
                    soundAudio.loop = false;
                }
            }
        }

        public void stopAllSound()
        {
            if (soundAudio != null)
            {
                if (soundAudio.isPlaying)
                {
                    soundAudio.Stop();
                }
            }
        }

        private void createBgSouce()
        {
            if (audioObject == null)
            {
                audioObject = new GameObject("AUDIO");
            }
            if (bgAudio == null)
            {
                // Both sources share the AUDIO GameObject; the music source loops and starts at
                // volumnBg.
                AudioSource source = audioObject.AddComponent<AudioSource>();
                source.playOnAwake = true;
                source.loop = true;
                source.volume = volumnBg;
                bgAudio = source;
            }
        }

        private void createSoundSouce()
        {
            if (audioObject == null)
            {
                audioObject = new GameObject("AUDIO");
            }
            if (soundAudio == null)
            {
                AudioSource source = audioObject.AddComponent<AudioSource>();
                source.playOnAwake = true;
                source.loop = false;
                source.volume = volumnSound;
                soundAudio = source;
            }
        }

        /// <summary>
        /// The MultiSound starts playing in its constructor, and the new object is not kept.
        /// </summary>
        public void playMultiSound(string[] paths, MultiSoundCompleteCallback callback = null)
        {
            new MultiSound(paths, callback);
        }

        private AudioClip getAudioClip(string path)
        {
            return ResourceUtils.getResource<AudioClip>(path);
        }
    }

    /// <summary>
    /// Plays clips one after another, each on a pooled AudioSource of a shared static GameObject,
    /// polling every fixed step for the current clip to end before starting the next. Missing clips
    /// are skipped, and the callback runs after the last one.
    /// </summary>
    class MultiSound
    {
        /// <summary>
        /// Static across instances: the GameObject and the pool of idle sources are created
        /// together in createSoundSouce, which every instance reaches through play() before using
        /// them.
        /// </summary>
        private static GameObject audioObject;
        private static List<AudioSource> audioSources;
        private AudioSource currentAudioSource;
        public MultiSoundCompleteCallback callback;
        private string[] paths;
        private int index;
        private int timerId;
        private bool _finish;

        public MultiSound(string[] paths, MultiSoundCompleteCallback callback = null)
        {
            this.paths = paths;
            this.callback = callback;
            play();
        }

        /// <summary>
        /// Reuses an idle source from the pool or adds a new one; sources return to the pool only
        /// in checkSoundComplete, so sequences playing at the same time get separate sources.
        /// </summary>
        private static AudioSource createAudioSource()
        {
            if (audioSources.Count > 0)
            {
                AudioSource source = audioSources[0];
                audioSources.RemoveAt(0);
                return source;
            }
            else
            {
                AudioSource source = audioObject.AddComponent<AudioSource>();
                source.playOnAwake = true;
                source.loop = false;
                return source;
            }
        }

        private void createSoundSouce()
        {
            if (audioObject == null)
            {
                audioObject = new GameObject("AUDIO_MULTI");
                audioSources = new List<AudioSource>();
            }
        }

        public Boolean finish
        {
            get
            {
                return _finish;
            }
        }

        private void play()
        {
            if (audioObject == null)
            {
                createSoundSouce();
            }
            index = 0;
            next();
        }

        /// <summary>
        /// When index passes the end, including at once for an empty array or one with only missing
        /// clips, the callback runs synchronously, even inside the constructor. A missing clip
        /// advances index and recurses without starting the timer.
        /// </summary>
        private void next()
        {
            if (index >= paths.Length)
            {
                _finish = true;
                removeTimer();
                if (callback != null)
                {
                    callback();
                }
            }
            else
            {
                AudioClip clip = ResourceUtils.getResource<AudioClip>(paths[index]);
                if (clip != null)
                {
                    addTimer();
                    currentAudioSource = createAudioSource();
                    currentAudioSource.PlayOneShot(clip, AudioUtils.getInstance().volumnSound);
                }
                else
                {
                    index++;
                    next();
                }
            }
        }

        private void addTimer()
        {
            if (timerId == 0)
            {
                timerId = TimerUtils.getInstance().setCountdown(float.MaxValue, null, checkSoundComplete, Time.fixedDeltaTime);
            }
        }

        private void removeTimer()
        {
            if (timerId > 0)
            {
                TimerUtils.getInstance().removeTimer(timerId);
                timerId = 0;
            }
        }

        /// <summary>
        /// A source that compares equal to null, which for a Unity object includes a destroyed one,
        /// is not returned to the pool; a finished source is pooled and the next clip starts.
        /// </summary>
        private void checkSoundComplete(float remainSeconds)
        {
            if (currentAudioSource == null)
            {
                index++;
                next();
                return;
            }
            if (!currentAudioSource.isPlaying)
            {
                audioSources.Add(currentAudioSource);
                index++;
                next();
            }
        }
    }
}
