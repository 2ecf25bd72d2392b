/*
 * Lists the states a classroom session can be in, each tagged with an uppercase Description
 * string.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Classroom;

/// <summary>
/// JSON carries member names such as InProgress, not the Description strings.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum SessionStatus
{
    [Description("CREATED")]
    Created,
    [Description("ACTIVE")]
    Active,
    [Description("INPROGRESS")]
    InProgress,
    [Description("ENDED")]
    Ended,
    [Description("COMPLETED")]
    Completed
}
