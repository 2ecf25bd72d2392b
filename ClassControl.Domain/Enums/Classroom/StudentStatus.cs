/*
 * A student's status: active or removed.
 */
namespace ClassControl.Domain.Enums.Classroom;

public enum StudentStatus
{
    Active,
    Removed
}
