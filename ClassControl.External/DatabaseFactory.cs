using ClassControl.Domain.Contracts;
using ClassControl.Domain.Contracts.DataStore;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Models;
using Database.InMemoryStore;

namespace Database
{
    /// <summary>
    /// Factory class for creating data store instances
    /// </summary>
    public class DatabaseFactory : IDatabaseFactory
    {
        /// <summary>
        /// Singleton instance of DatabaseFactory using lazy initialization
        /// </summary>
        public static DatabaseFactory Instance => _instance.Value;

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, even under concurrent first
        /// access.
        /// </summary>
        private static readonly Lazy<DatabaseFactory> _instance = new(() => new DatabaseFactory());

        private DatabaseFactory()
        {
        }

        /// <summary>
        /// Creates a data store instance of the specified type
        /// </summary>
        /// <typeparam name="T">The data type to store</typeparam>
        /// <param name="databaseType">The type of database to create</param>
        /// <param name="connectionString">Optional connection string (uses default if null)</param>
        /// <returns>A new data store instance</returns>
        /// <exception cref="ArgumentException">Thrown when database type is not supported</exception>
        public IDataStore<T> CreateDataStore<T>(DatabaseType databaseType, string? connectionString = null)
        {
            // Every call returns a new instance, so two calls never share data. The cast through
            // object compiles for any T but throws InvalidCastException at runtime when T does not
            // match the store chosen for that enum value. Example:
            // CreateDataStore<Room[]>(DatabaseType.InMemory) fails.
            return databaseType switch
            {
                DatabaseType.InMemory => (IDataStore<T>)(object)new NavigationStateStore(new NavigationData(NavigationState.Login, null)),
                DatabaseType.InMemory2 => (IDataStore<T>)(object)new RoomDataStore(),
                DatabaseType.InMemory3 => (IDataStore<T>)(object)new LiveKitTokenDataStore(),
                DatabaseType.InMemory4 => (IDataStore<T>)(object)new WindowStateDataStore(),
                DatabaseType.InMemory5 => (IDataStore<T>)(object)new AppInfoDataStore(),
                _ => throw new ArgumentException($"Database type '{databaseType}' is not supported.")
            };
        }

        /// <summary>
        /// Checks if a database type is supported by this factory
        /// </summary>
        /// <param name="databaseType">The database type to check</param>
        /// <returns>True if supported, false otherwise</returns>
        public bool IsSupported(DatabaseType databaseType)
        {
            return databaseType == DatabaseType.InMemory ||
                   databaseType == DatabaseType.InMemory1 ||
                   databaseType == DatabaseType.InMemory2 ||
                   databaseType == DatabaseType.InMemory3 ||
                   databaseType == DatabaseType.InMemory4 ||
                   databaseType == DatabaseType.InMemory5;
        }
    }
}
