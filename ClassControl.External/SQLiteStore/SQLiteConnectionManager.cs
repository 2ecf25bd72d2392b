using Microsoft.Data.Sqlite;
using System;
using System.Data;

namespace Database.SQLiteStore
{
    public class SQLiteConnectionManager : IDisposable
    {
        private readonly object _lockObject = new object();
        private readonly string _databasePath;
        private SqliteConnection _connection;
        private bool _disposed;

        /// <summary>
        /// Creates the connection on first read but does not open it; callers still have to open
        /// it, either through Open or directly on the returned object.
        /// </summary>
        public SqliteConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    CreateConnection();
                }
                return _connection;
            }
        }

        public SQLiteConnectionManager(string databasePath)
        {
            _databasePath = databasePath;
        }

        private void CreateConnection()
        {
            lock (_lockObject)
            {
                // A connection that is not closed is kept as is; one that exists but is closed is
                // replaced by a new object.
                if (_connection != null && _connection.State != ConnectionState.Closed)
                {
                    return;
                }

                // The initial string is overwritten right away by ConfigureConnection, so the path
                // is the only part of it that survives.
                _connection = new SqliteConnection($"Data Source={_databasePath}");
                ConfigureConnection();
            }
        }

        private void ConfigureConnection()
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = _databasePath,
                Mode = SqliteOpenMode.ReadWriteCreate,
                Cache = SqliteCacheMode.Shared,
                DefaultTimeout = 5000
            };

            _connection.ConnectionString = builder.ToString();
        }

        public void Open()
        {
            lock (_lockObject)
            {
                EnsureConnectionCreated();

                if (_connection.State != ConnectionState.Open)
                {
                    _connection.Open();
                    InitializeDatabase();
                }
            }
        }

        public void Close()
        {
            lock (_lockObject)
            {
                if (_connection != null && _connection.State != ConnectionState.Closed)
                {
                    _connection.Close();
                }
            }
        }

        private void EnsureConnectionCreated()
        {
            if (_connection == null)
            {
                CreateConnection();
            }
        }

        /// <summary>
        /// Settings such as foreign_keys act per connection and are lost when it closes, which is
        /// why they are applied again on every open.
        /// </summary>
        private void InitializeDatabase()
        {
            using var command = _connection.CreateCommand();

            // 외래키 제약조건 활성화
            command.CommandText = "PRAGMA foreign_keys = ON;";
            command.ExecuteNonQuery();

            // WAL 모드 활성화 (성능 향상)
            command.CommandText = "PRAGMA journal_mode = WAL;";
            command.ExecuteNonQuery();

            // 동기화 모드 설정 (성능과 안정성 균형)
            command.CommandText = "PRAGMA synchronous = NORMAL;";
            command.ExecuteNonQuery();

            // 캐시 크기 설정 (2.5MB)
            command.CommandText = "PRAGMA cache_size = -2560;";
            command.ExecuteNonQuery();

            // 임시 저장소를 메모리로
            command.CommandText = "PRAGMA temp_store = MEMORY;";
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // From the finalizer disposing is false, so the connection, a managed object, is
                // left alone and only the flag is set.
                if (disposing)
                {
                    _connection?.Close();
                    _connection?.Dispose();
                    _connection = null;
                }
                _disposed = true;
            }
        }

        ~SQLiteConnectionManager()
        {
            Dispose(false);
        }
    }
}
