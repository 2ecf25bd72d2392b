/*
 * Keeps a student's classroom notices in one SQLite table keyed by the pair of notice id and
 * classroom id, so the same notice can be stored once per classroom. Readers rebuild Notice
 * objects from text columns: GetAllNotices groups them into one ClassroomNotices per classroom,
 * and GetNoticesForRoom returns a flat list for one room. Writers replace rows by deleting first
 * and then calling BatchUpsertNotices, inside a transaction that is rolled back and rethrown on
 * failure. Every public method calls EnsureConnectionOpen before entering a lock on LockObject,
 * and does all its database work inside that lock. Read failures are logged and turned into empty
 * results, while write failures are rethrown.
 */
using System.Text;
using Microsoft.Data.Sqlite;
using ClassControl.Common;
using ClassControl.Domain.Models.Classroom;

namespace Database.SQLiteStore;

/// <summary>
/// Student app notices data storage operations.
/// Stores notices using composite primary key (notice_id, classroom_id) to support multi-classroom.
/// </summary>
public class StudentNoticesDataStore : SQLiteDataStore
{
    /// <summary>
    /// Only BatchUpsertNotices reads this constant; the other queries spell out the table name
    /// themselves.
    /// </summary>
    private const string TableName = "student_notices";

    /// <summary>
    /// The composite key lets one notice id appear under several classrooms, and the classroom_id
    /// index serves the per-room WHERE filters used below.
    /// </summary>
    protected override string InitTableQuery => @"
            CREATE TABLE IF NOT EXISTS student_notices (
                notice_id TEXT NOT NULL,
                classroom_id TEXT NOT NULL,
                classroom_name TEXT,
                title TEXT,
                content TEXT,
                created_at TEXT NOT NULL,
                PRIMARY KEY (notice_id, classroom_id)
            );

            CREATE INDEX IF NOT EXISTS IX_student_notices_classroom_id ON student_notices(classroom_id);
        ";

    /// <summary>
    /// Passes null to the base constructor and, unlike the userId overload, never calls
    /// ApplyMigrations.
    /// </summary>
    public StudentNoticesDataStore() : base(null)
    {
    }

    /// <summary>
    /// Migrations run once per construction, before any query on this instance.
    /// </summary>
    public StudentNoticesDataStore(string userId) : base(userId)
    {
        // Apply migrations during initialization
        ApplyMigrations();
    }

    /// <summary>
    /// Gets all notices, grouped by classroom.
    /// </summary>
    /// <returns>Array of ClassroomNotices, one per classroom</returns>
    public ClassroomNotices[] GetAllNotices()
    {
        EnsureConnectionOpen();

        lock (LockObject)
        {
            try
            {
                // Groups are keyed by the Guid's string form, so all rows whose classroom_id fails
                // to parse fall to Guid.Empty and share one group.
                var classroomDict = new Dictionary<string, ClassroomNotices>();

                // Sorting by classroom_id and then created_at DESC puts each classroom's notices
                // newest-first; created_at is compared as text.
                using (var command = CreateCommand(@"
                        SELECT notice_id, classroom_id, classroom_name, title, content, created_at
                        FROM student_notices
                        ORDER BY classroom_id, created_at DESC
                    "))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Bad id text becomes Guid.Empty rather than throwing, but a created_at
                        // value that DateTime.Parse rejects throws and ends the whole read in the
                        // catch below.
                        var notice = new Notice
                        {
                            Id = Guid.TryParse(reader.GetString(0), out var noticeId) ? noticeId : Guid.Empty,
                            ClassroomId = Guid.TryParse(reader.GetString(1), out var classroomId) ? classroomId : Guid.Empty,
                            ClassroomName = reader.IsDBNull(2) ? null : reader.GetString(2),
                            Title = reader.IsDBNull(3) ? null : reader.GetString(3),
                            Content = reader.IsDBNull(4) ? null : reader.GetString(4),
                            CreatedAt = reader.IsDBNull(5) ? DateTime.MinValue : DateTime.Parse(reader.GetString(5))
                        };

                        // Guid.ToString gives the lowercase hyphenated form, which is the same
                        // text BatchUpsertNotices writes.
                        var classroomKey = notice.ClassroomId.ToString();

                        // The first row seen for a classroom fixes the group's ClassroomName;
                        // names on later rows of that group are ignored.
                        if (!classroomDict.TryGetValue(classroomKey, out var classroomNotices))
                        {
                            classroomNotices = new ClassroomNotices
                            {
                                ClassroomId = notice.ClassroomId,
                                ClassroomName = notice.ClassroomName,
                                Notices = Array.Empty<Notice>()
                            };
                            classroomDict[classroomKey] = classroomNotices;
                        }

                        // Each append copies the existing array into a new list and back, which
                        // keeps the SQL order inside the group.
                        var current = classroomNotices.Notices ?? Array.Empty<Notice>();
                        var list = new List<Notice>(current) { notice };
                        classroomNotices.Notices = list.ToArray();
                    }
                }

                // Copies every group into a fresh ClassroomNotices with its own array. Notices is
                // never null here, because each group is created with an empty array.
                var result = classroomDict.Values.Select(cn => new ClassroomNotices
                {
                    ClassroomId = cn.ClassroomId,
                    ClassroomName = cn.ClassroomName,
                    Notices = cn.Notices!.ToArray()
                }).ToArray();

                Logger.I($"[StudentNoticesDataStore] Retrieved {result.Length} classrooms with notices");
                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error, is logged and returns an empty array, so
                // callers cannot tell an error from an empty table.
                Logger.E($"[StudentNoticesDataStore] Failed to get all notices: {ex.Message}");
                return Array.Empty<ClassroomNotices>();
            }
        }
    }

