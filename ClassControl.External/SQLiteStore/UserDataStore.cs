/*
 * Persists one signed-in user in SQLite. Tokens go in the userinfo table and profile fields in
 * userprofile, and the two are linked by user_id. SetCurrentUserData replaces both tables in one
 * transaction, while UpdateUserToken replaces only the token row and leaves the profile.
 * GetCurrentUserData reads the first token row, left-joined to its profile. IsUserLoggedIn,
 * GetAuthToken, GetCurrentUser and IsTokenExpired each query through it again. Every database call
 * first calls EnsureConnectionOpen and then holds LockObject on the shared connection.
 */
using System;
using System.Collections.Generic;
using ClassControl.Common;
using ClassControl.Domain.Models;
using Microsoft.Data.Sqlite;

namespace Database.SQLiteStore
{
    public class UserDataStore : SQLiteDataStore
    {
        /// <summary>
        /// These names are used only by the delete helpers. The other SQL statements spell the
        /// table names out, so a rename must change both.
        /// </summary>
        private const string UserInfoTableName = "userinfo";
        private const string UserTableName = "userprofile";

        /// <summary>
        /// Both tables use user_id as primary key. The refresh_token_expires_in column written
        /// below is not defined here; only migration 2 adds it.
        /// </summary>
        protected override string InitTableQuery => @"
            CREATE TABLE IF NOT EXISTS userinfo (
                user_id TEXT PRIMARY KEY,
                access_token TEXT,
                refresh_token TEXT,
                token_type TEXT,
                expires_in INTEGER,
                last_login TEXT
            );
            
            CREATE TABLE IF NOT EXISTS userprofile (
                user_id TEXT PRIMARY KEY,
                user_email TEXT,
                user_first_name TEXT,
                user_last_name TEXT,
                user_role TEXT,
                user_account_type TEXT,
                user_nickname TEXT
            );
        ";

        /// <summary>
        /// Keyed by schema version, each entry holding the ALTER statements for that version. A new
        /// dictionary is built each time the property is read.
        /// </summary>
        protected override Dictionary<int, string[]> Migrations => new Dictionary<int, string[]>
        {
            {
                2, new[]
                {

                    @"ALTER TABLE userinfo ADD COLUMN refresh_token_expires_in INTEGER DEFAULT 0;"
                }
            },
            {
                3, new[]
                {
                    @"ALTER TABLE userinfo ADD COLUMN user_account_type TEXT DEFAULT '';",
                    @"ALTER TABLE userinfo ADD COLUMN user_nickname TEXT DEFAULT '';"
                }
            }
        };

        /// <summary>
        /// The INSERTs below name refresh_token_expires_in, which only migration 2 creates, so
        /// migrations must run before any write.
        /// </summary>
        public UserDataStore(string dbName) : base(dbName)
        {
            // Apply migrations after base initialization
            ApplyMigrations();
        }

