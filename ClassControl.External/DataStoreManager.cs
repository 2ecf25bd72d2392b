using ClassControl.Domain.Contracts;
using ClassControl.Domain.Contracts.DataStore;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Models;
using System.Collections.Concurrent;

namespace Database
{
    /// <summary>
    /// Singleton manager for accessing data stores throughout the application
    /// </summary>
    public class DataStoreManager : IDataStoreManager
    {
        /// <summary>
        /// Eager static field: the constructor runs when the type is first touched. A factory
        /// exception then surfaces as TypeInitializationException, and Instance stays unusable for
        /// the rest of the process.
        /// </summary>
        private static readonly DataStoreManager _instance = new();
        private readonly ConcurrentDictionary<string, object> _dataStores;
        private readonly object _lockObject = new();

        /// <summary>
        /// Gets the singleton instance of the DataStoreManager
        /// </summary>
        public static DataStoreManager Instance => _instance;

        /// <summary>
        /// Private constructor to enforce singleton pattern
        /// </summary>
        private DataStoreManager()
        {
            // Must be assigned before the RegisterDataStore calls below, which write into it.
            _dataStores = new ConcurrentDictionary<string, object>();

            // Initialize default data stores
            try
            {
                // Register navigation state store
                var navigationStateStore = DatabaseFactory.Instance.CreateDataStore<NavigationState>(DatabaseType.InMemory);
                // The type argument here must match the one callers pass to GetDataStore, because
                // the store key includes typeof(T).Name. InMemory4 is not registered here, so
                // looking it up throws KeyNotFoundException until something registers it.
                RegisterDataStore(DatabaseType.InMemory, navigationStateStore);

                // Register room data store
                var roomDataStore = DatabaseFactory.Instance.CreateDataStore<Room[]>(DatabaseType.InMemory2);
                RegisterDataStore(DatabaseType.InMemory2, roomDataStore);

                // Register LiveKit token store
                var tokenStore = DatabaseFactory.Instance.CreateDataStore<JoinClassResponse>(DatabaseType.InMemory3);
                RegisterDataStore(DatabaseType.InMemory3, tokenStore);

                // Register app info data store
                var appInfoStore = DatabaseFactory.Instance.CreateDataStore<AppInfo[]>(DatabaseType.InMemory5);
                RegisterDataStore(DatabaseType.InMemory5, appInfoStore);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Registers a data store with the manager
        /// </summary>
        /// <typeparam name="T">The data type</typeparam>
        /// <param name="databaseType">The database type</param>
        /// <param name="dataStore">The data store instance</param>
        public override void RegisterDataStore<T>(DatabaseType databaseType, IDataStore<T> dataStore)
        {
            if (dataStore == null)
                throw new ArgumentNullException(nameof(dataStore));

            var key = GetStoreKey<T>(databaseType);
            lock (_lockObject)
            {
                // Registering an existing key replaces the old store. Subscribers to the old
                // instance's DataChanged are no longer reachable through the manager.
                _dataStores.AddOrUpdate(key, dataStore, (k, existingStore) =>
                {
                    return dataStore;
                });
            }
        }

        /// <summary>
        /// Gets a data store of the specified type and type
        /// </summary>
        /// <typeparam name="T">The data type</typeparam>
        /// <param name="databaseType">The database type</param>
        /// <returns>The data store instance</returns>
        /// <exception cref="KeyNotFoundException">Thrown when the data store is not found</exception>
        /// <exception cref="InvalidCastException">Thrown when the data store type doesn't match</exception>
        public override IDataStore<T> GetDataStore<T>(DatabaseType databaseType)
        {
            var key = GetStoreKey<T>(databaseType);

            // Reads skip _lockObject. ConcurrentDictionary allows lookups to run alongside writes.
            if (!_dataStores.TryGetValue(key, out var storeObj))
            {
                throw new KeyNotFoundException($"Data store of type '{databaseType}' for data type '{typeof(T).Name}' not found. Register the data store first.");
            }

            // The key uses the short type name only, so same-named types from different namespaces
            // share a key. This check then throws instead of returning the wrong store.
            if (storeObj is not IDataStore<T> typedStore)
            {
                throw new InvalidCastException($"Data store of type '{databaseType}' for data type '{typeof(T).Name}' cannot be cast to the expected type.");
            }

            return typedStore;
        }

        /// <summary>
        /// Clears all registered data stores
        /// </summary>
        public override void ClearAllDataStores()
        {
            lock (_lockObject)
            {
                _dataStores.Clear();
            }
        }

        /// <summary>
        /// Gets the number of registered data stores
        /// </summary>
        public override int Count
        {
            get
            {
                lock (_lockObject)
                {
                    return _dataStores.Count;
                }
            }
        }

        /// <summary>
        /// Example: Room[] with InMemory2 gives "Room[]_InMemory2".
        /// </summary>
        private static string GetStoreKey<T>(DatabaseType databaseType) =>
            $"{typeof(T).Name}_{databaseType}";
    }
}
