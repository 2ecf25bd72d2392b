/*
 * Defines three XAML value converters used for display. The first uppercases a string's first
 * character. The second returns Collapsed for the last item of a ListView and Visible otherwise.
 * The third turns a DateTime, or a string that parses as one, into relative-time text. That text
 * is built from resource strings looked up through Helpers.ResourceHelper, and the logic is
 * exposed as static methods so code outside bindings can reuse it. Only forward conversion does
 * work: ConvertBack either passes the value through or throws.
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace ClassControl.Converters;

using Helpers = ClassControl.CommonUtils.Helpers;

/// <summary>
/// 将字符串首字母大写的转换器
/// </summary>
internal class CapitalizeFirstLetterConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Empty strings and non-string values fall through unchanged. For example, "abc" becomes
        // "Abc", and the casing uses the current culture.
        if (value is string str && str.Length > 0)
        {
            return char.ToUpper(str[0]) + str.Substring(1);
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Returns the value unchanged, so a two-way binding writes back the capitalized text.
        return value;
    }
}

/// <summary>
/// 检测 ListViewItem 是否为最后一个项目的转换器
/// </summary>
public class IsLastItemInListViewConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is Microsoft.UI.Xaml.Controls.ListViewItem item)
        {
            // Finds the list that owns this container. An item that is not inside a ListViewBase
            // falls through to Visible.
            var listView = Microsoft.UI.Xaml.Controls.ItemsControl.ItemsControlFromItemContainer(item) as Microsoft.UI.Xaml.Controls.ListViewBase;
            if (listView != null)
            {
                var index = listView.IndexFromContainer(item);
                var totalCount = listView.Items.Count;
                // For example, with 5 items the container at index 4 gives Collapsed and indexes 0
                // to 3 give Visible.
                return index == totalCount - 1 ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
            }
        }
        // Any input that is not a ListViewItem in a list also gives Visible.
        return Microsoft.UI.Xaml.Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return value;
    }
}

/// <summary>
/// 时间相对格式转换器
/// 将 DateTime 转换为简化的相对时间描述（如："15秒前"、"5分钟前"、"30/10"）
/// 使用 OneUI 标准的 DREAM_MF_STATUS_JUST_NOW_ABB 资源键
/// </summary>
    public class RelativeTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null binding value shows as empty text.
            if (value == null)
                return string.Empty;

            DateTime? dateTime = null;

            // 处理不同类型的输入
            if (value is DateTime dt)
            {
                dateTime = dt;
            }
            else if (value is string strValue)
            {
                // Strings are parsed with the current culture. An unparseable string leaves
                // dateTime unset and yields empty text.
                if (DateTime.TryParse(strValue, out var parsedDateTime))
                {
                    dateTime = parsedDateTime;
                }
            }

            if (!dateTime.HasValue)
                return string.Empty;

            return GetRelativeTimeString(dateTime.Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // The converter supports one-way bindings only.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 将 DateTime 转换为相对时间字符串（使用公共工具方法）
        /// 格式规则：
        /// - 10秒内: "x DREAM_MF_STATUS_JUST_NOW_ABB"
        /// - 1分钟内: "x IDS_ST_POP_SECOND" (单数) 或 "x TIME_SECONDS" (复数)
        /// - 1小时内: "x IDS_TMR_OPT_MIN_LC_ABB" (单数) 或 "x IDS_TMR_BODY_MIN" (复数)
        /// - 1天内: "x IDS_CLOCK_BODY_HR_LC" (单数) 或 "x IDS_TMR_BODY_HRS_LC_ABB" (复数)
        /// - 昨天: "DREAM_SCLS_OPT_YESTERDAY"
        /// - 今年内: "MM/dd"
        /// - 今年外: "yy/MM/dd"
        /// </summary>
        public static string GetRelativeTimeString(DateTime dateTime)
        {
            // default(DateTime) is treated as "no time" and gives empty text instead of a date far
            // in the past.
            if (dateTime == default(DateTime))
                return string.Empty;

            // Local and Unspecified values are converted with ToUniversalTime, so that all
            // arithmetic compares UTC with UtcNow.
            var utcDateTime = dateTime.Kind == DateTimeKind.Utc ? dateTime : dateTime.ToUniversalTime();
            var now = DateTime.UtcNow;
            var timeSpan = now - utcDateTime;

            // 少于10秒
            if (timeSpan.TotalSeconds < 0)
                return Helpers.ResourceHelper.GetString("DREAM_MF_STATUS_JUST_NOW_ABB");
            
            // Future times, caught by the negative check above, and anything under 10 seconds old
            // both read as "just now".
            if (timeSpan.TotalSeconds < 10)
                return Helpers.ResourceHelper.GetString("DREAM_MF_STATUS_JUST_NOW_ABB");

            // 少于1分钟
            if (timeSpan.TotalSeconds < 60)
            {
                // The value is truncated, so 42.9 s gives 42. The TIME_FORMAT template then has
                // {value} and {unit} replaced.
                int seconds = (int)timeSpan.TotalSeconds;
                string unit = seconds == 1 
                    ? Helpers.ResourceHelper.GetString("IDS_ST_POP_SECOND")
                    : Helpers.ResourceHelper.GetString("TIME_SECONDS");
                string timeFormat = Helpers.ResourceHelper.GetString("TIME_FORMAT");
                return timeFormat.Replace("{value}", seconds.ToString()).Replace("{unit}", unit);
            }

            // 少于1小时
            if (timeSpan.TotalMinutes < 60)
            {
                // For example, 90 s gives TotalMinutes 1.5, which truncates to 1 and picks the
                // singular unit.
                int minutes = (int)timeSpan.TotalMinutes;
                string unit = minutes == 1 
                    ? Helpers.ResourceHelper.GetString("IDS_TMR_OPT_MIN_LC_ABB")
                    : Helpers.ResourceHelper.GetString("IDS_TMR_BODY_MIN");
                string timeFormat = Helpers.ResourceHelper.GetString("TIME_FORMAT");
                return timeFormat.Replace("{value}", minutes.ToString()).Replace("{unit}", unit);
            }

            // 少于1天
            if (timeSpan.TotalHours < 24)
            {
                // A span of 23 h 59 m truncates to 23 hours. From 24 hours on, the calendar-based
                // checks below take over.
                int hours = (int)timeSpan.TotalHours;
                string unit = hours == 1 
                    ? Helpers.ResourceHelper.GetString("IDS_CLOCK_BODY_HR_LC")
                    : Helpers.ResourceHelper.GetString("IDS_TMR_BODY_HRS_LC_ABB");
                string timeFormat = Helpers.ResourceHelper.GetString("TIME_FORMAT");
                return timeFormat.Replace("{value}", hours.ToString()).Replace("{unit}", unit);
            }

            // 昨天
            var nowLocal = now.ToLocalTime();
            // Yesterday is judged by the local calendar date, not by elapsed hours. For example, a
            // time 30 hours old counts as yesterday when its local date is the previous day.
            var yesterday = nowLocal.AddDays(-1).Date;
            var localDateTime = utcDateTime.ToLocalTime();

            if (localDateTime.Date == yesterday)
                return Helpers.ResourceHelper.GetString("DREAM_SCLS_OPT_YESTERDAY");


            // 超过1天，显示月/日或年/月/日
            if (localDateTime.Year == nowLocal.Year)
            {
                // The format is fixed and culture-invariant, for example "03/07" in the current
                // year or "23/03/07" for an earlier year.
                return localDateTime.ToString("MM/dd", System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                return localDateTime.ToString("yy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// 将 DateTime 转换为简化的相对时间字符串（用于紧凑显示）
        /// 格式：时间（如：5分钟、昨天、26年）
        /// </summary>
        public static string GetRelativeTimeShortString(DateTime dateTime)
        {
            // Unlike GetRelativeTimeString, the Kind is not converted here, so a local time is
            // measured as if it were UTC.
            var timeSpan = DateTime.UtcNow - dateTime;

            if (timeSpan.TotalSeconds < 0)
                return Helpers.ResourceHelper.GetString("TIME_NOW_SHORT");
            
            if (timeSpan.TotalSeconds < 60)
                return Helpers.ResourceHelper.GetString("TIME_NOW_SHORT");
            
            if (timeSpan.TotalMinutes < 60)
                return $"{(int)timeSpan.TotalMinutes}{Helpers.ResourceHelper.GetString("TIME_MINUTE_SHORT")}";
            
            if (timeSpan.TotalHours < 24)
                return $"{(int)timeSpan.TotalHours}{Helpers.ResourceHelper.GetString("TIME_HOUR_SHORT")}";
            
            if (timeSpan.TotalDays < 365)
                return $"{(int)timeSpan.TotalDays}{Helpers.ResourceHelper.GetString("TIME_DAY_SHORT")}";
            
            // Years are approximated as 365-day blocks, so 800 days gives 2.
            return $"{(int)(timeSpan.TotalDays / 365)}{Helpers.ResourceHelper.GetString("TIME_YEAR_SHORT")}";
        }
    }
