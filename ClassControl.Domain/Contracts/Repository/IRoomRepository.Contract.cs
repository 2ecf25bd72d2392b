/*
 * Stores classrooms both as a whole array and by id, with queries for active rooms, by status
 * string and by search text. Room order is saved from a list or as a persisted string-to-int map;
 * groups are stored per classroom, and one user's group can be looked up. Single-room and my-group
 * lookups may return null.
 */
using ClassControl.Domain.Models.Classroom;

namespace ClassControl.Domain.Contracts.Repository;

public interface IRoomRepository
{
    Classroom[] GetAllRooms();
    void SetAllRooms(Classroom[] rooms);
    Classroom? GetRoomById(string roomId);
    void SetRoomById(string roomId, Classroom classroom);
    void RemoveRoomById(string roomId);
    Classroom[] GetActiveRooms();
    Classroom[] GetRoomsByStatus(string status);
    Classroom[] SearchRooms(string searchText);
    bool ClearAllRooms();
    void SaveRoomOrder(List<Classroom> rooms);
    void SaveRoomOrderPersisted(Dictionary<string, int> orderMap);
    Dictionary<string, int>? GetRoomOrderPersisted();
    void ClearRoomOrderPersisted();
    void SetGroupsForClassroom(string classroomId, Group[] groups);
    Group[] GetGroupsForClassroom(string classroomId);
    Group? GetMyGroupForClassroom(string classroomId, string userId);
}
