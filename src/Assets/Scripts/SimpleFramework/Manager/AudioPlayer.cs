/*
 * Plays one looping background track and short sound effects, choosing clips by name from the
 * Audios array assigned to the component. Awake indexes those clips and points audioObject at this
 * GameObject, where the background and effect AudioSources are added on first use. Background
 * playback follows the mute and pause flags: setting either one stops the track and keeps its time
 * in position. Once both are clear, playBackgroundMusic resumes the current track from that time.
 * Start applies the saved volumes from PlayerRefUtils, and a background volume of 0 counts as
 * mute.
 */
using System.Collections.Generic;
using UnityEngine;
public class AudioPlayer : MonoBehaviour
{

    private GameObject audioObject;
    private AudioSource bgAudio=null;
    private AudioSource soundAudio=null;
    private string currentBackgroundMusic;

    private bool _mute = false;
    private bool _pause = false;
    private float position;

    float _volumnBg = 1;
    float _volumnSound = 1;

    /// <summary>
    /// Clamped to 0..PlayerRefUtils.MAX_VOLUMN, and it also drives mute: setting 0 stops the track
    /// and remembers its time, and a later non-zero value resumes it from there.
    /// </summary>
    public float volumnBg
    {
        get { return this._volumnBg; }
        set {
            if (value < 0)
            {
                value = 0;
            }
            else if(value>PlayerRefUtils.MAX_VOLUMN)
            {
                value = PlayerRefUtils.MAX_VOLUMN;
            }
            this._volumnBg = value;
            if (this.bgAudio != null)
            {
                this.bgAudio.volume = value;
            }
            if (value == 0)
            {
                this.mute = true;
            }
            else
            {
                this.mute = false;
            }
        }
    }

    public float volumnSound
    {
        get { return this._volumnSound; }
        set
        {
            if (value < 0)
            {
                value = 0;
            }
            else if (value > PlayerRefUtils.MAX_VOLUMN)
            {
                value = PlayerRefUtils.MAX_VOLUMN;
            }
            this._volumnSound = value;
            if (this.soundAudio != null)
            {
                this.soundAudio.volume = value;
            }
        }
    }


    public bool mute
    {
        get { return _mute; }
        set
        {
            // Returns early on an unchanged value, so setting the same volume again does not
            // restart the track.
            if (_mute == value)
            {
                return;
            }
            _mute = value;
            // While paused, the track is already stopped, so only the flag is recorded; clearing
            // pause later checks it.
            if (pause)
            {
                return;
            }

            if (_mute)
            {
                if (bgAudio != null && bgAudio.isPlaying)
                {
                    volumnFadeDownComplete();
                }
            }
            else
            {
                // The source is stopped at this point, so playBackgroundMusic goes on to playBgm
                // and resumes at the saved position.
                playBackgroundMusic(currentBackgroundMusic, position);
            }
        }
    }

