/*
 * Plays idle videos one after another from the idle game list and shows them on a child RawImage,
 * while pausing the shared preview player. Awake wires the VideoPlayer events and hides the
 * object. OnEnable pauses GameVideoPlayer and starts the first video, and OnDisable resumes it.
 * Each finished video calls PlayRandomGameVideo again, so playback keeps cycling through the list.
 * OnVideoStarted sizes the render texture to match each video before it is displayed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using lo;
public class GameIdleVideoPlayer : ModelMessageCarer
{
    public GameObject GoQrcode;
    public QRCodeGenerator QRCode;
    public Text TextDeviceId;
    public static GameIdleVideoPlayer Instance { get; private set; }

    public int PlayingGameId { get; private set; }


    private VideoPlayer player;
    private RawImage RenderImage;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        player = GetComponent<VideoPlayer>();
        // With no target texture, the first start event always allocates one at the video's own
        // size.
        player.targetTexture = null;
        player.started += OnVideoStarted;
        player.loopPointReached += OnVideoEnded;
        RenderImage = GetComponentInChildren<RawImage>();
        GetComponent<UnityEngine.UI.Image>().enabled = true;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A new temporary texture is allocated only when none exists or the size changed. For example,
    /// going from 1920x1080 to 1280x720 allocates a new texture and releases the old one, while an
    /// equal size reuses the current texture.
    /// </summary>
    private void OnVideoStarted(VideoPlayer source)
    {
        RenderTexture temp = null;
        RenderTexture last = source.targetTexture;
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
        // Runs even when the texture is reused, so the image always points at the player's current
        // target.
        RenderImage.texture = player.targetTexture;
    }

    private void OnVideoEnded(VideoPlayer source)
    {
        // Ending a video starts the next one, so the idle screen never stops on its own.
        PlayRandomGameVideo();
    }

    public override string[] CareMessages
    {
        // UpdateData acts on this message name only.
        get { return new string[] { "QRCODE_URL_UPDATE" }; }
    }

    public override void UpdateData(string type)
    {
        switch (type)
        {
            case "QRCODE_URL_UPDATE":
                UpdateQrcode();
                break;
        }
    }

    void OnEnable()
    {
        UpdateQrcode();
        // Pausing the preview player leaves only the idle video playing. OnDisable resumes it.
        GameVideoPlayer.Instance.Pause();
        PlayRandomGameVideo();
    }
    private void OnDisable()
    {
        if (GameVideoPlayer.Instance != null)
        {
            GameVideoPlayer.Instance.Resume();
        }
    }

    void UpdateQrcode()
    {
    }


    /// <summary>
    /// Starting at -1 makes the first call play entry 0. The value persists between calls, so each
    /// call continues from the entry after the last one tried.
    /// </summary>
    int orderIndex = -1;
    public void PlayRandomGameVideo()
    {
        // The loop is capped at 10 attempts. With three games that are all invalid, it visits
        // 0,1,2,0,… ten times and then gives up without playing anything.
        int limit = 10;
        HashSet<int> invalidIds = CommonModel.getInstance().InvalidGames;
        var allGames = LocalDataUtil.GameSettingFilter.IdleVideoGameList;
        if(allGames==null || allGames.Count == 0)
        {
            Log.Instance.Info("未发现任何待机视频,无法播放");
            return;
        }
        while (limit > 0)
        {
            limit--;
            orderIndex++;
            // Wraps to the start past the end of the list, which also covers a list that shrank
            // since the last call.
            if (orderIndex >= allGames.Count || orderIndex < 0) orderIndex = 0;
            GameSetting setting = allGames[orderIndex];
            if (invalidIds != null && invalidIds.Contains(setting.id))
            {
                continue;
            }
            if (PlayGameVideo(setting.id))
            {
                break;
            }
        }
    }
    /// <summary>
    /// PlayingGameId is recorded even if the file is missing. Returning false lets the caller move
    /// on to the next entry.
    /// </summary>
    bool PlayGameVideo(int gameId)
    {
        string path = System.IO.Path.Combine(GameIconCache.GameResPath, $"{gameId}.mp4");
        PlayingGameId = gameId;
        if (player.targetTexture != null)
        {
            // Clears the texture to transparent so the previous video's last frame is not shown
            // while the new one loads.
            ClearRenderTexture(player.targetTexture);
        }

        if (!File.Exists(path))
        {
            Log.Instance.Info("视频不存在:" + path);
            return false;
        }
        Log.Instance.Info("播放空闲视频:" + path);
        player.url = "file://" + path;
        return true;
    }

    void ClearRenderTexture(RenderTexture needToClear)
    {
        var currentActiveRT = RenderTexture.active;
        // Makes the texture the active target so GL.Clear wipes color and depth to transparent.
        // The previous target is restored afterwards so other rendering is unaffected.
        RenderTexture.active = needToClear;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = currentActiveRT;
    }
}
