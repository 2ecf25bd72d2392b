/*
 * Auto-update setting choices, each carrying a DataAnnotations display name.
 */
using System.ComponentModel.DataAnnotations;

namespace ClassControl.Domain.Enums.Classroom.SettingStatus;

public enum AutoUpdateStatus
{
    [Display(Name = "Never")] Never,
    [Display(Name = "Using Wi-Fi only")] UsingWifiOnly,
    [Display(Name = "Using Wi-Fi or mobile data")] UsingWifiOrMobileData
}
