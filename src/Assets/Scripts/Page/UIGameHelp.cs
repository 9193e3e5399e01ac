/*
 * Fills a help panel with the selected game's button labels, a QR code and a play-time readout.
 * Once a scheduled shutdown is less than five minutes away, it shows a shutdown countdown in place
 * of the QR code. OnEnable loads the labels, starts a repeating timer and applies the current help
 * mode. UpdateData reacts to model messages by regenerating the QR code or reapplying the mode.
 * Each timer tick reformats CommonModel.SaveTime and, while the shutdown panel is showing,
 * refreshes its minutes and seconds, asking the serial-port controller to shut the system down
 * once the time has passed.
 */
using common;
using lo;
using module.serialport;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class UIGameHelp : ModelMessageCarer
{

    public GameObject goShutdown;
    public Text TextShutdown;
    public Text TextKeyHelp;
    public GameObject goKeyDesc;
    public GameObject goQrcode;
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
    public Text TextKeyDesc;
    public QRCodeGenerator QRCode;
    public Text TextTime;

    /// <summary>
    /// Id returned by TimerUtils.setCountdown; zero means no timer is registered, which both
    /// AddTimer and RemoveTimer rely on.
    /// </summary>
    private int timerId;

    void Start()
    {

    }

    private void OnEnable()
    {
        GameSetting nowGame = CommonModel.getInstance().SelectGameData;
        if (nowGame != null)
        {
            // In a C# string "\\n" is the regex \n, so each label has its real line breaks
            // stripped and stays on one line.
            Regex regex = new Regex("\\n");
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
            TextAxis1.text = TextAxis2.text = TextAxis3.text = "";
            TextStart.text = "";
        }
        
        AddTimer();
        QRCode.Generate(CommonModel.getInstance().QRCodeUrl);
        UpdateHelpMode();
    }

    private void OnDisable()
    {
        RemoveTimer();
    }

    public override string[] CareMessages => new string[] {"QRCODE_URL_UPDATE", "QRCODE_ONLINE_STATE_UPDATE", "HELP_MODE_UPDATE"};

    public override void UpdateData(string type)
    {
        switch (type)
        {
            case "QRCODE_URL_UPDATE":
                {
                    QRCode.Generate(CommonModel.getInstance().QRCodeUrl);
                    break;
                }
            case "HELP_MODE_UPDATE":
                {
                    UpdateHelpMode();
                    break;
                }
        }
    }

    private void UpdateHelpMode()
    {
        // Both branches show the QR code and differ only in goKeyDesc; CheckShutdown runs last
        // because it may hide goQrcode again when shutdown is near.
        if ((HelpType)CommonModel.getInstance().HelpMode == HelpType.qrCode)
        {
            goKeyDesc.SetActive(true);
            goQrcode.SetActive(true);
        }
        else
        {
            goKeyDesc.SetActive(false);
            goQrcode.SetActive(true);
        }

        CheckShutdown();
    }

    private void CheckShutdown()
    {
        if (CommonModel.getInstance().ShutdownTimeSetted)
        {
            DateTime shutdownTime = CommonModel.getInstance().ShutdownTime;
            DateTime currentTime = DateTime.Now;

            // 3000000000 ticks of 100 ns are 300 seconds, so the countdown appears only in the
            // last five minutes. Once the time has passed, the panel is hidden and goQrcode keeps
            // whatever UpdateHelpMode set.
            if (currentTime.Ticks >= shutdownTime.Ticks)
            {
                goShutdown.SetActive(false);
            }
            else if (shutdownTime.Ticks - currentTime.Ticks < 3000000000L)
            {
                goQrcode.SetActive(false);

                goShutdown.SetActive(true);
                this.UpdateShutdownRemainsTime();
            }
            else
            {
                goQrcode.SetActive(true);
                goShutdown.SetActive(false);
            }
        }
        else
        {
            goShutdown.SetActive(false);
        }
    }

    private void AddTimer()
    {
        // Guarding on zero keeps a repeated OnEnable from registering a second timer; the direct
        // call below fills the text at once instead of waiting for the first tick.
        if ( timerId == 0 )
        {
            // float.MaxValue as the duration with no completion handler keeps the update callback
            // running until RemoveTimer unregisters it.
            timerId = TimerUtils.getInstance().setCountdown(float.MaxValue, null, UpdateRemainsTime);
        }
        this.UpdateRemainsTime(0f);
    }

    private void UpdateRemainsTime(float remainSeconds)
    {
        // SaveTime is in seconds: 125 gives "02:05", while 3725 is 1 hour, 2 minutes and 5 seconds
        // and gives "01:02:05".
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

        // The shutdown panel is switched on only by CheckShutdown; this tick just keeps its digits
        // current once it is visible.
        if (goShutdown.activeSelf)
        {
            this.UpdateShutdownRemainsTime();
        }
    }

    private void UpdateShutdownRemainsTime()
    {
        DateTime shutdownTime = CommonModel.getInstance().ShutdownTime;
        DateTime currentTime = DateTime.Now;

        if ( currentTime.Ticks < shutdownTime.Ticks )
        {
            TimeSpan span = shutdownTime - currentTime;
            // Only Minutes and Seconds are shown, which is enough for the five-minute window in
            // which this panel is made visible.
            TextShutdown.text = string.Format("{0:d2}:{1:d2}", span.Minutes, span.Seconds);
        }
        else
        {
            TextShutdown.text = "00:00";
            // Reached on each call made after the shutdown time while the shutdown panel stays
            // active.
            SerialPortModuleController.getInstance().ShutdownSystem();
        }
    }

    private void RemoveTimer()
    {
        if (this.timerId > 0)
        {
            TimerUtils.getInstance().removeTimer(this.timerId);
            this.timerId = 0;
        }
    }
}
