/*
 * Persists a classroom id to display order map in the room_order SQLite table, with one row per
 * classroom keyed by classroom_id. SaveOrder replaces the whole table inside a transaction under
 * LockObject using one multi-row insert. GetOrder reads the rows back into a dictionary, and
 * ClearOrder empties the table. Only the userId constructor calls ApplyMigrations.
 */
using ClassControl.Common;
using Microsoft.Data.Sqlite;
using System.Text;

namespace Database.SQLiteStore
{
    public class RoomOrderDataStore : SQLiteDataStore
    {
        private const string TableName = "room_order";

        protected override string InitTableQuery => @"
            CREATE TABLE IF NOT EXISTS room_order (
                classroom_id TEXT NOT NULL PRIMARY KEY,
                display_order INTEGER NOT NULL
            );
        ";

        public RoomOrderDataStore()
            : base(null)
        {

        }

        public RoomOrderDataStore(string userId)
         : base(userId)
        {
            ApplyMigrations();
        }

        /// <summary>
        /// Save display order map to database
        /// Clears existing data and inserts new entries
        /// </summary>
        /// <param name="orderMap">Dictionary mapping classroom id to display order</param>
        public void SaveOrder(Dictionary<string, int> orderMap)
        {
            // A null or empty map returns before anything runs, so the old rows survive.
            // ClearOrder is what empties the table.
            if (orderMap == null || orderMap.Count == 0)
                return;

            EnsureConnectionOpen();

            lock (LockObject)
            {
                // The delete and the insert commit together. A failed insert rolls back and keeps
                // the previous order.
                using var transaction = ConnectionManager.Connection!.BeginTransaction();
                try
                {
                    using (var deleteCmd = CreateCommand("DELETE FROM room_order"))
                    {
                        deleteCmd.ExecuteNonQuery();
                    }

                    if (orderMap.Count > 0)
                    {
                        // Builds one VALUES tuple for each entry with indexed parameter names. The
                        // map {r1: 0, r2: 1} gives "(@cid0, @do0), (@cid1, @do1)". The list
                        // records the pairs in the same order, so index i binds to the matching
                        // names below.
                        var sqlBuilder = new StringBuilder();
                        var parameters = new List<(string key, int order)>();
                        int index = 0;

                        foreach (var kvp in orderMap)
                        {
                            if (index > 0)
                                sqlBuilder.Append(", ");

                            sqlBuilder.Append($"(@cid{index}, @do{index})");
                            parameters.Add((kvp.Key, kvp.Value));
                            index++;
                        }

                        // The table was just emptied and dictionary keys are unique, so REPLACE
                        // finds no conflicts. Only the constant table name is placed in the SQL
                        // text, and all values go in as parameters.
                        var insertCmd = CreateCommand(
                            $"INSERT OR REPLACE INTO {TableName} (classroom_id, display_order) VALUES {sqlBuilder}"
                        );

                        try
                        {
                            for (int i = 0; i < parameters.Count; i++)
                            {
                                insertCmd.Parameters.AddWithValue($"@cid{i}", parameters[i].key);
                                insertCmd.Parameters.AddWithValue($"@do{i}", parameters[i].order);
                            }
                            insertCmd.ExecuteNonQuery();
                        }
                        finally
                        {
                            // The command is not in a using block, so it is disposed here on both
                            // success and failure.
                            insertCmd?.Dispose();
                        }
                    }

                    transaction.Commit();
                    Logger.I($"[RoomOrderDataStore] Saved order for {orderMap.Count} rooms");
                }
                catch (Exception ex)
                {
                    // Rolls back and rethrows, so callers see the failure. ClearOrder and GetOrder
                    // only log their errors.
                    transaction.Rollback();
                    Logger.E($"[RoomOrderDataStore] Failed to save order: {ex.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Load classroom id → display order mapping
        /// </summary>
        public Dictionary<string, int> GetOrder()
        {
            var result = new Dictionary<string, int>();

            // Any error, including one from opening the connection, is logged. The method then
            // returns whatever rows it had read, or an empty map.
            try
            {
                EnsureConnectionOpen();

                using var cmd = CreateCommand(@"
                    SELECT classroom_id, display_order
                    FROM room_order
                    ORDER BY display_order ASC
                ");
                using var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    var key = reader.GetString(0);
                    var order = reader.GetInt32(1);
                    // classroom_id is the primary key, so each key arrives once and the indexer
                    // never overwrites a value.
                    result[key] = order;
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[RoomOrderDataStore] Error loading order: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Clear all order entries
        /// </summary>
        public void ClearOrder()
        {
            try
            {
                EnsureConnectionOpen();
                // Only the delete runs under the lock. Opening the connection happens before it.
                lock (LockObject)
                {
                    using var cmd = CreateCommand("DELETE FROM room_order");
                    cmd.ExecuteNonQuery();
                }
                Logger.I($"[RoomOrderDataStore] Cleared room order");
            }
            catch (Exception ex)
            {
                Logger.E($"[RoomOrderDataStore] Error clearing order: {ex.Message}");
            }
        }
    }
}
