/*
 * Implements a keyed store on a ConcurrentDictionary, filling in the storage hooks of
 * BaseDataStore and adding batch and snapshot helpers. Single-key lookups call ValidateKey first,
 * but GetDataForKeys does not. The batch writers go through the base-class SetData and RemoveData
 * rather than touching the dictionary directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Database.InMemoryStore
{
	public class InMemoryDataStore<T> : BaseDataStore<T>
	{
		private readonly ConcurrentDictionary<string, T> _dataStore;

		public InMemoryDataStore()
		{
			_dataStore = new ConcurrentDictionary<string, T>();
		}

		public InMemoryDataStore(IDictionary<string, T> initialData)
		{
			// Copies the given entries, so later changes to the caller's dictionary do not reach
			// the store; null starts it empty.
			_dataStore = new ConcurrentDictionary<string, T>(initialData ?? new Dictionary<string, T>());
		}

		public override T GetData(string key)
		{
			ValidateKey(key);

			if (_dataStore.TryGetValue(key, out T value))
			{
				return value;
			}

			// Use the overload with a default value when a missing key is expected; this one
			// throws.
			throw new KeyNotFoundException($"Key '{key}' not found in data store");
		}

		public override T GetData(string key, T defaultValue)
		{
			ValidateKey(key);

			return _dataStore.TryGetValue(key, out T value) ? value : defaultValue;
		}

		public override bool ContainsKey(string key)
		{
			ValidateKey(key);
			return _dataStore.ContainsKey(key);
		}

		public override string[] GetAllKeys()
		{
			return _dataStore.Keys.ToArray();
		}

		public override int Count => _dataStore.Count;

		protected override void SetDataInternal(string key, T value)
		{
			// The last write for a key wins.
			_dataStore.AddOrUpdate(key, value, (k, oldValue) => value);
		}

		protected override void UpdateDataInternal(string key, T value)
		{
			_dataStore.AddOrUpdate(key, value, (k, oldValue) => value);
		}

		protected override bool RemoveDataInternal(string key)
		{
			return _dataStore.TryRemove(key, out _);
		}

		protected override void ClearInternal()
		{
			_dataStore.Clear();
		}

		public IDictionary<string, T> GetAllData()
		{
			// Returns a shallow snapshot: adding or removing keys on it does not affect the store,
			// but reference-type values are shared.
			return new Dictionary<string, T>(_dataStore);
		}

		public IDictionary<string, T> GetDataForKeys(IEnumerable<string> keys)
		{
			if (keys == null) throw new ArgumentNullException(nameof(keys));

			var result = new Dictionary<string, T>();
			foreach (var key in keys)
			{
				// Keys with no entry are skipped, so the result can hold fewer keys than were
				// asked for.
				if (_dataStore.TryGetValue(key, out T value))
				{
					result[key] = value;
				}
			}
			return result;
		}

		public void SetBatchData(IDictionary<string, T> data)
		{
			if (data == null) throw new ArgumentNullException(nameof(data));

			// Not atomic: if a later item fails, earlier items stay written.
			foreach (var item in data)
			{
				SetData(item.Key, item.Value);
			}
		}

		public int RemoveBatchData(IEnumerable<string> keys)
		{
			if (keys == null) throw new ArgumentNullException(nameof(keys));

			int removedCount = 0;
			foreach (var key in keys)
			{
				if (RemoveData(key))
				{
					removedCount++;
				}
			}
			return removedCount;
		}

		public override string ToString()
		{
			return $"InMemoryDataStore<{typeof(T).Name}>: Count = {Count}";
		}
	}
}
