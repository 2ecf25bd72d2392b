/*
 * Base class for SQLite stores, each keyed by a name. Given a name, the constructor builds a
 * per-name database path, creates its folder, wraps the path in a connection manager and runs the
 * subclass's InitTableQuery once under a lock. Schema versioning is separate: ApplyMigrations
 * creates the schema_versions table, reads the highest recorded version and runs each missing
 * version's statements in its own transaction. The constructor never calls ApplyMigrations, so a
 * subclass must call it itself. With a null name no connection manager is created and
 * initialization is skipped.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Windows.Storage;
using ClassControl.Common;
using Common = ClassControl.Common;

namespace Database.SQLiteStore
{
    public abstract class SQLiteDataStore
    {
        private readonly SQLiteConnectionManager _connectionManager;
        /// <summary>
        /// Read outside the lock in InitializeDatabase as a fast path, then checked again inside
        /// it, so table creation runs at most once per instance.
        /// </summary>
        private volatile bool _isInitialized;
        private readonly object _lockObject = new object();
        protected SQLiteDataStore(string dbName = null)
        {
            _dbName = dbName;

            if (_dbName != null)
            {
                string databasePath = GetDefaultDatabasePath();

                // GetDirectoryName can return null or empty for a root path, so the directory is
                // created only when a real folder name comes back.
                var directory = Path.GetDirectoryName(databasePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                _connectionManager = new SQLiteConnectionManager(databasePath);
                InitializeDatabase();
            }
        }

        protected SQLiteConnectionManager ConnectionManager => _connectionManager;
        protected object LockObject => _lockObject;

        //사용자별 유니크 데이터베이스 이름
        private readonly string _dbName;

        /// <summary>
        /// With name "abc" the result is the base folder, then the three fixed subfolders, then
        /// "abc.db". The environment variable wins, and ApplicationData is only touched when the
        /// variable is unset.
        /// </summary>
        protected virtual string GetDefaultDatabasePath()
        {
            var userDbFolder = Path.Combine(
                // CLASSCONTROL_DATA_DIR: data folder for an unpackaged run (no ApplicationData there)
                Environment.GetEnvironmentVariable("CLASSCONTROL_DATA_DIR") ?? ApplicationData.Current.LocalFolder.Path,
                "Quavilor", "ClassControl","UserDatabases");

            // 폴더가 없으면 생성
            if (!Directory.Exists(userDbFolder))
            {
                Directory.CreateDirectory(userDbFolder);
            }

            return Path.Combine(userDbFolder, _dbName + ".db");
        }

        protected abstract string InitTableQuery { get; }

        private const string SchemaVersionsTable = "schema_versions";

        protected virtual int InitialSchemaVersion => 1;

        /// <summary>
        /// 마이그레이션 쿼리 정의 (버전별)
        /// </summary>
        protected virtual Dictionary<int, string[]> Migrations => new Dictionary<int, string[]>();
        protected void InitializeDatabase()
        {
            if (_isInitialized) return;

            lock (_lockObject)
            {
                if (_isInitialized) return;

                try
                {
                    EnsureConnectionOpen();

                    // The script is split on every semicolon, so no single statement may contain a
                    // semicolon of its own, such as in a string literal or trigger body.
                    var queries = InitTableQuery.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var query in queries)
                    {
                        var trimmedQuery = query.Trim();
                        if (!string.IsNullOrEmpty(trimmedQuery))
                        {
                            using var command = _connectionManager.Connection.CreateCommand();
                            command.CommandText = trimmedQuery;
                            command.ExecuteNonQuery();
                        }
                    }

                    // Set only after every statement succeeds. On failure the error is logged and
                    // swallowed and the flag stays false, so a later call retries. Statements that
                    // already ran are not undone because no transaction is used.
                    _isInitialized = true;
                    Logger.I($"[SQLiteDataStore] Database initialized successfully for user: {_dbName}");
                }
                catch (Exception ex)
                {
                    Logger.I($"[SQLiteDataStore] Database initialization failed for user {_dbName}: {ex.Message}");
                }
            }
        }

        protected void EnsureConnectionOpen()
        {
            if (_connectionManager.Connection.State != ConnectionState.Open)
            {
                _connectionManager.Open();
            }
        }

        /// <summary>
        /// The caller owns the returned command and must dispose it.
        /// </summary>
        protected SqliteCommand CreateCommand(string commandText)
        {
            var command = _connectionManager.Connection.CreateCommand();
            command.CommandText = commandText;
            return command;
        }

        /// <summary>
        /// 스키마 버전 시스템이 없으면 생성합니다.
        /// </summary>
        private void EnsureSchemaVersionsTable()
        {
            EnsureConnectionOpen();
            using (var cmd = CreateCommand($@"
                CREATE TABLE IF NOT EXISTS {SchemaVersionsTable} (
                    version INTEGER PRIMARY KEY,
                    applied_at TEXT DEFAULT CURRENT_TIMESTAMP
                );
            "))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 현재 스키마 버전을 조회합니다.
        /// </summary>
        protected int GetCurrentSchemaVersion()
        {
            EnsureConnectionOpen();
            try
            {
                using (var cmd = CreateCommand($"SELECT MAX(version) FROM {SchemaVersionsTable}"))
                {
                    var result = cmd.ExecuteScalar();
                    // MAX over an empty table yields NULL, which arrives as DBNull and maps to 0.
                    return result == DBNull.Value ? 0 : Convert.ToInt32(result);
                }
            }
            catch
            {
                // 테이블이 없거나 비어 있으면 초기 버전 반환
                return 0;
            }
        }

        /// <summary>
        /// 마이그레이션 버전 기록
        /// </summary>
        protected void SetSchemaVersion(int version)
        {
            EnsureConnectionOpen();
            // INSERT OR REPLACE on the version primary key means recording the same version again
            // only refreshes applied_at.
            using (var cmd = CreateCommand($@"INSERT OR REPLACE INTO {SchemaVersionsTable} (version, applied_at) VALUES ({version}, CURRENT_TIMESTAMP)"))
            {
                cmd.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// 현재 버전 이후의 모든 마이그레이션을 순차적으로 적용
        /// </summary>
        protected void ApplyMigrations()
        {
            EnsureConnectionOpen();
            EnsureSchemaVersionsTable();

            var currentVersion = GetCurrentSchemaVersion();
            // For example, with migration keys {1, 2, 3}, InitialSchemaVersion 1 and a recorded
            // version of 1, the target is 3 and versions 2 and 3 run. With no migrations the
            // target is 1.
            var targetVersion = Math.Max(InitialSchemaVersion, 
                Migrations.Count > 0 ? Migrations.Keys.Max() : 1);

            Common.Logger.I($"[SQLiteDataStore] Current schema version: {currentVersion}, Target version: {targetVersion}");
            for (int version = currentVersion + 1; version <= targetVersion; version++)
            {
                // The Migrations getter is read again on each pass, and the base version builds a
                // new empty dictionary every time.
                if (Migrations.TryGetValue(version, out var statements))
                {
                    using var transaction = ConnectionManager.Connection.BeginTransaction();
                    try
                    {
                        foreach (var statement in statements)
                        {
                            if (!string.IsNullOrWhiteSpace(statement))
                            {
                                using (var cmd = CreateCommand(statement))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }

                        // The version is recorded only after all of its statements succeed, and
                        // before Commit.
                        SetSchemaVersion(version);
                        Common.Logger.I($"[SQLiteDataStore] Applied migration version {version} for database: {_dbName}");
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        Common.Logger.E($"[SQLiteDataStore] Migration version {version} failed for database {_dbName}: {ex.Message}");
                        // Rethrowing stops the loop, so later versions are not attempted. Earlier
                        // versions stay committed.
                        throw;
                    }
                }
                else
                {
                    // A version with no migration entry is skipped without a record, except
                    // version 1, which is recorded so a fresh database starts at 1.
                    if (version == 1)
                    {
                        SetSchemaVersion(1);
                    }
                }
            }
        }

        public void Dispose()
        {
            // The null-conditional call covers instances built without a name, which have no
            // connection manager.
            _connectionManager?.Dispose();
        }
    }
}
