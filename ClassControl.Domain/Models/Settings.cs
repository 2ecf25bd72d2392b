/*
 * Holds app-level settings: a network-lost flag plus language and auto-update choices that default
 * to Korean and Wi-Fi-only updates.
 */
using ClassControl.Domain.Enums.Classroom;
using SettingStatus = ClassControl.Domain.Enums.Classroom.SettingStatus;

namespace ClassControl.Domain.Models
{
    public class Settings
    {
        public bool IsNetworkLost { get; set; }
        public SettingStatus.LanguageStatus Language { get; set; } = SettingStatus.LanguageStatus.Korean;
        public SettingStatus.AutoUpdateStatus AutoUpdate { get; set; } = SettingStatus.AutoUpdateStatus.UsingWifiOnly;
    }
}
