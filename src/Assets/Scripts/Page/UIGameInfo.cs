/*
 * Fills a game detail page from the game selected in CommonModel: its intro, button labels,
 * preview video and a play-time clock. OnEnable populates the text, binds the video render
 * texture, requests the game's save data if it has not been loaded, and starts a repeating timer
 * that reformats SaveTime. OnDisable drops the texture and the timer. Model messages rebind the
 * video when playback starts and retry the save request when the save list changes.
 */
using common;
using lo;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class UIGameInfo : ModelMessageCarer
{
    public Text TextKeyHelp;
    public Text TextKeyDesc;
    public Text TextRT;
    public Text TextRB;
    public Text TextY;
    public Text TextB;
    public Text TextA;
    public Text TextX;
    public Text TextStart;
    public Text TextLT;
    public Text TextLB;
    public Text TextAxis1;
    public Text TextAxis2;
    public Text TextAxis3;
    public RawImage RawimgVideo;
    public Text TextTime;
    public Text TextDesc;
    public Image ImageIcon;

    /// <summary>
    /// Zero means no timer is registered; RemoveTimer resets it so the next OnEnable registers a
    /// fresh one.
    /// </summary>
    private int timerId;

    void Start()
    {
        // Axis and Start labels are cleared once here rather than on every enable.
        TextAxis1.text = TextAxis2.text = TextAxis3.text = "";
        TextStart.text = "";
    }

    private void OnEnable()
    {
        GameSetting nowGame = CommonModel.getInstance().SelectGameData;
        Regex regex = new Regex("\\n");
        // This pattern matches a literal backslash followed by n, so an intro stored with escaped
        // "Line1\nLine2" text is split onto two real lines, while the button labels below lose
        // actual line breaks.
        Regex regexDesc = new Regex("\\\\n");
        TextDesc.text = regexDesc.Replace(nowGame.intro, "\n");
        TextA.text = regex.Replace(nowGame.A, "");
        TextB.text = regex.Replace(nowGame.B, "");
        TextX.text = regex.Replace(nowGame.X, "");
        TextY.text = regex.Replace(nowGame.Y, "");
        TextLB.text = regex.Replace(nowGame.LB, "");
        TextLT.text = regex.Replace(nowGame.LT, "");
        TextRB.text = regex.Replace(nowGame.RB, "");
        TextRT.text = regex.Replace(nowGame.RT, "");
        TextKeyDesc.text = regex.Replace(nowGame.KeyDesc, "");
        TextKeyHelp.text = "查看攻略";
        UpdateVideoTexture();
        UpdateGameSaveList();
        AddTimer();
    }

    private void OnDisable()
    {
        // Drops the reference to the player's render texture while the page is hidden;
        // UpdateVideoTexture binds it again.
        RawimgVideo.texture = null;
        RemoveTimer();
    }

    private void AddTimer()
    {
        if (timerId == 0)
        {
            timerId = TimerUtils.getInstance().setCountdown(float.MaxValue, null, UpdateRemainsTime);
        }
        this.UpdateRemainsTime(0f);
    }

    private void UpdateRemainsTime(float remainSeconds)
    {
        // Same formatting as the help page: 59 gives "00:59" and 3600 gives "01:00:00".
        int time = CommonModel.getInstance().SaveTime;
        if (time <= 0)
        {
            TextTime.text = "00:00";
        }
        else
        {
            if (time < 3600)
            {
                TextTime.text = string.Format("{0:d2}:{1:d2}", time / 60, time % 60);
            }
            else
            {
                int hour = time / 3600;
                int min = time % 3600 / 60;
                int sec = time % 60;

                TextTime.text = string.Format("{0:d2}:{1:d2}:{2:d2}", hour, min, sec);
            }
        }
    }

    private void RemoveTimer()
    {
        if (timerId > 0)
        {
            TimerUtils.getInstance().removeTimer(timerId);
            timerId = 0;
        }
    }

    #region ModelMessageCarer
    public override string[] CareMessages => new string[] { "VIDEO_PLAYER_START", "GAME_SAVE_LIST_UPDATE" };

    public override void UpdateData(string type)
    {
        switch (type)
        {
            case "VIDEO_PLAYER_START":
                this.UpdateVideoTexture();
                break;
            case "GAME_SAVE_LIST_UPDATE":
                this.UpdateGameSaveList();
                break;
        }
    }
    #endregion

    private void UpdateGameSaveList()
    {
        GameSetting game = CommonModel.getInstance().SelectGameData;
        if (game == null)
        {
            return;
        }

        GameSaveName item = GameModel.getInstance().GetSaveGameName(game.id);
        // Sends no request when the game has no save entry or its save is already marked loaded,
        // so later GAME_SAVE_LIST_UPDATE messages do not request it again.
        if (item == null || item.loaded)
        {
            return;
        }

        HttpRequest.Instance.RequestLoadSaveGame(item);
    }

    private void UpdateVideoTexture()
    {
        RawimgVideo.texture = GameVideoPlayer.Instance.VideoRenderTexture;
    }
}
