/*
 * Stores one user's application settings as a single row in a settings table of that user's SQLite
 * database. Enum values are written as their Display attribute names and read back by matching
 * those names, with fixed defaults when nothing matches. The user-id constructor creates the table
 * and then brings the schema up to date, where migration 4 adds the is_network_lost column.
 * GetSettings also runs the migrations itself if a read fails because of a missing column.
 */
using ClassControl.Domain.Enums.Classroom;
using ClassControl.Domain.Enums.Classroom.SettingStatus;
using ClassControl.Domain.Models;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Common = ClassControl.Common;

namespace Database.SQLiteStore
{
    public class SettingsDataStore : SQLiteDataStore
    {
        private const string TableName = "settings";

        protected override string InitTableQuery => @"
            CREATE TABLE IF NOT EXISTS settings (
                language TEXT NOT NULL DEFAULT 'Korean',
                auto_update TEXT NOT NULL DEFAULT 'Using Wi-Fi only'
            );
        ";

        /// <summary>
        /// Only key 4 exists; versions 2 and 3 have no batch, so on a fresh database
        /// ApplyMigrations passes over them and records 1 and then 4.
        /// </summary>
        protected override Dictionary<int, string[]> Migrations => new Dictionary<int, string[]>
        {
            {
                4, new[] {
                    "ALTER TABLE settings ADD COLUMN is_network_lost INTEGER NOT NULL DEFAULT 0"
                }
            }
        };

        /// <summary>
        /// Builds a store with no database behind it; the base class creates no connection manager
        /// in this case.
        /// </summary>
        public SettingsDataStore() : base(null)
        {
        }

        public SettingsDataStore(string userId) : base(userId)
        {
            // Runs after the base constructor has created the table, since the migration alters
            // that table.
            ApplyMigrations();
        }

        public void SaveSettings(Settings settings)
        {
            if (settings == null)
            {
                Common.Logger.E("Settings object cannot be null");
                return;
            }

            EnsureConnectionOpen();

            using (var transaction = ConnectionManager.Connection.BeginTransaction())
            {
                try
                {
                    // Deleting every row before the insert keeps the table at one row at most, so
                    // each save fully replaces the previous settings.
                    using (var deleteCommand = CreateCommand("DELETE FROM settings"))
                    {
                        deleteCommand.ExecuteNonQuery();
                    }

                    using (var insertCommand = CreateCommand(@"
                    INSERT INTO settings (language, auto_update, is_network_lost)
                    VALUES (@language, @autoUpdate, @isNetworkLost)
                "))
                    {
                        // An enum member carrying a Display attribute is stored as that
                        // attribute's Name text; one without the attribute is stored as its member
                        // name.
                        insertCommand.Parameters.AddWithValue("@language", GetEnumDisplayName(settings.Language));
                        insertCommand.Parameters.AddWithValue("@autoUpdate", GetEnumDisplayName(settings.AutoUpdate));
                        insertCommand.Parameters.AddWithValue("@isNetworkLost", settings.IsNetworkLost ? 1 : 0);
                        insertCommand.ExecuteNonQuery();
                    }

                    transaction.Commit();
                    Common.Logger.I("[SettingsDataStore] Saved settings");
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    Common.Logger.E($"[SettingsDataStore] Failed to save settings: {ex.Message}");
                    throw;
                }
            }
        }

        public Settings GetSettings()
        {
            EnsureConnectionOpen();

            // Takes the base class's lock, the same one that guards first-time table creation.
            lock (LockObject)
            {
                try
                {
                    using (var command = CreateCommand(@"
                        SELECT language, auto_update, is_network_lost
                        FROM settings"))
                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first row is read; SaveSettings keeps the table to one row.
                        if (reader.Read())
                        {
                            // Any stored integer other than 1 reads as false.
                            var settings = new Settings
                            {
                                Language = ParseLanguageStatus(reader.GetString(0)),
                                AutoUpdate = ParseAutoUpdateStatus(reader.GetString(1)),
                                IsNetworkLost = reader.GetInt32(2) == 1
                            };

                            Common.Logger.I("[SettingsDataStore] Retrieved settings");
                            return settings;
                        }
                    }
                }
                catch (SqliteException ex) when (ex.Message.Contains("no such column"))
                {
                    // Reached for databases whose settings table predates the is_network_lost
                    // column; other SQLite errors are not caught and propagate.
                    Common.Logger.W($"[SettingsDataStore] Column is_network_lost not found, applying migrations: {ex.Message}");

                    // Adds the column through the version 4 migration, after which the same query
                    // is retried once outside the try, so a failure there propagates.
                    ApplyMigrations();

                    using (var command = CreateCommand(@"
                        SELECT language, auto_update, is_network_lost
                        FROM settings"))
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var settings = new Settings
                            {
                                Language = ParseLanguageStatus(reader.GetString(0)),
                                AutoUpdate = ParseAutoUpdateStatus(reader.GetString(1)),
                                IsNetworkLost = reader.GetInt32(2) == 1
                            };

                            Common.Logger.I("[SettingsDataStore] Retrieved settings after migration");
                            return settings;
                        }
                    }
                }

                // Reached when the table has no row, after either the first read or the retry.
                var defaultSettings = new Settings
                {
                    Language = LanguageStatus.Korean,
                    AutoUpdate = AutoUpdateStatus.UsingWifiOnly,
                    IsNetworkLost = false
                };

                Common.Logger.I("[SettingsDataStore] Settings not found, returning defaults");
                return defaultSettings;
            }
        }

        /// <summary>
        /// Scans every member for a Display name equal to the stored text; unknown, renamed or
        /// empty text falls back to Korean.
        /// </summary>
        private LanguageStatus ParseLanguageStatus(string language)
        {
            foreach (LanguageStatus status in Enum.GetValues(typeof(LanguageStatus)))
            {
                var displayAttribute = typeof(LanguageStatus)
                    .GetField(status.ToString())
                    .GetCustomAttribute<DisplayAttribute>();

                if (displayAttribute != null && displayAttribute.Name == language)
                {
                    return status;
                }
            }

            return LanguageStatus.Korean;
        }

        /// <summary>
        /// Same matching as ParseLanguageStatus; text that matches no member falls back to
        /// UsingWifiOnly.
        /// </summary>
        private AutoUpdateStatus ParseAutoUpdateStatus(string autoUpdate)
        {
            foreach (AutoUpdateStatus status in Enum.GetValues(typeof(AutoUpdateStatus)))
            {
                var displayAttribute = typeof(AutoUpdateStatus)
                    .GetField(status.ToString())
                    .GetCustomAttribute<DisplayAttribute>();

                if (displayAttribute != null && displayAttribute.Name == autoUpdate)
                {
                    return status;
                }
            }

            return AutoUpdateStatus.UsingWifiOnly;
        }

        /// <summary>
        /// Inverse of the two parse methods: returns the Display name, or the member name when the
        /// attribute is missing, which those methods would then not match and would map to the
        /// default.
        /// </summary>
        private string GetEnumDisplayName(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field.GetCustomAttribute<DisplayAttribute>();
            return attribute?.Name ?? value.ToString();
        }
    }
}