    public bool pause
    {
        get { return _pause; }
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
                    volumnFadeDownComplete();
                }
            }
            else
            {
                playBackgroundMusic(currentBackgroundMusic, position);
            }
        }
    }

    public void playBackgroundMusic(string name, float position = 0)
    {
        // Asking for the track that is already playing does nothing. While muted, the name and
        // start time are only stored, so unmuting plays them. A null name with nothing playing
        // creates the source and starts nothing.
        if (currentBackgroundMusic == name && bgAudio != null && bgAudio.isPlaying)
        {
            return;
        }
        currentBackgroundMusic = name;
        this.position = position;
        if (_mute)
        {
            return;
        }
        if (bgAudio == null)
        {
            createBgSouce();
        }

        // A track that is already playing is switched through volumnFadeDownComplete, which plays
        // the newly stored name when neither mute nor pause is set.
        if (bgAudio.isPlaying)
        {
            volumnFadeDownComplete();
        }
        else if (currentBackgroundMusic != null)
        {
            playBgm(currentBackgroundMusic);
        }
    }

    void playBgm(string name)
    {
        if (mute)
        {
            return;
        }
        bgAudio.clip = getAudioClip(name);
        bgAudio.volume = _volumnBg;
        // Starts 0.1 s later; the start time is set right after the call, and a saved position of
        // 0 or less starts from the beginning.
        bgAudio.PlayDelayed(0.1f);
        if (this.position > 0)
        {
            bgAudio.time = this.position;
        }
        else
        {
            bgAudio.time = 0;
        }
    }

    /// <summary>
    /// When muted or paused, stops the track and saves its time; otherwise starts the current
    /// track. Callers make sure bgAudio exists first.
    /// </summary>
    void volumnFadeDownComplete()
    {
        if (this.mute || this.pause)
        {
            if (bgAudio.isPlaying)
            {
                this.position = this.bgAudio.time;
                bgAudio.Stop();
            }
        }
        else if (currentBackgroundMusic != null)
        {
            this.playBgm(currentBackgroundMusic);
        }
    }

    private Dictionary<string, float> SoundPlayTimeDict = new Dictionary<string, float>();
    public void playSound(string name)
    {
        if (_volumnSound <= 0)
        {
            return;
        }
        if (soundAudio == null)
        {
            createSoundSouce();
        }
        var audio = getAudioClip(name);
        if (audio != null)
        {
            soundAudio.PlayOneShot(audio,_volumnSound);
        }
    }

    /// <summary>
    /// Per-name cooldown: with cd 1, a sound played at t=3 is skipped at t=3.5 and plays again at
    /// t=4. The time is stored before playSound runs, so it is recorded even when the volume is 0
    /// or the clip is missing.
    /// </summary>
    public void playSound(string name,float cd)
    {
        if (SoundPlayTimeDict.ContainsKey(name) && Time.time - SoundPlayTimeDict[name] < cd)
        {
            return;
        }
        SoundPlayTimeDict[name] = Time.time;
        playSound(name);
    }

    /// <summary>
    /// Looping sets the clip of the shared effect source, so it replaces any earlier looping sound,
    /// and time is the start offset in seconds. Non-looping plays a one-shot instead.
    /// </summary>
    public void playSound(string name, bool loop, float time = 0)
    {
        if (_volumnSound <= 0)
        {
            return;
        }
        if (soundAudio == null)
        {
            createSoundSouce();
        }
        AudioClip audio = getAudioClip(name);
        if (audio != null)
        {
            if (loop)
            {
                soundAudio.loop = true;
                soundAudio.clip = audio;
                soundAudio.time = time;
                soundAudio.Play();
            }
            else
            {
                soundAudio.PlayOneShot(audio, _volumnSound);
            }
        }
    }

    /// <summary>
    /// With quit false, only looping is turned off, so the current clip plays to its end.
    /// </summary>
    public void stopLoopSound(bool quit=true)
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


    /// <summary>
    /// Affects only the effect source; background music keeps playing.
    /// </summary>
    public void stopAllSound() {

        if (soundAudio != null && soundAudio.isPlaying)
        {
            soundAudio.Stop();
        }
    }
    void createBgSouce()
    {
        if (audioObject == null)
        {
            audioObject = new GameObject("AUDIO");
        }
        
        if (bgAudio == null)
        {
            AudioSource source = audioObject.AddComponent<AudioSource>();
            source.playOnAwake = true;
            source.loop = true;
            source.volume = this._volumnBg;
            bgAudio = source;
        }
    }

    void createSoundSouce()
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
            source.volume = this._volumnSound;
            soundAudio = source;
        }
    }
    Dictionary<string, AudioClip> AudioDict = new Dictionary<string, AudioClip>();

    /// <summary>
    /// An unknown name logs an error and returns null; after OnDestroy the dictionary is null, and
    /// every lookup returns null without logging.
    /// </summary>
    AudioClip getAudioClip(string name) {
        if (AudioDict == null)
        {
            return null;
        }
        if (AudioDict.ContainsKey(name))
        {
            return AudioDict[name];
        }
        Debug.LogError("音效不存在:" + name);
        return null;
    }
    public AudioClip[] Audios;
    public static AudioPlayer instance;
    // Use this for initialization
    void Awake()
    {
        foreach (AudioClip audio in Audios)
        {
            // Keyed by clip name; a later clip with the same name replaces an earlier one.
            AudioDict[audio.name] = audio;
        }
        instance = this;

        // Both AudioSources are added to this GameObject rather than to a separate AUDIO object.
        this.audioObject = this.gameObject;
    }

    void Start(){
        volumnBg = PlayerRefUtils.musicVolumn;
        volumnSound = PlayerRefUtils.soundVolumn;
        // Runs after both setters, so every active AudioSource in the scene, including ones on
        // other objects, starts at the background volume.
        UpdateVolumn(this.volumnBg);
    }

	// 调节3D摄像机背景音量...(别动！！！)
	void UpdateVolumn(float volumn)
	{
		AudioSource[] sources = FindObjectsOfType<AudioSource>();
		foreach (AudioSource source in sources)
		{
			source.volume = volumn;
		}
	}

    void OnDestroy()
    {
        Audios = null;
        AudioDict.Clear();
        AudioDict = null;

    }
}