    /// <summary>
    /// Replaces all notices with the provided array.
    /// Uses batch upsert for better performance.
    /// </summary>
    /// <param name="newNotices">New notices to set</param>
    public void SetAllNotices(ClassroomNotices[] newNotices)
    {
        // A null array leaves the table untouched, while an empty array falls through and deletes
        // every row.
        if (newNotices == null)
        {
            Logger.I("[StudentNoticesDataStore] Notices array cannot be null");
            return;
        }

        EnsureConnectionOpen();

        lock (LockObject)
        {
            // The delete and the inserts share this transaction, so a failed insert rolls back the
            // delete and the old notices survive.
            using var transaction = this.ConnectionManager.Connection.BeginTransaction();
            try
            {
                // Clear existing notices
                using (var clearCmd = CreateCommand("DELETE FROM student_notices"))
                {
                    clearCmd.ExecuteNonQuery();
                }

                // Groups with a null Notices array are skipped. Rows are written under each
                // notice's own ClassroomId, not the wrapper's ClassroomId.
                var allNotices = newNotices
                    .Where(cn => cn.Notices != null)
                    .SelectMany(cn => cn.Notices!)
                    .ToList();

                // BatchUpsertNotices needs at least one notice, because an empty list would leave
                // the VALUES clause empty.
                if (allNotices.Count > 0)
                {
                    this.BatchUpsertNotices(allNotices);
                }

                transaction.Commit();
                Logger.I($"[StudentNoticesDataStore] Saved {allNotices.Count} notices across {newNotices.Length} classrooms");
            }
            catch (Exception ex)
            {
                // The rollback restores the rows that were deleted above, and rethrowing lets the
                // caller see the failure.
                transaction.Rollback();
                Logger.E($"[StudentNoticesDataStore] Failed to save all notices: {ex.Message}");
                throw;
            }
        }
    }

