/*
 * Shows a shutdown countdown for up to fifteen seconds and then hides itself. If the scheduled
 * ShutdownTime passes while it is shown, it stops its timer, hides, and asks the serial-port
 * controller to shut the system down.
 */
using common;
using UnityEngine;
using UnityEngine.UI;
using module.serialport;
using System;

public class UIShutdownTip : MonoBase
{

    public Text TextShutdown;

    private int timerId;

	void Start()
    {

	}

    private void OnEnable()
    {
        AddTimer();
    }

    private void OnDisable()
    {
        RemoveTimer();
    }

    private void AddTimer()
    {
        if ( timerId == 0 )
        {
            // Fifteen-second countdown: TimerOverHandler hides the object when it completes, and
            // UpdateRemainsTime refreshes the digits on each update.
            timerId = TimerUtils.getInstance().setCountdown(15, TimerOverHandler, UpdateRemainsTime);
        }
        this.UpdateRemainsTime(0f);
    }

    private void UpdateRemainsTime(float remainSeconds)
    {
        this.UpdateShutdownRemainsTime();
    }

    private void UpdateShutdownRemainsTime()
    {
        DateTime shutdownTime = CommonModel.getInstance().ShutdownTime;
        DateTime currentTime = DateTime.Now;

        if (currentTime.Ticks < shutdownTime.Ticks)
        {
            TimeSpan span = shutdownTime - currentTime;
            TextShutdown.text = string.Format("{0:d2}:{1:d2}", span.Minutes, span.Seconds);
        }
        else
        {
            TextShutdown.text = "00:00";

            RemoveTimer();
            // RemoveTimer must come first, because TimerOverHandler zeroes timerId without
            // unregistering it, so the reverse order would leave the timer running.
            TimerOverHandler();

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

    private void TimerOverHandler()
    {
        // Hiding triggers OnDisable, whose RemoveTimer then sees zero and does nothing.
        this.timerId = 0;
        this.gameObject.SetActive(false);
    }
}
