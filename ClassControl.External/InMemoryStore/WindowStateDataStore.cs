/*
 * Keyed in-memory store of WindowState values, with no behavior beyond its base.
 */
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace Database.InMemoryStore
{
    public class WindowStateDataStore : InMemoryDataStore<WindowState>
    {
        public WindowStateDataStore() : base()
        {
        }
    }
}
