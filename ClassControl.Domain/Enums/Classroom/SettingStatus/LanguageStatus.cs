/*
 * Language choices, each tagged with a display name and a CultureCode culture string.
 */
using System.ComponentModel.DataAnnotations;

namespace ClassControl.Domain.Enums.Classroom.SettingStatus;

public enum LanguageStatus
{
    [Display(Name = "English (United States)")]
    [CultureCode("en-US")]
    EnglishUnitedStates,

    [CultureCode("ko-KR")]
    [Display(Name = "Korean")]
    Korean
}
