/*
 * Creates typed data stores per DatabaseType, with an optional connection string and a support
 * check.
 */
using ClassControl.Domain.Enums;

namespace ClassControl.Domain.Contracts.DataStore;

public interface IDatabaseFactory
{
    IDataStore<T> CreateDataStore<T>(DatabaseType databaseType, string? connectionString = null);
    bool IsSupported(DatabaseType databaseType);
}
