/*
 * Forwards entries from the Logs logger to a remote HTTP log-collection endpoint, posting one form
 * per accepted entry. OnEnable decides once, by build type, whether to subscribe. HandleLog maps
 * each entry's level to a Unity LogType and filters it through the per-type switches. It then
 * builds a form with device, version and network-session fields, lets OnHandle subscribers add
 * their own fields, and posts the form from a coroutine.
 */
using Logs;
using System;
using System.Collections;
using UnityEngine;

public class LogglyLogs : MonoBehaviour
{
    /// <summary>
    /// Starts with an empty delegate, so it can be invoked without a null check. Subscribers
    /// receive the form before it is sent and can add fields to it.
    /// </summary>
    public static event Action<WWWForm> OnHandle = delegate { };

    [SerializeField]
    private bool EnableInRelease;

    [SerializeField]
    private bool EnableInDebug;

    [SerializeField]
    private bool LogLogs;

    [SerializeField]
    private bool LogWarnings;

    [SerializeField]
    private bool LogAsserts;

    [SerializeField]
    private bool LogErrors;

    [SerializeField]
    private bool LogExceptions;

    [SerializeField]
    private string Token = "YOUR_LOGGLY_TOKEN";

    private string Url;

    /// <summary>
    /// The URL is built and the handler attached only when the current build type is enabled;
    /// otherwise Url stays null and no entry is ever handled.
    /// </summary>
    private void OnEnable()
    {
        if (Debug.isDebugBuild && EnableInDebug == false)
            return;

        if (Debug.isDebugBuild == false && EnableInRelease == false)
            return;

        Url = string.Format("https://logs-01.loggly.com/inputs/{0}/tag/Unity3D", Token);
        Logger.OnLogEvent += HandleLog;
    }

    private void OnDisable()
    {
        // Removing a handler that was never added leaves the event unchanged, so this also works
        // when OnEnable returned early.
        Logger.OnLogEvent -= HandleLog;
    }

    private bool CanLog(LogType log)
    {
        return (log == LogType.Log && LogLogs) ||
               (log == LogType.Warning && LogWarnings) ||
               (log == LogType.Error && LogErrors) ||
               (log == LogType.Assert && LogAsserts) ||
               (log == LogType.Exception && LogExceptions);
    }

    private void HandleLog(ref LogEvent logEvent)
    {
        // Levels not listed keep LogType.Log. Error maps to Warning, so an Error entry is posted
        // only when LogWarnings is on; Fatal needs LogErrors and Critical needs LogExceptions.
        LogType mappedLogLevel = LogType.Log;
        switch(logEvent.logLevel)
        {
            case LogLevel.Fatal:
                mappedLogLevel = LogType.Error;
                break;
            case LogLevel.Critical:
                mappedLogLevel = LogType.Exception;
                break;
            case LogLevel.Warning:
            case LogLevel.Error:
                mappedLogLevel = LogType.Warning;
                break;
        }
        HandleLog(logEvent.message, logEvent.stackTrace, mappedLogLevel);
    }


    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (!CanLog(type))
        {
            return;
        }
        WWWForm loggingForm = new WWWForm();
        loggingForm.AddField("LEVEL", type.ToString());
        loggingForm.AddField("Message", logString);
        loggingForm.AddField("Stack_Trace", stackTrace);
        loggingForm.AddField("Device_Model", SystemInfo.deviceModel);
        loggingForm.AddField("Version", Application.version);

        Photon(loggingForm);

        // Only exception entries carry the memory field.
        if (type == LogType.Exception && LogExceptions)
        {
            Memory(loggingForm);
        }

        OnHandle(loggingForm);

        // Each accepted entry starts its own request; nothing here batches or retries them.
        StartCoroutine(SendData(loggingForm));

    }

    private void Photon(WWWForm loggingForm)
    {
        if (PhotonNetwork.room != null)
        {
            loggingForm.AddField("Room_Name", PhotonNetwork.room.Name);
        }

        var localPlayer = PhotonNetwork.player;
        if (localPlayer != null)
        {
            loggingForm.AddField("Player_ID", localPlayer.ID);
        }
    }

    private void Memory(WWWForm loggingForm)
    {
        loggingForm.AddField("Memory", ReleaseLog.Memory());
    }

    private IEnumerator SendData(WWWForm form)
    {
        // Yielding the request suspends the coroutine until the request finishes, and it is then
        // disposed whatever the outcome.
        var sendLog = new WWW(Url, form);
        yield return sendLog;
        sendLog.Dispose();
    }
}
