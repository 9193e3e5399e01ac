/*
 * Shows one game tile with its name, icon, a feature flag and an optional new badge. UpdateGame
 * fills these from a GameSetting. Setting Selected highlights the tile and asks the shared
 * GameVideoPlayer to play the game's video. The preview appears only once that player reports a
 * start for the same game id. Deselecting or disabling the tile hides the preview and drops the
 * subscription.
 */
using lo;
using UnityEngine;
using UnityEngine.UI;
public class GameItem : MonoBase
{
    public Transform tFlag;
    public RawImage RawimgVideo;
    public RawImage RawimgIcon;
    public GameObject GoSelected;
    public Text TextName;
    GameObject newFlag;
    protected override void Awake()
    {
        base.Awake();
        GoSelected.SetActive(false);
    }

    private void Start()
    {

    }

    public GameSetting Data { get; private set; }
    public void UpdateGame(GameSetting data)
    {
        Data = data;
        TextName.text = data.name;
        RawimgIcon.texture = GameIconCache.GetIcon(data.id);

        // Bits are combined: double player adds 1 and game data adds 2. Child i is shown when
        // flagType equals i+1, so both features (3) show the third child and neither feature (0)
        // shows no child.
        int flagType = 0;
        if (data.doubleplayer)
        {
            flagType += 1;
        }

        if (!string.IsNullOrEmpty(data.gameData))
        {
            flagType += 2;
        }

        for (int i = 0; i < tFlag.childCount; i++)
        {
            tFlag.GetChild(i).gameObject.SetActive(flagType == i + 1);
        }

        // The badge is created on first need and is only toggled after that.
        if (data.isNewGame)
        {
            if (newFlag != null)
            {
                newFlag.SetActive(true);
            }
            else
            {
                CreateNewFlag();
            }
        }
        else
        {
            if (newFlag != null && newFlag.activeSelf)
            {
                newFlag.SetActive(false);
            }
        }
    }


    void CreateNewFlag()
    {
        if (newFlag != null)
        {
            return;
        }
        // The badge is placed beside tFlag under the same parent, at a fixed local offset.
        GameObject go = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("Prefab/NewFlag"), tFlag.parent);
        go.transform.localPosition = new Vector3(-156, 116);
        newFlag = go;
    }

    bool selected = false;
    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            // Ignoring a repeated value keeps the video from being requested again.
            if (selected == value)
            {
                return;
            }
            selected = value;
            GoSelected.SetActive(value);
            // Removing before adding means the handler is never subscribed twice.
            GameVideoPlayer.Instance.OnGameVideoStarted -= OnGameVideoStarted;
            if (value)
            {
                GameVideoPlayer.Instance.OnGameVideoStarted += OnGameVideoStarted;

                GameVideoPlayer.Instance.PlayGameVideo(Data.id);
            }
            else
            {
                RawimgVideo.texture = null;
                RawimgVideo.gameObject.SetActive(false);
            }

        }
    }

    private void OnDisable()
    {
        // Clears the preview and stops listening, so a hidden tile does not react to later video
        // starts.
        RawimgVideo.texture = null;
        RawimgVideo.gameObject.SetActive(false);
        GameVideoPlayer.Instance.OnGameVideoStarted -= OnGameVideoStarted;
    }

    void OnGameVideoStarted(int gameId)
    {
        // The event is shared by every listening tile, so only the tile whose game matches shows
        // the texture.
        if (Data == null || Data.id != gameId)
        {
            return;
        }
        RawimgVideo.texture = GameVideoPlayer.Instance.VideoRenderTexture;
        RawimgVideo.gameObject.SetActive(true);
    }
}
