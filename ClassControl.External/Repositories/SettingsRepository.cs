/*
 * Forwards settings reads and writes to a SettingsDataStore; the null check at construction lets
 * every later call use the store directly.
 */
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using System;
using System.Text.Json;
using Database.InMemoryStore;
using Database.SQLiteStore;

namespace Database.Repositories
{
    public class SettingsRepository : ISettingsRepository
    {
        private readonly SettingsDataStore _dataStore;

        public SettingsRepository(SettingsDataStore dataStore)
        {
            _dataStore = dataStore ?? throw new ArgumentNullException(nameof(dataStore));
        }

        /// <summary>
        /// Passes the object through unchanged; no validation or serialization happens at this
        /// layer.
        /// </summary>
        public void SaveSettings(Settings settings)
        {
            _dataStore.SaveSettings(settings);
        }
        public Settings GetSettings()
        {
            return _dataStore.GetSettings();
        }
    }
}
