/*
 * Exposes classroom data to the domain by forwarding to a RoomDataStore, and handles persisted
 * room order through a separate, optional order store. The room store is required, but the order
 * store may be null. With no order store, saving and clearing the order do nothing and reading it
 * yields an empty map.
 */
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.Classroom;
using Database.InMemoryStore;
using Database.SQLiteStore;
using System;
using System.Collections.Generic;

namespace Database.Repositories
{
    public class RoomRepository : IRoomRepository
    {
        private readonly RoomDataStore _dataStore;
        private readonly RoomOrderDataStore _orderStore;

        public RoomRepository(RoomDataStore dataStore, RoomOrderDataStore orderStore)
        {
            // Fails fast on a null room store; the order store is not checked.
            _dataStore = dataStore ?? throw new ArgumentNullException(nameof(dataStore));
            _orderStore = orderStore;
        }

        public Classroom[] GetAllRooms()
        {
            return _dataStore.GetAllRooms();
        }

        public void SetAllRooms(Classroom[] rooms)
        {
            _dataStore.SetAllRooms(rooms);
        }

        public Classroom GetRoomById(string roomId)
        {
            return _dataStore.GetRoomById(roomId);
        }

        public void SetRoomById(string roomId, Classroom classroom)
        {
            _dataStore.SetRoomById(roomId, classroom);
        }

        public void RemoveRoomById(string roomId)
        {
            // Returns nothing, so callers cannot tell whether the id was present.
            _dataStore.RemoveData(roomId);
        }

        public Classroom[] GetActiveRooms()
        {
            return _dataStore.GetActiveRooms();
        }

        public Classroom[] GetRoomsByStatus(string status)
        {
            return _dataStore.GetRoomsByStatus(status);
        }

        public Classroom[] SearchRooms(string searchText)
        {
            return _dataStore.SearchRooms(searchText);
        }

        public bool ClearAllRooms()
        {
            // Reports true only when there was at least one room to clear.
            if (_dataStore.HasRooms())
            {
                _dataStore.ClearAllRooms();
                return true;
            }
            return false;
        }

        public void SaveRoomOrder(List<Classroom> rooms)
        {
            // Upserts the listed rooms by id through SetAllRooms; the keyed store keeps no list
            // position, and the order map is saved only by SaveRoomOrderPersisted.
            _dataStore.SetAllRooms(rooms.ToArray());
        }

		public void SetGroupsForClassroom(string classroomId, Group[] groups)
		{
			_dataStore.SetGroupsForClassroom(classroomId, groups);
		}

		public Group[] GetGroupsForClassroom(string classroomId)
		{
			return _dataStore.GetGroupsForClassroom(classroomId);
		}

		public Group GetMyGroupForClassroom(string classroomId, string userId)
		{
			return _dataStore.GetMyGroupForClassroom(classroomId, userId);
		}

		public void SaveRoomOrderPersisted(Dictionary<string, int> orderMap)
		{
			_orderStore?.SaveOrder(orderMap);
		}

		public Dictionary<string, int> GetRoomOrderPersisted()
		{
			if (_orderStore != null)
			{
				return _orderStore.GetOrder();
			}
			// Returns a new empty map each time, so callers may modify it.
			return new Dictionary<string, int>();
		}

		public void ClearRoomOrderPersisted()
		{
			_orderStore?.ClearOrder();
		}
	}
}
