/*
 * Stores classroom notices as a whole and per room id, with a presence check, a per-room clear,
 * and a rename of the classroom name on stored notices.
 */
using ClassControl.Domain.Models.Classroom;

namespace ClassControl.Domain.Contracts.Repository;

public interface IStudentNoticesRepository
{
    ClassroomNotices[] GetAllNotices();
    void SetAllNotices(ClassroomNotices[] notices);
    bool HasNotices();
    void ClearNotices(string roomId);
    Notice[] GetNoticesForRoom(string roomId);
    void SetNoticesForRoom(string roomId, Notice[] notices);
    void UpdateClassroomName(string roomId, string newClassroomName);
}
