using ClassControl.Common;
using Microsoft.Data.Sqlite;
using System.Text.Json;

namespace Database.SQLiteStore
{
    /// <summary>
    /// The whole list is stored as one JSON array in a single row. Every change rewrites that row.
    /// </summary>
    public class RecentSearchesDataStore : SQLiteDataStore
    {
        private const string TableName = "recentsearches";

        protected override string InitTableQuery => @"
            CREATE TABLE IF NOT EXISTS recentsearches (
                searches TEXT NOT NULL
            );
        ";

        public RecentSearchesDataStore()
            : base(null)
        {

        }

        public RecentSearchesDataStore(string userId)
         : base(userId)
        {
            ApplyMigrations();
        }

        /// <summary>
        /// Save recent searches list to database
        /// New list will always override the existing data
        /// </summary>
        /// <param name="searches">List of recent search strings</param>
        public void SaveRecentSearches(List<string> searches)
        {
            // Null is treated as an empty list, so saving null replaces the stored searches with
            // "[]".
            if (searches == null)
            {
                Logger.I("[RecentSearchesDataStore] Searches list cannot be null");
                searches = new List<string>();
            }

            EnsureConnectionOpen();

            using (var transaction = ConnectionManager.Connection.BeginTransaction())
            {
                try
                {
                    // Convert list to JSON string
                    string searchesJson = JsonSerializer.Serialize(searches);

                    // Clear existing recent searches (only one row should exist)
                    using (var deleteCmd = CreateCommand("DELETE FROM recentsearches"))
                    {
                        deleteCmd.ExecuteNonQuery();
                    }

                    // Insert new recent searches
                    using (var insertCmd = CreateCommand(@"
                    INSERT INTO recentsearches (searches)
                    VALUES (@searches)
                "))
                    {
                        insertCmd.Parameters.AddWithValue("@searches", searchesJson);
                        insertCmd.ExecuteNonQuery();
                    }

                    transaction.Commit();
                    Logger.I($"[RecentSearchesDataStore] Saved {searches.Count} recent searches");
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    Logger.I("[RecentSearchesDataStore] Failed to save recent searches: " + ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Get all recent searches
        /// </summary>
        /// <returns>List of recent search strings, or empty list if none found</returns>
        public List<string> GetRecentSearches()
        {
            EnsureConnectionOpen();

            lock (LockObject)
            {
                try
                {
                    using (var cmd = CreateCommand(@"SELECT searches FROM recentsearches"))
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only the first row is read.
                        if (reader.Read())
                        {
                            string searchesJson = reader.GetString(0);
                            // The stored text "null" deserializes to null, which is returned as an
                            // empty list.
                            var searches = JsonSerializer.Deserialize<List<string>>(searchesJson);
                            Logger.I($"[RecentSearchesDataStore] Retrieved {searches?.Count ?? 0} recent searches");
                            return searches ?? new List<string>();
                        }
                    }

                    // Return empty list if no searches found
                    Logger.I("[RecentSearchesDataStore] No recent searches found, returning empty list");
                    return new List<string>();
                }
                catch (Exception ex)
                {
                    // Read and parse failures return an empty list instead of throwing. Callers
                    // cannot tell a failure apart from having no history.
                    Logger.I("[RecentSearchesDataStore] Failed to get recent searches: " + ex.Message);
                    return new List<string>();
                }
            }
        }

        /// <summary>
        /// Clear all recent searches
        /// </summary>
        public void ClearRecentSearches()
        {
            EnsureConnectionOpen();

            lock (LockObject)
            {
                try
                {
                    using (var cmd = CreateCommand("DELETE FROM recentsearches"))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    Logger.I("[RecentSearchesDataStore] Cleared all recent searches");
                }
                catch (Exception ex)
                {
                    Logger.I("[RecentSearchesDataStore] Failed to clear recent searches: " + ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Add a single search item to the existing list
        /// </summary>
        /// <param name="searchItem">Single search item to add</param>
        public void AddSearch(string searchItem)
        {
            // Null or whitespace items are ignored. Matching below is ordinal and case-sensitive,
            // so "Math" and "math" are kept as separate entries.
            if (string.IsNullOrWhiteSpace(searchItem))
            {
                Logger.I("[RecentSearchesDataStore] Search item cannot be null or empty");
                return;
            }

            // Get existing searches
            var existingSearches = GetRecentSearches();

            // Remove if it already exists to avoid duplicates
            existingSearches.Remove(searchItem);

            // Add at the beginning of the list
            existingSearches.Insert(0, searchItem);

            // Save updated list
            SaveRecentSearches(existingSearches);
            Logger.I($"[RecentSearchesDataStore] Added search item: {searchItem}");
        }

        /// <summary>
        /// Remove a specific search item from the list
        /// </summary>
        /// <param name="searchItem">Search item to remove</param>
        public void RemoveSearch(string searchItem)
        {
            if (string.IsNullOrWhiteSpace(searchItem))
            {
                Logger.I("[RecentSearchesDataStore] Search item cannot be null or empty");
                return;
            }

            // Get existing searches
            var existingSearches = GetRecentSearches();

            // Remove the item
            if (existingSearches.Remove(searchItem))
            {
                // Save updated list
                SaveRecentSearches(existingSearches);
                Logger.I($"[RecentSearchesDataStore] Removed search item: {searchItem}");
            }
            else
            {
                Logger.E($"[RecentSearchesDataStore] Search item not found: {searchItem}");
            }
        }
    }
}