        /// <summary>
        /// A null argument is logged and ignored, leaving stored data untouched. Otherwise every
        /// row in both tables is deleted before the insert, so the store holds at most one user.
        /// </summary>
        public void SetCurrentUserData(UserInfo userData)
        {
            if (userData == null)
            {
                Logger.E("[UserDataStore] User data cannot be null");
                return;
            }

            EnsureConnectionOpen();

            lock (LockObject)
            {
                // The deletes and inserts share this transaction, so on failure the earlier user
                // stays stored rather than leaving empty tables.
                using var transaction = ConnectionManager.Connection.BeginTransaction();
                try
                {
                    // Clear existing data
                    ClearCurrentUserDataWithinTransaction();

                    // Insert user info (tokens)
                    using var infoCommand = CreateCommand(@"
                        INSERT INTO userinfo (
                            user_id, access_token, refresh_token, token_type, 
                            expires_in, refresh_token_expires_in, last_login
                        )
                        VALUES (
                            @userId, @accessToken, @refreshToken, @tokenType,
                            @expiresIn, @refreshTokenExpiresIn, @lastLogin
                        )
                    ");

                    // Without a User object the token row is saved with user_id "" and no profile
                    // row. GetCurrentUserData then reads "" as a non-null id and returns a User
                    // with Id "" and null profile fields.
                    string userId = userData.User?.Id ?? "";
                    infoCommand.Parameters.AddWithValue("@userId", userId);
                    infoCommand.Parameters.AddWithValue("@accessToken", userData.AccessToken ?? "");
                    infoCommand.Parameters.AddWithValue("@refreshToken", userData.RefreshToken ?? "");
                    infoCommand.Parameters.AddWithValue("@tokenType", userData.TokenType ?? "");
                    // ExpiresIn is a count of seconds. IsTokenExpired adds it to last_login.
                    infoCommand.Parameters.AddWithValue("@expiresIn", userData.ExpiresIn);
                    infoCommand.Parameters.AddWithValue("@refreshTokenExpiresIn", userData.RefreshTokenExpiresIn);
                    // A null LastLogin is stored as "", which IsTokenExpired treats as expired.
                    infoCommand.Parameters.AddWithValue("@lastLogin", userData.LastLogin ?? "");
                    infoCommand.ExecuteNonQuery();

                    // Insert user profile
                    if (userData.User != null)
                    {
                        using var profileCommand = CreateCommand(@"
                            INSERT INTO userprofile (
                                user_id, user_email, user_first_name, user_last_name, user_role,
                                user_account_type, user_nickname
                            )
                            VALUES (
                                @userId, @userEmail, @userFirstName, @userLastName, @userRole,
                                @userAccountType, @userNickname
                            )
                        ");

                        profileCommand.Parameters.AddWithValue("@userId", userData.User.Id ?? "");
                        profileCommand.Parameters.AddWithValue("@userEmail", userData.User.Email ?? "");
                        profileCommand.Parameters.AddWithValue("@userFirstName", userData.User.FirstName ?? "");
                        profileCommand.Parameters.AddWithValue("@userLastName", userData.User.lastName ?? "");
                        profileCommand.Parameters.AddWithValue("@userRole", userData.User.role ?? "");
                        profileCommand.Parameters.AddWithValue("@userAccountType", userData.User.AccountType ?? "");
                        profileCommand.Parameters.AddWithValue("@userNickname", userData.User.nickname ?? "");
                        profileCommand.ExecuteNonQuery();
                    }

                    transaction.Commit();
                    Logger.I("[UserDataStore] Saved user data");
                }
                catch (Exception ex)
                {
                    // The rollback keeps the previous rows, and the rethrow lets the caller see
                    // the failure, unlike the null check above, which only logs.
                    transaction.Rollback();
                    Logger.E($"[UserDataStore] Failed to save user data: {ex.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Only userinfo is replaced. The profile survives and is joined back only when id equals
        /// its stored user_id. For example, refreshing with id "u1" while the profile has "u1"
        /// keeps the name and email; any other id makes them read back as null. A null response is
        /// logged and ignored.
        /// </summary>
        public void UpdateUserToken(string id, RefreshTokenResponse refreshTokenResponse)
        {
            if (refreshTokenResponse == null)
            {
                Logger.E($"[UserDataStore]  refreshTokenResponse cannot be null");
                return;
            }

            EnsureConnectionOpen();

            lock (LockObject)
            {
                using var transaction = ConnectionManager.Connection.BeginTransaction();
                try
                {
                    // Clear existing data
                    ClearCurrentUserInfoDataWithinTransaction();

                    // Insert user info (tokens)
                    using var infoCommand = CreateCommand(@"
                        INSERT INTO userinfo (
                            user_id, access_token, refresh_token, token_type, 
                            expires_in, refresh_token_expires_in, last_login
                        )
                        VALUES (
                            @userId, @accessToken, @refreshToken, @tokenType,
                            @expiresIn, @refreshTokenExpiresIn, @lastLogin
                        )
                    ");

                    infoCommand.Parameters.AddWithValue("@userId", id);
                    infoCommand.Parameters.AddWithValue("@accessToken", refreshTokenResponse.AccessToken ?? "");
                    infoCommand.Parameters.AddWithValue("@refreshToken", refreshTokenResponse.RefreshToken ?? "");
                    infoCommand.Parameters.AddWithValue("@tokenType", refreshTokenResponse.TokenType ?? "");
                    infoCommand.Parameters.AddWithValue("@expiresIn", refreshTokenResponse.ExpiresIn);
                    infoCommand.Parameters.AddWithValue("@refreshTokenExpiresIn", refreshTokenResponse.RefreshTokenExpiresIn);
                    // last_login is reset to the current local time in round-trip "o" format,
                    // which DateTime.Parse in IsTokenExpired reads back. The expiry window
                    // therefore restarts at each refresh.
                    infoCommand.Parameters.AddWithValue("@lastLogin", DateTime.Now.ToString("o"));
                    infoCommand.ExecuteNonQuery();



                    transaction.Commit();
                    Logger.I("[UserDataStore] refreshToken user data save");
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    Logger.E($"[UserDataStore] Failed to save refreshToken: {ex.Message}");
                    throw;
                }
            }
        }


        /// <summary>
        /// Returns the first row, or null when there is none. Errors are logged and also return
        /// null instead of rethrowing, so callers cannot tell a failed read from a signed-out
        /// state.
        /// </summary>
        public UserInfo? GetCurrentUserData()
        {
            EnsureConnectionOpen();

            lock (LockObject)
            {
                try
                {
                    using var command = CreateCommand(@"
                        SELECT 
                            ui.user_id, ui.access_token, ui.refresh_token, ui.token_type,
                            ui.expires_in, ui.refresh_token_expires_in, ui.last_login,
                            up.user_email, up.user_first_name, up.user_last_name, up.user_role,
                            up.user_account_type, up.user_nickname
                        FROM userinfo ui
                        LEFT JOIN userprofile up ON ui.user_id = up.user_id
                        LIMIT 1;
                    ");

                    using var reader = command.ExecuteReader();
                    if (reader.Read())
                    {
                        // The reader indexes 0 to 12 follow the SELECT column order. Adding or
                        // reordering a column shifts every later index.
                        var userInfo = new UserInfo()
                        {
                            AccessToken = reader.IsDBNull(1) ? null : reader.GetString(1),
                            RefreshToken = reader.IsDBNull(2) ? null : reader.GetString(2),
                            TokenType = reader.IsDBNull(3) ? null : reader.GetString(3),
                            ExpiresIn = reader.GetInt32(4),
                            RefreshTokenExpiresIn = reader.IsDBNull(5) ? 0 : reader.GetInt32(5),
                            LastLogin = reader.IsDBNull(6) ? null : reader.GetString(6),
                        };

                        // Get user profile if it exists
                        var userId = reader.IsDBNull(0) ? null : reader.GetString(0);
                        // A User is attached whenever user_id is non-null, even when no profile
                        // row matched. The LEFT JOIN then leaves the profile fields null.
                        if (userId != null)
                        {
                            userInfo.User = new User()
                            {
                                Id = userId,
                                Email = reader.IsDBNull(7) ? null : reader.GetString(7),
                                FirstName = reader.IsDBNull(8) ? null : reader.GetString(8),
                                lastName = reader.IsDBNull(9) ? null : reader.GetString(9),
                                role = reader.IsDBNull(10) ? null : reader.GetString(10),
                                AccountType = reader.IsDBNull(11) ? null : reader.GetString(11),
                                nickname = reader.IsDBNull(12) ? null : reader.GetString(12)
                            };
                        }

                        Logger.I($"[UserDataStore] Retrieved user data");
                        return userInfo;
                    }

                    Logger.I("[UserDataStore] No user data found");
                    return null;
                }
                catch (Exception ex)
                {
                    Logger.E($"[UserDataStore] Failed to get user data: {ex.Message}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Deletes all rows with no WHERE clause and takes neither the lock nor a transaction
        /// itself. It is called only inside those of SetCurrentUserData and ClearCurrentUserData.
        /// </summary>
        private void ClearCurrentUserDataWithinTransaction()
        {
            using var deleteUserInfoCommand = CreateCommand($"DELETE FROM {UserInfoTableName}");
            deleteUserInfoCommand.ExecuteNonQuery();

            using var deleteProfileCommand = CreateCommand($"DELETE FROM {UserTableName}");
            deleteProfileCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Called only from UpdateUserToken, and clears just the token table so the profile
        /// survives.
        /// </summary>
        private void ClearCurrentUserInfoDataWithinTransaction()
        {
            using var deleteUserInfoCommand = CreateCommand($"DELETE FROM {UserInfoTableName}");
            deleteUserInfoCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Wipes both tables atomically. A failure rolls back and rethrows, like the write methods
        /// above.
        /// </summary>
        public void ClearCurrentUserData()
        {
            EnsureConnectionOpen();

            lock (LockObject)
            {
                using var transaction = ConnectionManager.Connection.BeginTransaction();
                try
                {
                    ClearCurrentUserDataWithinTransaction();
                    transaction.Commit();
                    Logger.I("[UserDataStore] Cleared user data");
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    Logger.E($"[UserDataStore] Failed to clear user data: {ex.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Logged in means a token row exists with a non-empty access token; expiry is not checked.
        /// Since null tokens are saved as "", they read back as not logged in.
        /// </summary>
        public bool IsUserLoggedIn()
        {
            var userData = GetCurrentUserData();
            return userData != null && !string.IsNullOrEmpty(userData.AccessToken);
        }

        /// <summary>
        /// Each call queries the database again, so the value reflects the latest write.
        /// </summary>
        public string? GetAuthToken()
        {
            var userData = GetCurrentUserData();
            return userData?.AccessToken;
        }

        public User? GetCurrentUser()
        {
            var userData = GetCurrentUserData();
            return userData?.User;
        }

        /// <summary>
        /// Expiry is last_login plus ExpiresIn seconds. For example, 10:00:00 plus 3600 gives
        /// 11:00:00, and at exactly 11:00:00 the token counts as expired because of &lt;=. No user,
        /// or an empty last_login, also counts as expired.
        /// </summary>
        public bool IsTokenExpired()
        {
            var userData = GetCurrentUserData();
            if (userData != null && !string.IsNullOrEmpty(userData.LastLogin))
            {
                var expiryTime = DateTime.Parse(userData.LastLogin).AddSeconds(userData.ExpiresIn);
                return expiryTime <= DateTime.Now;
            }
            return true;
        }

        public override string ToString()
        {
            // Formatting the object runs a database query through IsUserLoggedIn.
            return $"UserDataStore: IsLoggedIn = {IsUserLoggedIn()}";
        }
    }
}