    /// <summary>
    /// Checks if any notices exist.
    /// </summary>
    /// <returns>True if at least one notice exists</returns>
    public bool HasNotices()
    {
        EnsureConnectionOpen();

        lock (LockObject)
        {
            try
            {
                using (var command = CreateCommand(@"
                        SELECT COUNT(*)
                        FROM student_notices
                    "))
                {
                    var count = command.ExecuteScalar();
                    // COUNT(*) always returns one row. The DBNull check only guards the
                    // conversion, and any exception yields false.
                    var hasNotices = count != DBNull.Value && Convert.ToInt32(count) > 0;
                    Logger.I($"[StudentNoticesDataStore] HasNotices: {hasNotices}");
                    return hasNotices;
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[StudentNoticesDataStore] Failed to check has notices: {ex.Message}");
                return false;
            }
        }
    }

    /// <summary>
    /// Clears notices for a specific classroom or all notices.
    /// </summary>
    /// <param name="roomId">Optional classroom ID to clear. If null, clears all.</param>
    public void ClearNotices(string? roomId = null)
    {
        EnsureConnectionOpen();

        lock (LockObject)
        {
            try
            {
                string query = "DELETE FROM student_notices";
                // A null roomId removes every row. An empty string still adds the WHERE clause,
                // which only matches rows whose classroom_id is empty.
                if (roomId != null)
                {
                    query += " WHERE classroom_id = @classroom_id";
                }

                using (var command = CreateCommand(query))
                {
                    if (roomId != null)
                    {
                        // The comparison is exact text, so roomId must use the same lowercase
                        // hyphenated Guid form that BatchUpsertNotices stores.
                        command.Parameters.AddWithValue("@classroom_id", roomId);
                    }
                    command.ExecuteNonQuery();
                }

                Logger.I(roomId == null ? "[StudentNoticesDataStore] Cleared all notices" : $"[StudentNoticesDataStore] Cleared notices for room {Logger.MaskId(roomId)}");
            }
            catch (Exception ex)
            {
                Logger.E($"[StudentNoticesDataStore] Failed to clear notices: {ex.Message}");
                throw;
            }
        }
    }

    /// <summary>
    /// Gets notices for a specific classroom (legacy support).
    /// </summary>
    /// <param name="roomId">Classroom ID</param>
    /// <returns>Array of notices for the classroom</returns>
    public Notice[] GetNoticesForRoom(string roomId)
    {
        // A null or empty roomId returns an empty array without opening the connection or taking
        // the lock.
        if (string.IsNullOrEmpty(roomId))
        {
            return Array.Empty<Notice>();
        }

        EnsureConnectionOpen();

        lock (LockObject)
        {
            try
            {
                var notices = new List<Notice>();

                using (var command = CreateCommand(@"
                        SELECT notice_id, classroom_id, classroom_name, title, content, created_at
                        FROM student_notices
                        WHERE classroom_id = @classroom_id
                        ORDER BY created_at DESC
                    "))
                {
                    // Matching is by exact text, so a Guid string in uppercase or braces finds no
                    // rows.
                    command.Parameters.AddWithValue("@classroom_id", roomId);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var notice = new Notice
                            {
                                Id = Guid.TryParse(reader.GetString(0), out var noticeId) ? noticeId : Guid.Empty,
                                ClassroomId = Guid.TryParse(reader.GetString(1), out var classroomId) ? classroomId : Guid.Empty,
                                ClassroomName = reader.IsDBNull(2) ? null : reader.GetString(2),
                                Title = reader.IsDBNull(3) ? null : reader.GetString(3),
                                Content = reader.IsDBNull(4) ? null : reader.GetString(4),
                                CreatedAt = reader.IsDBNull(5) ? DateTime.MinValue : DateTime.Parse(reader.GetString(5))
                            };

                            notices.Add(notice);
                        }
                    }
                }

                Logger.I($"[StudentNoticesDataStore] Retrieved {notices.Count} notices for room {Logger.MaskId(roomId)}");
                return notices.ToArray();
            }
            catch (Exception ex)
            {
                Logger.E($"[StudentNoticesDataStore] Failed to get notices for room {Logger.MaskId(roomId)}: {ex.Message}");
                return Array.Empty<Notice>();
            }
        }
    }

    /// <summary>
    /// Sets notices for a specific classroom (legacy support).
    /// </summary>
    /// <param name="roomId">Classroom ID</param>
    /// <param name="newNotices">New notices to set</param>
    public void SetNoticesForRoom(string roomId, Notice[] newNotices)
    {
        // A null or empty roomId, or a null array, returns silently and changes nothing.
        if (string.IsNullOrEmpty(roomId) || newNotices == null)
        {
            return;
        }

        EnsureConnectionOpen();

        lock (LockObject)
        {
            using var transaction = this.ConnectionManager.Connection.BeginTransaction();
            try
            {
                // Clear existing notices for this classroom
                using (var clearCmd = CreateCommand(
                    "DELETE FROM student_notices WHERE classroom_id=@classroom_id"))
                {
                    // Only rows filed under roomId are deleted, but the inserts below use each
                    // notice's own ClassroomId. A notice from another classroom is therefore
                    // upserted under that classroom.
                    clearCmd.Parameters.AddWithValue("@classroom_id", roomId);
                    clearCmd.ExecuteNonQuery();
                }
                Logger.I("[StudentNoticesDataStore] Cleared all notices");

                // Batch upsert new notices
                if (newNotices.Length > 0)
                {
                    // With an empty array only the delete runs, which clears the room.
                    this.BatchUpsertNotices(newNotices.ToList());
                }

                transaction.Commit();
                Logger.I($"[StudentNoticesDataStore] Saved {newNotices.Length} notices for room {Logger.MaskId(roomId)}");
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                Logger.E($"[StudentNoticesDataStore] Failed to save notices for room {Logger.MaskId(roomId)}: {ex.Message}");
                throw;
            }
        }
    }

    /// <summary>
    /// Sets notices for a specific classroom (legacy support with ClassroomNotices wrapper).
    /// </summary>
    /// <param name="roomId">Classroom ID</param>
    /// <param name="notices">Notices wrapper to set</param>
    public void SetNoticesForRoom(string roomId, ClassroomNotices notices)
    {
        if (string.IsNullOrEmpty(roomId) || notices == null)
        {
            return;
        }

        // A null Notices array reaches the other overload and makes it return early, so nothing is
        // cleared or written.
        SetNoticesForRoom(roomId, notices.Notices!);
    }

    /// <summary>
    /// Updates classroom name for all notices in a classroom.
    /// </summary>
    /// <param name="roomId">Classroom ID</param>
    /// <param name="newClassroomName">New classroom name</param>
    public void UpdateClassroomName(string roomId, string newClassroomName)
    {
        if (string.IsNullOrEmpty(roomId) || string.IsNullOrEmpty(newClassroomName))
        {
            return;
        }

        EnsureConnectionOpen();

        lock (LockObject)
        {
            try
            {
                using (var command = CreateCommand(@"
                        UPDATE student_notices
                        SET classroom_name = @classroom_name
                        WHERE classroom_id = @classroom_id
                    "))
                {
                    command.Parameters.AddWithValue("@classroom_id", roomId);
                    command.Parameters.AddWithValue("@classroom_name", newClassroomName);

                    // The count of changed rows is only logged; a room with no notices updates
                    // zero rows without any error.
                    var updated = command.ExecuteNonQuery();
                    Logger.I($"[StudentNoticesDataStore] Updated classroom name for {updated} notices in room {Logger.MaskId(roomId)}");
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[StudentNoticesDataStore] Failed to update classroom name for room {Logger.MaskId(roomId)}: {ex.Message}");
                throw;
            }
        }
    }

    /// <summary>
    /// Writes every notice in a single multi-row INSERT. A notice whose (notice_id, classroom_id)
    /// pair already exists has its other four columns overwritten. Callers must pass a non-empty
    /// list and already hold LockObject and an open transaction.
    /// </summary>
    private void BatchUpsertNotices(List<Notice> notices)
    {
        // Build parameterized query with VALUES clause and named parameters
        var paramBuilder = new StringBuilder();
        int paramIndex = 0;

        foreach (var notice in notices)
        {
            // Builds one placeholder group per notice, separated by commas. For two notices this
            // yields "(@n0, @c0, @cn0, @t0, @co0, @cr0), (@n1, @c1, @cn1, @t1, @co1, @cr1)".
            if (paramIndex > 0) paramBuilder.Append(", ");
            paramBuilder.Append($"(@n{paramIndex}, @c{paramIndex}, @cn{paramIndex}, @t{paramIndex}, @co{paramIndex}, @cr{paramIndex})");
            paramIndex++;
        }

        // excluded refers to the row that was proposed for insertion, so on a conflict the stored
        // row takes the new name, title, content and time.
        var query = $@"
                INSERT INTO {TableName} (notice_id, classroom_id, classroom_name, title, content, created_at)
                VALUES {paramBuilder}
                ON CONFLICT(notice_id, classroom_id) DO UPDATE SET
                    classroom_name = excluded.classroom_name,
                    title = excluded.title,
                    content = excluded.content,
                    created_at = excluded.created_at
            ";

        using var command = CreateCommand(query);

        // Add parameters with named keys
        paramIndex = 0;
        foreach (var notice in notices)
        {
            // The index restarts at 0 and advances in the same foreach order, so each notice's
            // values line up with the placeholders built above.
            command.Parameters.AddWithValue($"@n{paramIndex}", notice.Id.ToString());
            command.Parameters.AddWithValue($"@c{paramIndex}", notice.ClassroomId.ToString());
            // A null string must be sent as DBNull.Value to be stored as NULL, and the readers
            // turn NULL back into null.
            command.Parameters.AddWithValue($"@cn{paramIndex}", notice.ClassroomName ?? (object)DBNull.Value);
            command.Parameters.AddWithValue($"@t{paramIndex}", notice.Title ?? (object)DBNull.Value);
            command.Parameters.AddWithValue($"@co{paramIndex}", notice.Content ?? (object)DBNull.Value);
            // The round-trip "o" format keeps the full DateTime, including its Kind, and it is the
            // text that DateTime.Parse reads back in both readers.
            command.Parameters.AddWithValue($"@cr{paramIndex}", notice.CreatedAt.ToString("o"));
            paramIndex++;
        }

        command.ExecuteNonQuery();
    }
}
