/*
 * Keeps a companion guard executable running beside the game and feeds it heartbeats over its
 * redirected standard input. Start waits, adopts an already running guard or launches one from the
 * game's own folder, then sends a first heartbeat; a TimerUtils timer sends later ones. When the
 * guard has exited or a write fails, the handle is dropped and a coroutine relaunches it and
 * heartbeats again. The static Kill and ExitForUpdate find the live component and kill every guard
 * process by name, and only Kill also destroys the component.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using common;
using UnityEngine;

public class ProcessGuard : MonoBehaviour
{
    public const string GuardProcessName = "GameCenterGuard.exe";

    private Process GuardProcess; //进程守卫

    private int TimerId = 0; //守卫进程心跳定时器

    void Start()
    {
        StartCoroutine(DelayToCheckGuardProcess());
        AddTimer();
    }

    IEnumerator DelayToCheckGuardProcess()
    {
        yield return new WaitForSeconds(2f); //第一次检测需要等待2s,防止程序未退出就检测到存在

        Process proc = CheckGuardProcess();
        if (proc != null)
        {
            GuardProcess = proc;
            Log.Instance.Info("进程守卫已存在:" + GuardProcess.Id);
        }
        else
        {
            StartGuardProcess();
        }

        // The second wait gives a freshly started guard time to come up; passing true logs the
        // first successful heartbeat.
        yield return new WaitForSeconds(2f);
        SendHeartbeatToGuard(true);
    }

    /// <summary>
    /// 检查进程是否存在
    /// </summary>
    /// <returns></returns>
    private Process CheckGuardProcess()
    {
        // Process names carry no ".exe", so the extension is stripped; if several guards match,
        // the first one returned is adopted.
        Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(GuardProcessName));
        return processes.Length == 0 ? null : processes[0];
    }

    /// <summary>
    /// 启动进程守卫
    /// </summary>
    /// <returns></returns>
    private bool StartGuardProcess()
    {
        // The guard is looked for in the same folder as the running executable's main module.
        string dir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        string filePath = Path.Combine(dir, GuardProcessName);
        if (!File.Exists(filePath))
        {
            Log.Instance.Info("启动进程守卫失败,文件不存在:GameCenterGuard.exe");
            return false;
        }

        ProcessStartInfo info = new ProcessStartInfo();
        info.WorkingDirectory = dir; // filePath所在的目录
        info.FileName = filePath; //GameCenterGuard.exe路径
        // Shell execution must be off for standard input to be redirected, and that input is the
        // only channel heartbeats use.
        info.UseShellExecute = false; //不使用系统外壳程序启动
        info.RedirectStandardInput = true; //重定向输入流
        GuardProcess = Process.Start(info);
        Log.Instance.Info("启动进程守卫,Pid:" + GuardProcess.Id);
        return true;
    }

    /// <summary>
    /// 添加定时器
    /// </summary>
    private void AddTimer()
    {
        // A TimerId of 0 means no timer, so calling AddTimer again, as ExitForUpdate does, never
        // stacks a second timer.
        if (TimerId == 0)
        {
            TimerId = TimerUtils.getInstance().setCountdown(int.MaxValue, null, TimerUpdateHandler, 15f, 1);
        }
    }

    /// <summary>
    /// 移除定时器
    /// </summary>
    private void RemoveTimer()
    {
        if (TimerId > 0)
        {
            TimerUtils.getInstance().removeTimer(TimerId);
            TimerId = 0;
        }
    }

    /// <summary>
    /// 定时触发
    /// </summary>
    /// <param name="remainSeconds"></param>
    private void TimerUpdateHandler(float remainSeconds)
    {
        // The remaining-seconds value is ignored; each tick only sends a heartbeat.
        SendHeartbeatToGuard(false);
    }

    /// <summary>
    /// 向进程守卫发送心跳
    /// </summary>
    private void SendHeartbeatToGuard(bool logWhenSucc = false)
    {
        // With no guard handle, as after a failed launch or while a restart is waiting, the
        // heartbeat is skipped.
        if (GuardProcess != null)
        {
            //进程已退出
            if (GuardProcess.HasExited)
            {
                // Clearing the handle before the delayed restart makes timer ticks during the wait
                // do nothing.
                GuardProcess.Dispose();
                GuardProcess = null;
                StartCoroutine(RestartGuardProcess());
                return;
            }

            int processId = Process.GetCurrentProcess().Id; //当前进程ID
            // For a game with process id 4321 this gives "cmd=1 pid=4321".
            string cmdLine = string.Format("cmd={0} pid={1}", 1, processId); //心跳命令行格式
            bool isSend = false;
            try
            {
                GuardProcess.StandardInput.WriteLine(cmdLine);
                GuardProcess.StandardInput.Flush();
                isSend = true;
                if (logWhenSucc)
                {
                    Log.Instance.Info("进程守卫连接成功,已发送心跳");
                }
            }
            catch
            {
                //ignore
            }

            // Any exception from writing or flushing counts as a lost connection.
            if (!isSend)
            {
                Log.Instance.Info("进程守卫连接失败,尝试重启进程守卫");
                //重启进程守卫
                try
                {
                    GuardProcess.Kill();
                    GuardProcess.Dispose();
                    GuardProcess = null;
                }
                catch
                {
                    //ignore
                }
                // The restart is scheduled even when killing the old guard threw.
                StartCoroutine(RestartGuardProcess());
            }
        }
    }

    /// <summary>
    /// 延时重启守卫进程
    /// </summary>
    IEnumerator RestartGuardProcess()
    {
        yield return new WaitForSeconds(2f);
        StartGuardProcess();
        yield return new WaitForSeconds(2f);
        SendHeartbeatToGuard(true);
    }

    /// <summary>
    /// 结束守卫进程
    /// </summary>
    private void CloseGuardProcess()
    {
        // The timer is removed first so no tick starts a restart while guards are being killed.
        RemoveTimer();

        // Every process with the guard's name is killed, not only the held one, and GuardProcess
        // stays set.
        Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(GuardProcessName));
        for (int i = 0; i < processes.Length; i++)
        {
            try
            {
                Log.Instance.Info("关闭进程守卫,Pid:" + processes[i].Id);
                processes[i].Kill();
            }
            catch
            {
                //ignore
            }
        }
    }

    /// <summary>
    /// 结束前清除定时器
    /// </summary>
    void OnDestroy()
    {
        // Only the timer is cleared; the guard process keeps running unless CloseGuardProcess ran.
        RemoveTimer();
    }

    /// <summary>
    /// 结束进程守卫
    /// </summary>
    public static void Kill()
    {
        ProcessGuard guard = FindObjectOfType<ProcessGuard>();
        if (guard != null)
        {
            try
            {
                guard.CloseGuardProcess();
                Destroy(guard.gameObject);
            }
            catch(Exception e)
            {
                Log.Instance.Info("关闭守卫进程时出错:"+e.Message);
            }
        }

    }

    /// <summary>
    /// 更新前退出
    /// </summary>
    public static void ExitForUpdate()
    {
        ProcessGuard guard = FindObjectOfType<ProcessGuard>();
        if (guard != null)
        {
            try
            {
                guard.CloseGuardProcess();
                // Re-adding the timer means the next tick finds the killed GuardProcess exited and
                // schedules a restart.
                guard.AddTimer();
            }
            catch (Exception e)
            {
                Log.Instance.Info("关闭守卫进程时出错:" + e.Message);
            }
        }

    }
}
