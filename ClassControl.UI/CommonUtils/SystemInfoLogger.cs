using System;
using System.Runtime.InteropServices;
using ClassControl.Common;

namespace ClassControl.CommonUtils;

/// <summary>
/// 앱 시작 시 시스템 정보를 로그에 남깁니다.
/// </summary>
public static class SystemInfoLogger
{
    public static void LogSystemInfo()
    {
        try
        {
            Logger.I($"[SystemInfo] OS: {RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture})");
            Logger.I($"[SystemInfo] Process: {RuntimeInformation.ProcessArchitecture}, .NET {Environment.Version}, {Environment.ProcessorCount} processors");
            Logger.I($"[SystemInfo] App: {typeof(SystemInfoLogger).Assembly.GetName().Version}");
        }
        catch (Exception ex)
        {
            Logger.E($"[SystemInfo] Failed to log system info: {ex.Message}");
        }
    }
}
