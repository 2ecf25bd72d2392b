/*
 * Stores at most one WindowState under a fixed key and maps absence to null in both directions: a
 * null write removes the entry, and a read of a missing entry returns null.
 */
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;
using Database.InMemoryStore;
using System;
using System.Collections.Generic;

namespace Database.Repositories
{
    public class WindowStateRepository : IWindowStateRepository
    {
        private readonly WindowStateDataStore _dataStore;
        private const string WINDOW_STATE_KEY = "current_window_state";

        public WindowStateRepository(WindowStateDataStore dataStore)
        {
            _dataStore = dataStore ?? throw new ArgumentNullException(nameof(dataStore));
        }

        public WindowState GetWindowStateData()
        {
            try
            {
                // Uses the throwing GetData overload, so its KeyNotFoundException is caught below
                // to turn a missing key into null.
                return _dataStore.GetData(WINDOW_STATE_KEY);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        public void SetWindowStateData(WindowState windowState)
        {
            if (windowState != null)
            {
                _dataStore.SetData(WINDOW_STATE_KEY, windowState);
            }
            else
            {
                _dataStore.RemoveData(WINDOW_STATE_KEY);
            }
        }
    }
}
