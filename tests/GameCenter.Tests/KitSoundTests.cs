using System.Linq;
using common;
using UnityEngine;
using Xunit;

/// <summary>Sound: AudioUtils' music and sounds from the bundle, and the scene's AudioPlayer with the kiosk's hint.</summary>
public class KitSoundTests
{
    static AudioSource[] Sources(string name) => GameObject.Find(name).GetComponentsInChildren<AudioSource>(true);

    [Fact]
    public void BackgroundMusicFadesInAndOutAndSoundsPlayFromTheBundle()
    {
        using var kiosk = new Kiosk();
        kiosk.UseTestBundle();
        StandInHost.RunFrames(2); // AudioPlayer's Start sets every source to its music volume
        AudioUtils audio = AudioUtils.getInstance();
        audio.playBackgroundMusic(string.Format(ResourceUtils.AUDIO_BG_PATH, ResourceUtils.BG_MUSIC_HALL));
        AudioSource bg = Sources("AUDIO")[0];
        Assert.Equal(("hall", true), (bg.clip.name, bg.loop));
        StandInHost.RunSeconds(0.5f, 0.02f);
        Assert.True(bg.isPlaying);
        Assert.InRange(bg.volume, 0.4f, 0.6f);
        StandInHost.RunSeconds(0.6f, 0.02f);
        Assert.Equal(1f, bg.volume);

        audio.mute = true;
        StandInHost.RunSeconds(0.25f, 0.02f);
        Assert.InRange(bg.volume, 0.4f, 0.6f);
        StandInHost.RunSeconds(0.5f, 0.02f);
        Assert.False(bg.isPlaying);
        audio.mute = false;
        StandInHost.RunSeconds(1.2f, 0.02f);
        Assert.True(bg.isPlaying && bg.time > 0.5f);
        Assert.Equal(1f, bg.volume);
        audio.pause = true;
        StandInHost.RunSeconds(1f, 0.02f);
        Assert.False(bg.isPlaying);
        audio.pause = false;
        audio.volumnBg = 0;
        Assert.True(audio.mute);
        audio.volumnBg = 0.5f;
        StandInHost.RunSeconds(1.2f, 0.02f);
        Assert.Equal((false, true, 0.5f), (audio.mute, bg.isPlaying, bg.volume));

        string sound = string.Format(ResourceUtils.AUDIO_SOUND_PATH, "click.wav");
        audio.playSound(sound);
        AudioSource fx = Sources("AUDIO")[1];
        Assert.True(fx.isPlaying);
        StandInHost.RunSeconds(1.1f, 0.1f);
        Assert.False(fx.isPlaying);
        audio.playSound(sound, true);
        StandInHost.RunSeconds(2f, 0.1f);
        Assert.True(fx.isPlaying && fx.loop);
        audio.stopLoopSound();
        Assert.False(fx.isPlaying);
        audio.volumnSound = 0;
        audio.playSound(sound);
        Assert.False(fx.isPlaying);

        audio.volumnSound = 1;
        int done = 0;
        audio.playMultiSound(new[] { sound, sound }, () => done++);
        StandInHost.RunSeconds(1.5f, 0.1f);
        Assert.Equal(0, done);
        Assert.Contains(Sources("AUDIO_MULTI"), s => s.isPlaying);
        StandInHost.RunSeconds(1f, 0.1f);
        Assert.Equal(1, done);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void AudioPlayerPlaysTheKioskHintAndKeepsVolumesInPlayerPrefs()
    {
        using var kiosk = new Kiosk();
        StandInHost.RunSeconds(3.5f, 0.05f); // the hint sounds at most every 3 s, counted from the start
        AudioSource Hint() => AudioPlayer.instance.GetComponentsInChildren<AudioSource>(true).SingleOrDefault();
        StandInHost.PressKey(KeyCode.Return); // no player: the hint sounds
        StandInHost.RunFrames(1);
        Assert.True(Hint().isPlaying);
        StandInHost.RunSeconds(1f);
        StandInHost.PressKey(KeyCode.Return); // again within 3 s: quiet
        StandInHost.RunFrames(1);
        Assert.False(Hint().isPlaying);

        AudioPlayer player = AudioPlayer.instance;
        player.playSound("hint", true);
        StandInHost.RunSeconds(1f);
        Assert.True(Hint().isPlaying && Hint().loop);
        player.stopLoopSound();
        player.playSound("hint", 1f);
        Assert.True(Hint().isPlaying);
        player.stopAllSound();
        player.playSound("hint", 1f);
        Assert.False(Hint().isPlaying);
        player.playSound("none");
        Assert.Contains("音效不存在:none", System.IO.File.ReadAllText(Application.consoleLogPath));
        player.playBackgroundMusic("hint");
        AudioSource bg = player.GetComponentsInChildren<AudioSource>(true)[1];
        StandInHost.RunSeconds(0.2f);
        Assert.True(bg.isPlaying && bg.loop);
        player.mute = true;
        Assert.False(bg.isPlaying);

        PlayerRefUtils.musicVolumn = 0.4f;
        PlayerRefUtils.soundVolumn = 0f;
        PlayerRefUtils.saveMusicMute(true); // kept beside the music volume, not over it
        using var again = new Kiosk(kiosk.Folder);
        StandInHost.RunSeconds(3.5f, 0.05f);
        Assert.Equal((0.4f, 0f, true), (AudioPlayer.instance.volumnBg, AudioPlayer.instance.volumnSound, PlayerRefUtils.getMusicMute()));
        StandInHost.PressKey(KeyCode.Return);
        StandInHost.RunFrames(1);
        Assert.Null(Hint());
    }
}
