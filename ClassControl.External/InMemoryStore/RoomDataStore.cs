/*
 * Keeps classrooms in a keyed in-memory store and offers lookup, status filtering, text search and
 * group queries over them. Rooms are keyed by id strings. Group updates modify the stored
 * Classroom object in place and store it again under the same key. Results built from GetAllRooms
 * come in the dictionary's enumeration order, which is unspecified.
 */
using ClassControl.Domain.Models.Classroom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Database.InMemoryStore
{
    public class RoomDataStore : InMemoryDataStore<Classroom>
    {
        public RoomDataStore() : base()
        {
        }

        public RoomDataStore(IDictionary<string, Classroom> initialData) : base(initialData)
        {
        }

        public Classroom[] GetAllRooms()
        {
            return GetAllData().Values.ToArray();
        }

        public void SetAllRooms(Classroom[] rooms)
        {
            // Upserts by room.Id.ToString(); rooms already stored but absent from the array are
            // kept, and a null array does nothing.
            if (rooms != null)
            {
                foreach (var room in rooms)
                {
                    SetData(room.Id.ToString(), room);
                }
            }
        }

        public Classroom GetRoomById(string roomId)
        {
            if (string.IsNullOrEmpty(roomId))
                return null;

            return GetData(roomId, null);
        }

        public void SetRoomById(string roomId, Classroom classroom)
        {
            // An empty id or a null classroom is ignored and does not remove an existing entry;
            // the key need not match classroom.Id.
            if (string.IsNullOrEmpty(roomId))
                return;

            if (classroom != null)
            {
                SetData(roomId, classroom);
            }
        }

        public Classroom[] GetActiveRooms()
        {
            return GetAllRooms()
                .Where(r => r.Status.ToString().Equals("active",
                    StringComparison.CurrentCultureIgnoreCase))
                .ToArray();
        }

        public Classroom[] GetRoomsByStatus(string status)
        {
            if (string.IsNullOrEmpty(status))
                return Array.Empty<Classroom>();

            return GetAllRooms()
                .Where(r => string.Equals(r.Status.ToString(), status,
                    StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }

        public Classroom[] SearchRooms(string searchTerm)
        {
            if (string.IsNullOrEmpty(searchTerm))
                return GetAllRooms();

            var allRooms = GetAllRooms();
            // Example: the term "Math" becomes "math" and matches a room named "Advanced
            // Mathematics", or one whose description contains it.
            var term = searchTerm.ToLowerInvariant();

            return allRooms.Where(r =>
                (!string.IsNullOrEmpty(r.Name) && r.Name.ToLowerInvariant().Contains(term)) ||
                (!string.IsNullOrEmpty(r.Description) && r.Description.ToLowerInvariant().Contains(term))
            ).ToArray();
        }

        public int GetRoomsCount()
        {
            return Count;
        }

        public int GetActiveRoomsCount()
        {
            return GetActiveRooms().Length;
        }

        public void ClearAllRooms()
        {
            // Empties the dictionary through the storage hook directly rather than through a
            // base-class method.
            ClearInternal();
        }

        public bool HasRooms()
        {
            return Count > 0;
        }

        public override string ToString()
        {
            var totalRooms = GetRoomsCount();
            var activeRooms = GetActiveRoomsCount();

            return $"RoomDataStore: Total = {totalRooms}, Active = {activeRooms}";
        }

		public void SetGroupsForClassroom(string classroomId, Group[] groups)
		{
			if (string.IsNullOrEmpty(classroomId))
				return;

			var classroom = GetRoomById(classroomId);
			if (classroom != null)
			{
				// A null groups array sets Groups to an empty list rather than leaving it null.
				classroom.Groups = groups?.ToList() ?? new List<Group>();
				SetData(classroomId, classroom);
			}
		}

		public Group[] GetGroupsForClassroom(string classroomId)
		{
			if (string.IsNullOrEmpty(classroomId))
				return [];

			var classroom = GetRoomById(classroomId);
			return classroom?.Groups?.ToArray() ?? [];
		}

		public Group GetMyGroupForClassroom(string classroomId, string userId)
		{
			if (string.IsNullOrEmpty(classroomId) || string.IsNullOrEmpty(userId))
				return null;

			var classroom = GetRoomById(classroomId);
			if (classroom == null)
				return null;

			// Returns the first group holding a student whose StudentId text equals userId exactly
			// and case-sensitively; null Groups or Students count as no match.
			return classroom.Groups?.FirstOrDefault(g => g.Students?.Any(s => s.StudentId.ToString() == userId) == true);
		}
	}
}
