/*
 * Formats the current local date using fixed, caller-supplied or culture long-date patterns, and
 * reports whether the current culture's short time pattern pads hours to two digits.
 */
using System;

namespace ClassControl.CommonUtils.Helpers;

/// <summary>
/// 日期时间辅助类
/// </summary>
public static class DateHelper
{
    /// <summary>
    /// 获取当前日期（格式：MMMM dd, yyyy）
    /// </summary>
    public static string GetTodayDateString() => DateTime.Now.ToString("MMMM dd, yyyy");

    /// <summary>
    /// 获取当前日期（自定义格式）
    /// </summary>
    public static string GetTodayDateString(string format) => DateTime.Now.ToString(format);

    /// <summary>
    /// 获取系统完整长日期格式（用于通知显示，与主界面保持一致）
    /// </summary>
    public static string GetSystemLongDateFormat(string cultureCode)
    {
        // "D" is the standard long date pattern of the named culture; an unknown culture code
        // makes the CultureInfo constructor throw, and that exception reaches the caller.
        return DateTime.Now.ToString("D", new System.Globalization.CultureInfo(cultureCode));
    }

    /// <summary>
    /// 检测系统短时间格式是否使用前导零（完全遵循系统设置）
    /// </summary>
    public static bool IsSystemShortTimeUsingLeadingZeros()
    {
        try
        {
            var pattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            // Only doubled hour specifiers pad. For example, "HH:mm" gives true, while "h:mm tt"
            // gives false.
            return pattern.Contains("hh") || pattern.Contains("HH");
        }
        catch
        {
            return false;
        }
    }
}
