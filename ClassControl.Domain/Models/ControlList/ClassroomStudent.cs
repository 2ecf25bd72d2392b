/*
 * JSON model of a student in a classroom, with two computed properties that reconcile the name
 * fields. The nickname can arrive under either "nickName" or "nickname". StudentName is built from
 * the name parts, except for classroom-type accounts, where it comes from the nickname.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.ControlList;

public class ClassroomStudent
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("studentId")]
    public Guid StudentId { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; } = null!;

    [JsonPropertyName("addedAt")]
    public DateTime AddedAt { get; set; }

    [JsonPropertyName("firstName")]
    public string FirstName { get; set; } = string.Empty;

    [JsonPropertyName("middleName")]
    public string MiddleName { get; set; } = null!;

    [JsonPropertyName("lastName")]
    public string LastName { get; set; } = string.Empty;

    [JsonPropertyName("accountType")]
    public string AccountType { get; set; } = null!;

    [JsonPropertyName("nickName")]
    public string Nickname { get; set; } = null!;

    /// <summary>
    /// Second JSON key for the same value. Its setter fills Nickname only while Nickname is null or
    /// empty, so a value already read from "nickName" is never replaced through this key.
    /// </summary>
    [JsonPropertyName("nickname")]
    public string NicknameLower
    {
        get => Nickname;
        set
        {
            if (string.IsNullOrEmpty(Nickname)) // só define se não veio o outro campo
            {
                Nickname = value;
            }
        }
    }

    [JsonPropertyName("studentName")]
    public string StudentName
    {
        get
        {
            // Classroom-type accounts (any casing) are named by nickname, or an empty string when
            // it is null. Other accounts join the non-blank first, middle and last names with
            // single spaces; for example, "A", null, "B" gives "A B".
            if (string.Equals(AccountType, "classroom", StringComparison.OrdinalIgnoreCase))
            {
                return Nickname ?? string.Empty;
            }

            var parts = new[] { FirstName, MiddleName, LastName }
                .Where(s => !string.IsNullOrWhiteSpace(s));
            var fullName = string.Join(" ", parts);
            return string.IsNullOrEmpty(fullName) ? string.Empty : fullName;

        }
        set
        {
            // Splits on spaces, taking the first word as FirstName and the rest as LastName; for
            // example, "X Y Z" gives "X" and "Y Z". MiddleName is left untouched, and null or
            // all-space input changes nothing.
            var parts = value?.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts == null || parts.Length == 0)
            {
                return;
            }

            FirstName = parts[0];
            LastName = parts.Length > 1 ? string.Join(" ", parts.Skip(1)) : string.Empty;
        }
    }
}
