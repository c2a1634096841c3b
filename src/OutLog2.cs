/*
 * Copies every Unity log message into outLog.txt under the persistent data path, from Awake until
 * StopHandleLog. Static helpers log through Debug, so their messages reach the file too while it
 * is hooked. Error and event codes are also sent as a GET request to AppStart.cfg.log_url.
 */
using UnityEngine;
using System;
using System.IO;

/// <summary>
/// 日志收集器：从Awake到StopHandleLog，把每条日志写入 outLog.txt；错误码和事件码上报到日志服务器
/// </summary>
public class OutLog2 : MonoBehaviour
{
    private string logPath;

    void Awake()
    {
        //每次启动重新开始
        logPath = Application.persistentDataPath + "/outLog.txt";
        // Empties the previous run's file. HandleLog only appends, so Awake must set logPath
        // before any message arrives.
        File.WriteAllText(logPath, string.Empty);
        Application.logMessageReceived += HandleLog;
    }

    private void HandleLog(string condition, string stackTrace, LogType type)
    {
        // Example: Debug.LogError("x") appends "[Error] x". A message containing newlines keeps
        // them, so one entry can span several lines.
        File.AppendAllText(logPath, "[" + type + "] " + condition + "\n");
    }

    public void StopHandleLog()
    {
        Application.logMessageReceived -= HandleLog;
    }

    public static void Info(string msg)
    {
        Debug.Log(msg);
    }

    public static void Error(Exception e, string msg)
    {
        Debug.LogError(e == null ? msg : msg + "," + e.Message);
    }

    public static void UploadErrorCode(string code, string msg)
    {
        Debug.LogError("ErrorCode=" + code + ",msg=" + msg);
        Upload(code, msg);
    }

    public static void UploadEventCode(string code)
    {
        Info("EventCode=" + code);
        Upload(code, string.Empty);
    }

    /// <summary>
    /// 上报到配置里的日志地址；读到配置之前没有地址，只记日志
    /// </summary>
    private static void Upload(string code, string msg)
    {
        if (string.IsNullOrEmpty(AppStart.cfg.log_url))
        {
            return;
        }
        // Both values are percent-escaped, so msg "a b&c" is sent as a%20b%26c. The reply is never
        // read.
        WWW www = new WWW(AppStart.cfg.log_url + "?code=" + Uri.EscapeDataString(code) + "&msg=" + Uri.EscapeDataString(msg));
        www.Dispose();
    }
}
