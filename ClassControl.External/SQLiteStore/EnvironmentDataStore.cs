/*
 * Keeps a single environment name in the app_env SQLite table through SQLiteDataStore.
 * SaveEnvironment replaces the stored value with a delete followed by an insert, and
 * GetEnvironment returns the first row or a fallback.
 */
using ClassControl.Common;
using Microsoft.Data.Sqlite;

namespace Database.SQLiteStore
{
    public class EnvironmentDataStore : SQLiteDataStore
    {
        private const string TableName = "app_env";

        protected override string InitTableQuery => @"
            CREATE TABLE IF NOT EXISTS app_env (
                environment TEXT NOT NULL
            );
        ";

        /// <summary>
        /// The base constructor receives TableName here, and ApplyMigrations runs once for each
        /// instance.
        /// </summary>
        public EnvironmentDataStore() : base(TableName)
        {
            ApplyMigrations();
        }

        /// <summary>
        /// Save the environment state
        /// </summary>
        /// <param name="environment">Environment to save</param>
        public void SaveEnvironment(string environment)
        {
            // Null or empty input is logged and ignored, so the previous value stays stored.
            if (string.IsNullOrEmpty(environment))
            {
                Logger.E("[EnvironmentDataStore] Environment cannot be null or empty");
                return;
            }

            EnsureConnectionOpen();

            // The delete and the insert share one transaction. If the insert fails, the rollback
            // restores the old row instead of leaving the table empty.
            using (var transaction = ConnectionManager.Connection.BeginTransaction())
            {
                try
                {
                    // Clear existing environment setting (only one row should exist)
                    using (var deleteCmd = CreateCommand("DELETE FROM app_env"))
                    {
                        deleteCmd.ExecuteNonQuery();
                    }

                    // Insert new environment setting
                    using (var insertCmd = CreateCommand(@"
                    INSERT INTO app_env (environment)
                    VALUES (@environment)
                "))
                    {
                        insertCmd.Parameters.AddWithValue("@environment", environment);
                        insertCmd.ExecuteNonQuery();
                    }

                    transaction.Commit();
                    Logger.I("[EnvironmentDataStore] Saved environment: " + environment);
                }
                catch (Exception ex)
                {
                    // The error is rethrown after the rollback, so callers still see the failure.
                    transaction.Rollback();
                    Logger.E("[EnvironmentDataStore] Failed to save environment: " + ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Get the current environment
        /// </summary>
        /// <returns>The environment string, or "Prod" if not found</returns>
        public string GetEnvironment()
        {
            EnsureConnectionOpen();

            lock (LockObject)
            {
                using (var cmd = CreateCommand(@"
                    SELECT environment
                    FROM app_env
                "))
                using (var reader = cmd.ExecuteReader())
                {
                    // Only the first row is read. SaveEnvironment leaves at most one row, because
                    // it deletes before it inserts.
                    if (reader.Read())
                    {
                        var environment = reader.GetString(0);
                        Logger.I("[EnvironmentDataStore] Retrieved environment: " + environment);
                        return environment;
                    }
                }

                // Return default if no environment is found
                Logger.I("[EnvironmentDataStore] Environment not found, returning default: Dev");
                // Returned whenever the table has no row, for example before the first save.
                return "Prod";
            }
        }
    }
}
