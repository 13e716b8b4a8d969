using UnityEngine;

/// <summary>
/// The SDK's log. Log lines are written only in debug mode (hiarConfig "isDebug"); errors always.
/// </summary>
public static class LogUtil
{
    private static HiARPlugin.LogCallback nativeLog = null;

    public static void Log(string msg)
    {
        if (HiAREngine.ISDEBUG)
            Debug.Log(msg);
    }

    public static void LogError(string msg)
    {
        Debug.LogError(msg);
    }

    /// <summary>
    /// Forwards the native engine's log lines to Log.
    /// </summary>
    public static void RegisterLogCallback()
    {
        nativeLog = Log;
        HiARPlugin.hiarRegisterLogCallback(nativeLog);
    }

    public static void UnRegisterLogCallback()
    {
        HiARPlugin.hiarRegisterLogCallback(null);
        nativeLog = null;
    }
}
