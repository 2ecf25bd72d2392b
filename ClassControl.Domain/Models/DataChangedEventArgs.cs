using ClassControl.Domain.Enums;
using System;

namespace ClassControl.Domain.Models
{
    /// <summary>
    /// Provides data for data model change events.
    /// Contains information about the type of change, affected data, and optional old/new values.
    /// </summary>
    public class DataChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Gets the type of data change that occurred.
        /// </summary>
        public DataChangeType ChangeType { get; }

        /// <summary>
        /// Gets the key/identifier of the changed data.
        /// </summary>
        public String Key { get; }

        /// <summary>
        /// Gets the previous value of the data (for updates and removals).
        /// </summary>
        public T OldValue { get; }

        /// <summary>
        /// Gets the new value of the data (for additions and updates).
        /// </summary>
        public T NewValue { get; }

        /// <summary>
        /// Gets the timestamp when the change occurred.
        /// </summary>
        public DateTime Timestamp { get; }

        /// <summary>
        /// Creates a new instance of DataChangedEventArgs.
        /// </summary>
        /// <param name="changeType">The type of data change that occurred.</param>
        /// <param name="key">The key/identifier of the changed data.</param>
        /// <param name="oldValue">The previous value of the data (for updates and removals).</param>
        /// <param name="newValue">The new value of the data (for additions and updates).</param>
        public DataChangedEventArgs(DataChangeType changeType, string key, T oldValue = default(T), T newValue = default(T))
        {
            ChangeType = changeType;
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
            // The timestamp is taken when the args are built, in UTC, not when the change itself
            // happened.
            Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Creates a DataChangedEventArgs for an addition operation.
        /// </summary>
        /// <param name="key">The key of the added data.</param>
        /// <param name="value">The added value.</param>
        /// <returns>A new DataChangedEventArgs instance for addition.</returns>
        public static DataChangedEventArgs<T> Added(string key, T value)
        {
            // Added leaves OldValue at default and Removed leaves NewValue at default; for a value
            // type T this default cannot be told apart from a real zero.
            return new DataChangedEventArgs<T>(DataChangeType.Added, key, default(T), value);
        }

        /// <summary>
        /// Creates a DataChangedEventArgs for an update operation.
        /// </summary>
        /// <param name="key">The key of the updated data.</param>
        /// <param name="oldValue">The previous value.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns>A new DataChangedEventArgs instance for update.</returns>
        public static DataChangedEventArgs<T> Updated(string key, T oldValue, T newValue)
        {
            return new DataChangedEventArgs<T>(DataChangeType.Updated, key, oldValue, newValue);
        }

        /// <summary>
        /// Creates a DataChangedEventArgs for a removal operation.
        /// </summary>
        /// <param name="key">The key of the removed data.</param>
        /// <param name="value">The removed value.</param>
        /// <returns>A new DataChangedEventArgs instance for removal.</returns>
        public static DataChangedEventArgs<T> Removed(string key, T value)
        {
            // The removed value travels in OldValue, not NewValue.
            return new DataChangedEventArgs<T>(DataChangeType.Removed, key, value, default(T));
        }

        /// <summary>
        /// Creates a DataChangedEventArgs for a clear operation.
        /// </summary>
        /// <returns>A new DataChangedEventArgs instance for clearing all data.</returns>
        public static DataChangedEventArgs<T> Cleared()
        {
            // Clear has no single key, so Key is empty and both values are default; handlers
            // should branch on ChangeType before reading Key.
            return new DataChangedEventArgs<T>(DataChangeType.Cleared, string.Empty);
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            // The timestamp prints in 24-hour form with no zone marker, although it is UTC.
            return $"{ChangeType}: Key='{Key}', OldValue='{OldValue}', NewValue='{NewValue}', Timestamp='{Timestamp:yyyy-MM-dd HH:mm:ss}'";
        }
    }
}
