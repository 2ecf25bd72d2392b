/*
 * Keyed store base that runs each write under one private lock and then raises DataChanged.
 * Subclasses supply the reads and the *Internal write primitives. SetData, UpdateData, RemoveData
 * and Clear check the key, use ContainsKey and GetData to capture the prior value, call the
 * matching primitive, then build an Added, Updated, Removed or Cleared argument for OnDataChanged.
 * This class adds no locking around the abstract reads.
 */
using ClassControl.Domain.Contracts;
using ClassControl.Domain.Models;

namespace Database
{
    /// <summary>
    /// Abstract base class for data store implementations providing common functionality.
    /// </summary>
    public abstract class BaseDataStore<T> : IDataStore<T>
    {
        /// <summary>
        /// Shared by all four public writers, so the existence check, the old-value read, the write
        /// and the event form one step. C# lock is reentrant, so a handler that writes back on the
        /// same thread does not deadlock. Writers on other threads wait until every handler
        /// returns.
        /// </summary>
        private readonly object _lockObject = new object();

        protected BaseDataStore()
        {
        }

        public abstract T GetData(string key);
        public abstract T GetData(string key, T defaultValue);
        public abstract bool ContainsKey(string key);
        public abstract string[] GetAllKeys();
        public abstract int Count { get; }
        protected abstract void SetDataInternal(string key, T value);
        protected abstract void UpdateDataInternal(string key, T value);
        protected abstract bool RemoveDataInternal(string key);
        protected abstract void ClearInternal();

        public event EventHandler<DataChangedEventArgs<T>>? DataChanged;

        public virtual void SetData(string key, T value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", nameof(key));

            lock (_lockObject)
            {
                // The existence check picks the event kind. If "a" is absent, the event is
                // Added("a", v). If "a" holds 1 and is set to 2, the event is Updated("a", 1, 2).
                var exists = ContainsKey(key);
                var old = exists ? GetData(key) : default;
                SetDataInternal(key, value);

                // Notify listeners of data change
                var args = exists
                ? DataChangedEventArgs<T>.Updated(key, old, value)
                : DataChangedEventArgs<T>.Added(key, value);

                OnDataChanged(args);
            }
        }

        public virtual void UpdateData(string key, Func<T, T> updateFunc)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", nameof(key));

            if (updateFunc == null)
                throw new ArgumentNullException(nameof(updateFunc));

            lock (_lockObject)
            {
                // Unlike SetData, a missing key throws here instead of adding it.
                if (!ContainsKey(key))
                    throw new KeyNotFoundException($"Key '{key}' not found in data store");

                var oldValue = GetData(key);
                // updateFunc runs inside the lock. If it throws, nothing is stored and no event is
                // raised.
                var newValue = updateFunc(oldValue);
                UpdateDataInternal(key, newValue);

                // Notify listeners of data change
                var args = DataChangedEventArgs<T>.Updated(key, oldValue, newValue);
                OnDataChanged(args);
            }
        }

        public virtual bool RemoveData(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", nameof(key));

            lock (_lockObject)
            {
                if (!ContainsKey(key))
                    return false;

                // The value is read before removal so the Removed event can still carry it.
                var oldValue = GetData(key);
                var result = RemoveDataInternal(key);
                // An event is raised only when the subclass reports a real removal.
                if (result)
                {
                    // Notify listeners of data change
                    var args = DataChangedEventArgs<T>.Removed(key, oldValue);
                    OnDataChanged(args);
                }

                return result;
            }
        }

        public virtual void Clear()
        {
            lock (_lockObject)
            {
                // Cleared is raised even when the store was already empty.
                ClearInternal();

                // Notify listeners of data change
                var args = DataChangedEventArgs<T>.Cleared();
                OnDataChanged(args);
            }
        }

        /// <summary>
        /// Protected method to raise the DataChanged event
        /// </summary>
        /// <param name="e">Event arguments containing change information</param>
        protected virtual void OnDataChanged(DataChangedEventArgs<T> e)
        {
            // With no subscribers this does nothing.
            DataChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Validates key parameter
        /// </summary>
        /// <param name="key">Key to validate</param>
        /// <param name="parameterName">Parameter name for exception</param>
        protected static void ValidateKey(string key, string parameterName = "key")
        {
            // Applies the same key rule as the public writers, for subclass members that take
            // keys.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", parameterName);
        }
    }
}
