/*
 * Keeps an observable list of classrooms for the UI in step with a shared repository and the
 * server. LoadRooms shows cached rooms at once and refreshes in the background, or awaits a full
 * refresh with the loading flag when the cache is empty. A refresh runs an HTTP task, then reads
 * the repository and merges its rooms into the list through SyncRoomsList, which applies the
 * persisted order and updates the list in place. Repository callbacks, registered in the
 * constructor under the given key and removed by Dispose, feed HandleRoomsDataChanged on the UI
 * thread. Two static helpers fetch the room order from the server and push it back.
 */
using ClassControl.Common;
using ClassControl.CommonUtils.Helpers;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Provider;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ClassControl.UI.ViewModel
{
    public class RoomViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IRepository _repository;
        /// <summary>
        /// Identifies this instance's callback registration; Dispose passes the same key to remove
        /// it.
        /// </summary>
        private readonly string _key;

        /// <summary>
        /// The one collection instance for the object's lifetime; RoomsList exposes it directly, so
        /// every refresh mutates it rather than replacing it, and bindings see adds, moves and
        /// removals.
        /// </summary>
        private readonly ObservableCollection<Classroom> _rooms = new ObservableCollection<Classroom>();
        public ObservableCollection<Classroom> RoomsList => _rooms;

        private bool _isLoading;
        private string _statusMessage;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string StatusMessage
        {
            get => _statusMessage;
            private set
            {
                _statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Every RoomsDataChanged notification for this key goes to OnRoomsDataChanged until
        /// Dispose is called.
        /// </summary>
        public RoomViewModel(string key)
        {
            _repository = ServiceProvider.Repository;
            _key = key;

            _repository.AddCallback(_key,
                                   RepositoryCallbackType.RoomsDataChanged,
                                   new Action<DataChangedEventArgs<object>>(OnRoomsDataChanged));
        }

        /// <summary>
        /// The status reports the count after the merge, so it reflects what the list shows, not
        /// the raw repository array.
        /// </summary>
        private void LoadRoomsFromRepository()
        {
            var rooms = _repository.GetAllRooms();
            SyncRoomsList(rooms);
            StatusMessage = $"Loaded {_rooms.Count} rooms";
        }

        /// <summary>
        /// Returns false and shows the error text on an unsuccessful response or any exception; the
        /// response data is not used here, and the rooms come from the repository afterwards.
        /// </summary>
        public async Task<bool> LoadRoomsAsync()
        {
            try
            {
                StatusMessage = "Loading rooms from API...";

                var httpTaskResponse = await ServiceProvider.HttpTaskFactory.GetHttpTask(HttpTaskType.GetJoinedClassroomIds).Execute();

                if (!httpTaskResponse.IsSuccess)
                {
                    StatusMessage = httpTaskResponse.Error;
                    return false;
                }

                LoadRoomsFromRepository();
                return true;
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Merges in four stages: order the input, drop rooms no longer present, then walk the
        /// ordered input placing each room at its index by moving, updating or inserting. Example:
        /// list [A,B,C], ordered input [D,C,A]; removal leaves [A,C]; D is inserted at 0 giving
        /// [D,A,C]; C moves from 2 to 1 giving [D,C,A]; A is already at 2. A null or empty input
        /// clears the list.
        /// </summary>
        private void SyncRoomsList(Classroom[] newRooms)
        {
            if (newRooms == null || newRooms.Length == 0)
            {
                _rooms.Clear();
                return;
            }

            var orderedRooms = ApplyPersistedOrder(newRooms);

            // Iterates backwards so RemoveAt does not shift the indexes still to be visited.
            for (var currentIndex = _rooms.Count - 1; currentIndex >= 0; currentIndex--)
            {
                var currentId = _rooms[currentIndex].Id;
                if (!System.Linq.Enumerable.Any(orderedRooms, r => r.Id == currentId))
                {
                    _rooms.RemoveAt(currentIndex);
                }
            }

            // After step i, positions 0..i match the ordered input, so an existing room is always
            // found at or after incomingIndex and Move only pulls it forward.
            for (var incomingIndex = 0; incomingIndex < orderedRooms.Length; incomingIndex++)
            {
                var incomingRoom = orderedRooms[incomingIndex];
                // Normalizes the incoming object before the copy below, so defaults and the chosen
                // icon reach existing rooms too.
                NormalizeRoom(incomingRoom);

                var existingRoom = _rooms.FirstOrDefault(r => r.Id == incomingRoom.Id);
                if (existingRoom != null)
                {
                    var existingIndex = _rooms.IndexOf(existingRoom);
                    if (existingIndex != incomingIndex)
                    {
                        _rooms.Move(existingIndex, incomingIndex);
                    }

                    // Copies fields onto the object already in the list instead of replacing it,
                    // so the bound item stays the same instance; fields not listed here keep their
                    // old values.
                    existingRoom.Name = incomingRoom.Name;
                    existingRoom.Teacher = incomingRoom.Teacher;
                    existingRoom.TeacherName = incomingRoom.TeacherName;
                    existingRoom.Icon = incomingRoom.Icon;
                    existingRoom.ClassroomIcon = incomingRoom.ClassroomIcon;
                    existingRoom.Status = incomingRoom.Status;
                    existingRoom.DisplayOrder = incomingRoom.DisplayOrder;
                    existingRoom.Description = incomingRoom.Description;
                }
                else
                {
                    _rooms.Insert(incomingIndex, incomingRoom);
                }
            }
        }

        /// <summary>
        /// With a non-empty cache, the list is filled from it only when still empty, so a visible
        /// list is not reset; the refresh then runs without being awaited and without the loader.
        /// With no cache, the caller awaits the full refresh.
        /// </summary>
        public async Task LoadRooms()
        {
            var cachedRooms = _repository.GetAllRooms();
            if (cachedRooms != null && cachedRooms.Length > 0)
            {
                if (_rooms.Count == 0)
                {
                    SyncRoomsList(cachedRooms);
                }

                _ = RefreshFromApiAsync(false);
                return;
            }

            await RefreshFromApiAsync(true);
        }

        private async Task RefreshFromApiAsync(bool showLoader)
        {
            try
            {
                // Only the loader path fetches the room order from the server first, so background
                // refreshes never call FetchRoomOrderFromServerAsync.
                if (showLoader)
                {
                    IsLoading = true;
                    await FetchRoomOrderFromServerAsync();
                }

                if (await LoadRoomsAsync())
                {
                    // LoadRoomsAsync has already synced on success; this reads the repository
                    // again and merges a second time.
                    var rooms = _repository.GetAllRooms();
                    SyncRoomsList(rooms);
                }
            }
            finally
            {
                // In finally so the loading flag is cleared even when the refresh throws.
                if (showLoader)
                {
                    IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Mutates the room passed in. A ClassroomIcon always decides the icon; otherwise an Icon
        /// is kept only if non-empty and starting with "/", and anything else gets a random icon,
        /// which can differ on each call.
        /// </summary>
        private void NormalizeRoom(Classroom room)
        {
            room.Name ??= "Unknown Class";
            room.Teacher ??= "Teacher's name";

            if (room.ClassroomIcon != null)
            {
                room.Icon = IconHelper.GetIconById(room.ClassroomIcon.IconId);
            }
            else if (string.IsNullOrEmpty(room.Icon) || !room.Icon.StartsWith("/"))
            {
                room.Icon = IconHelper.GetRandomClassIcon();
            }
        }

        /// <summary>
        /// Rooms absent from the persisted map go first in input order, then known rooms by stored
        /// position; all are renumbered from 1 and the new map replaces the stored one, dropping
        /// entries for rooms not in the input. Example: stored {A:1,B:2}, input [B,C,A] gives
        /// [C,A,B] with DisplayOrder 1,2,3, saved as {C:1,A:2,B:3}. On any exception the input
        /// order is returned.
        /// </summary>
        private Classroom[] ApplyPersistedOrder(Classroom[] rooms)
        {
            if (rooms == null || rooms.Length == 0)
                return rooms;

            try
            {
                var persistedOrder = _repository.GetRoomOrderPersisted();
                if (persistedOrder == null || persistedOrder.Count == 0)
                    return rooms;

                var knownRooms = new System.Collections.Generic.List<Classroom>();
                var newRooms = new System.Collections.Generic.List<Classroom>();

                foreach (var room in rooms)
                {
                    var roomIdStr = room.Id.ToString();
                    if (persistedOrder.ContainsKey(roomIdStr))
                        knownRooms.Add(room);
                    else
                        newRooms.Add(room);
                }

                // OrderBy is stable, so rooms with equal stored positions keep their input order;
                // the int.MaxValue fallback cannot be reached because only rooms found in the map
                // are sorted here.
                var sortedKnownRooms = knownRooms.OrderBy(r =>
                {
                    var roomIdStr = r.Id.ToString();
                    return persistedOrder.TryGetValue(roomIdStr, out var pos) ? pos : int.MaxValue;
                }).ToList();

                var finalList = new System.Collections.Generic.List<Classroom>(newRooms);
                finalList.AddRange(sortedKnownRooms);

                for (int i = 0; i < finalList.Count; i++)
                {
                    finalList[i].DisplayOrder = i + 1;
                }

                var newOrderToPersist = new System.Collections.Generic.Dictionary<string, int>();
                for (int i = 0; i < finalList.Count; i++)
                {
                    newOrderToPersist[finalList[i].Id.ToString()] = i + 1;
                }
                _repository.SaveRoomOrderPersisted(newOrderToPersist);

                Logger.I($"[RoomViewModel] ApplyPersistedOrder: {newRooms.Count} new, {sortedKnownRooms.Count} known | Order: [{string.Join(", ", newOrderToPersist.Select(kv => $"{Logger.MaskId(kv.Key)}={kv.Value}"))}]");

                return finalList.ToArray();
            }
            catch (Exception ex)
            {
                Logger.E($"[RoomViewModel] Error applying persisted order: {ex.Message}");
                return rooms;
            }
        }

        private void OnRoomsDataChanged(DataChangedEventArgs<object> e)
        {
            // Callbacks may arrive on any thread, and a collection bound to the UI has to be
            // changed on the UI thread, so work is run inline there or dispatched to it.
            var dispatcherQueue = ServiceProvider.DispactcherQueue;
            
            if (dispatcherQueue.IsUIThread)
            {
                HandleRoomsDataChanged(e);
            }
            else
            {
                dispatcherQueue.DispatchToUIThread(() => HandleRoomsDataChanged(e));
            }
        }

        private void HandleRoomsDataChanged(DataChangedEventArgs<object> e)
        {
            // The "all_rooms" key carries the whole array; any other key is a single room id
            // compared against Id.ToString().
            if (e.Key == "all_rooms")
            {
                if (e.NewValue is Classroom[] allRooms)
                {
                    SyncRoomsList(allRooms);
                }
                else if (e.ChangeType == DataChangeType.Clear || e.ChangeType == DataChangeType.Removed)
                {
                    _rooms.Clear();
                }
                return;
            }
            
            // Only Removed drops a single room; every other change type is treated as
            // add-or-update.
            if (e.ChangeType == DataChangeType.Removed)
            {
                var roomToRemove = _rooms.FirstOrDefault(r => r.Id.ToString() == e.Key);
                _rooms.Remove(roomToRemove);
            }
            else
            {
                // Unlike SyncRoomsList, an existing room is replaced by the repository's object at
                // the same index, and a room not yet listed is inserted at the top regardless of
                // persisted order.
                var room = _repository.GetRoomById(e.Key);
                var existingRoom = _rooms.FirstOrDefault(r => r.Id.ToString() == e.Key);
                
                if (existingRoom != null)
                {
                    var index = _rooms.IndexOf(existingRoom);
                    NormalizeRoom(room);
                    _rooms[index] = room;
                }
                else
                {
                    _rooms.Insert(0, room);
                }
            }
            
            // Raised only on the single-room path; the "all_rooms" path returns above without it.
            OnPropertyChanged(nameof(RoomsList));
        }

        /// <summary>
        /// Fetches room order from server
        /// </summary>
        public static async Task FetchRoomOrderFromServerAsync()
        {
            try
            {
                // Does nothing without a current user. The response is only logged and nothing is
                // stored here; failures and exceptions are logged, never thrown, so awaiting
                // callers always continue.
                var repository = ServiceProvider.Repository;
                var currentUser = repository.GetCurrentUser();
                if (currentUser == null)
                    return;

                var httpTask = ServiceProvider.HttpTaskFactory.GetHttpTask(HttpTaskType.GetRoomOrder);
                var httpResponse = await httpTask.Execute();

                if (httpResponse.IsSuccess)
                {
                    Logger.I($"[RoomViewModel] FetchRoomOrder: Success! Status: {httpResponse.StatusCode}");
                }
                else
                {
                    Logger.E($"[RoomViewModel] FetchRoomOrder: Failed. Status: {httpResponse.StatusCode}, Error: {httpResponse.Error}");
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[RoomViewModel] FetchRoomOrder: Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Syncs room order to server - call this when user reorders rooms
        /// </summary>
        public static async Task SyncRoomOrderToServerAsync()
        {
            try
            {
                // Skips the request when there is no stored order or no current user.
                var repository = ServiceProvider.Repository;
                var currentOrder = repository.GetRoomOrderPersisted();
                if (currentOrder == null || currentOrder.Count == 0)
                {
                    Logger.I("[RoomViewModel] SyncRoomOrderToServer: No order to sync, skipping API call");
                    return;
                }

                var currentUser = repository.GetCurrentUser();
                if (currentUser == null)
                {
                    Logger.I("[RoomViewModel] SyncRoomOrderToServer: No current user, skipping API call");
                    return;
                }

                // Each stored position is sent increased by one: stored {A:1,B:2} is sent as
                // {A:2,B:3}.
                var orderMap = new System.Collections.Generic.Dictionary<string, int>();
                foreach (var pair in currentOrder)
                {
                    orderMap[pair.Key] = pair.Value + 1;
                }

                // The timestamp is the current UTC time in round-trip ISO 8601 form.
                var orderRequest = new SaveRoomOrderRequest
                {
                    OrderPreferenceMap = orderMap,
                    Timestamp = DateTime.UtcNow.ToString("o")
                };

                var httpTask = ServiceProvider.HttpTaskFactory.GetHttpTask(HttpTaskType.SaveRoomOrder);
                var httpResponse = await httpTask.Execute(orderRequest);

                if (httpResponse.IsSuccess)
                {
                    Logger.I($"[RoomViewModel] SyncRoomOrderToServer: Success! Status: {httpResponse.StatusCode}, Response: {httpResponse.Data}");
                }
                else
                {
                    Logger.E($"[RoomViewModel] SyncRoomOrderToServer: Failed. Status: {httpResponse.StatusCode}, Error: {httpResponse.Error}");
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[RoomViewModel] SyncRoomOrderToServer: Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes the callback registered in the constructor, after which repository changes no
        /// longer reach this instance.
        /// </summary>
        public void Dispose()
        {
            _repository.RemoveCallback(_key);
        }

        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Reads from the repository rather than from RoomsList.
        /// </summary>
        public Classroom GetRoomById(string roomId)
        {
            return _repository.GetRoomById(roomId);
        }
    }
}
