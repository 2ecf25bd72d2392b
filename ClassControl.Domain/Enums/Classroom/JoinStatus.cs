/*
 * Join state: joined, not logged in, or removed.
 */
namespace ClassControl.Domain.Enums.Classroom;

public enum JoinStatus
{
    Joined,
    Not_Logged_In,
    Removed
}
