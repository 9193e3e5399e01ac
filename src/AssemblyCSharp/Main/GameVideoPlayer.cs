/*
 * Holds one shared VideoPlayer for game preview videos. PlayGameVideo records the game id, clears
 * the current frame and points the player at the game's file. When playback starts, the render
 * texture is matched to the video size. Then OnGameVideoStarted fires with the id and the common
 * model is notified. Pause and Resume let the idle player suspend preview playback.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// The argument is the id of the game whose video started or ended.
/// </summary>
public delegate void GameVideoState(int gameId);

public class GameVideoPlayer : MonoBehaviour
{
    public static GameVideoPlayer Instance { get; private set; }

    VideoPlayer player;

    private void Awake()
    {
        Instance = this;
        player = GetComponent<VideoPlayer>();
        player.targetTexture = null;
        player.started += OnVideoStarted;
        player.loopPointReached += OnVideoEnded;
    }


    private void OnVideoStarted(VideoPlayer source)
    {
        RenderTexture temp = null;
        RenderTexture last = source.targetTexture;
        // A temporary texture is reallocated only when none exists or the video size differs. The
        // old texture is released only after the new one is assigned.
        if (last == null ||
                    source.width != last.width ||
                   source.height != last.height)
        {
            temp = RenderTexture.GetTemporary((int)source.width, (int)source.height, 2, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm);
        }
        if (temp != null)
        {
            source.targetTexture = temp;
            if (last != null)
            {
                RenderTexture.ReleaseTemporary(last);
            }
        }
        // The event fires after the texture is assigned, so listeners reading VideoRenderTexture
        // get the current one.
        OnGameVideoStarted?.Invoke(playGameId);
        CommonModel.getInstance().UpdateModel("VIDEO_PLAYER_START");
    }
    private void OnVideoEnded(VideoPlayer source)
    {
        OnGameVideoEnded?.Invoke(playGameId);
    }

    public GameVideoState OnGameVideoStarted;
    public GameVideoState OnGameVideoEnded;
    /// <summary>
    /// Set on every request, even when the file is missing, so events report the last requested id.
    /// </summary>
    private int playGameId;
    public void PlayGameVideo(int gameId)
    {
        string path = System.IO.Path.Combine(GameIconCache.GameResPath, $"{gameId}.mp4");
        playGameId = gameId;
        if (player.targetTexture != null)
        {
            ClearRenderTexture(player.targetTexture);
        }

        if (!File.Exists(path))
        {
            Log.Instance.Info("视频不存在:" + path);
            return;
        }
        player.url = "file://" + path;
    }

    public RenderTexture VideoRenderTexture
    {
        get
        {
            // Null until the first video has started.
            return player.targetTexture;
        }
    }

    public void Pause()
    {
        player.Pause();
    }

    public void Resume()
    {
        // Only a paused player is restarted, so a player that is idle or already playing is left
        // alone.
        if (player.isPaused)
        {
            player.Play();
        }
    }

    void ClearRenderTexture(RenderTexture needToClear)
    {
        var currentActiveRT = RenderTexture.active;
        RenderTexture.active = needToClear;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = currentActiveRT;
    }
}
