using ClassControl.Domain.Contracts;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Models;
using Database.InMemoryStore;
using Database.Repositories;
using Microsoft.Extensions.DependencyInjection;

#nullable enable
namespace Database
{
    /// <summary>
    /// Extension methods for registering database services in dependency injection container
    /// </summary>
    public static class DatabaseServiceExtensions
    {

        /// <summary>
        /// Adds repository pattern services to the service collection
        /// </summary>
        /// <param name="services">The service collection</param>
        /// <returns>Updated service collection</returns>
        public static IServiceCollection AddDatabaseRepository(this IServiceCollection services)
        {
            // The factory runs once, on the first resolution of IRepository. Its stores are new
            // objects, distinct from the ones DataStoreManager holds.
            services.AddSingleton<IRepository>(provider =>
            {
                var navigationStore = new NavigationStateStore(new NavigationData(NavigationState.Login, null));
                var windowStateStore = new WindowStateDataStore();
                return new Repository(navigationStore, windowStateStore);
            });

            return services;
        }
    }
}
#nullable restore
