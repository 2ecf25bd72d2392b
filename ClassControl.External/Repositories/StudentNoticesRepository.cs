/*
 * Forwards every notice query and update for classrooms to a StudentNoticesDataStore, one
 * expression-bodied member per call, with no logic of its own and no state beyond the store
 * reference.
 */
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.Classroom;
using Database.SQLiteStore;

namespace Database.Repositories
{
    public class StudentNoticesRepository : IStudentNoticesRepository
    {
        private readonly StudentNoticesDataStore _noticesStore;

        public StudentNoticesRepository(StudentNoticesDataStore noticesStore)
        {
            // No null check here: a null store surfaces as a NullReferenceException on the first
            // forwarded call, not at construction.
            _noticesStore = noticesStore;
        }

        public ClassroomNotices[] GetAllNotices() => _noticesStore.GetAllNotices();
        public void SetAllNotices(ClassroomNotices[] notices) => _noticesStore.SetAllNotices(notices);
        public bool HasNotices() => _noticesStore.HasNotices();
        public void ClearNotices(string roomId) => _noticesStore.ClearNotices(roomId);
        public Notice[] GetNoticesForRoom(string roomId) => _noticesStore.GetNoticesForRoom(roomId);
        public void SetNoticesForRoom(string roomId, Notice[] notices) => _noticesStore.SetNoticesForRoom(roomId, notices);
        public void UpdateClassroomName(string roomId, string newClassroomName) => _noticesStore.UpdateClassroomName(roomId, newClassroomName);
    }
}
