/*
 * Holds a single value of T in a public field, with protected accessors for derived stores.
 */
namespace Database.InMemoryStore
{
	public class InMemorySimpleDataStore<T>
	{
		public T? _data;

		public InMemorySimpleDataStore()
		{
		}
		public InMemorySimpleDataStore(T initialData)
		{
			_data = initialData;
		}

		protected void SetData(T data)
		{
			_data = data;
		}

		protected T GetData()
		{
			return _data;
		}

		/// <summary>
		/// Returns defaultValue whenever the field is null.
		/// </summary>
		protected T GetData(T defaultValue)
		{
			return _data ?? defaultValue;
		}

		protected void Clear()
		{
		}
	}
}
