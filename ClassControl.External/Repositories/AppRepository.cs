/*
 * Exposes the app list held in an AppInfoDataStore through IAppRepository. Every call passes
 * straight through to that shared store and adds no checks, copying or caching of its own.
 */
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using Database.InMemoryStore;

namespace Database.Repositories
{

    public class AppRepository : IAppRepository
    {
        private readonly AppInfoDataStore _appStore;

        public AppRepository(AppInfoDataStore appStore)
        {
            _appStore = appStore;
        }

        public AppInfo[] GetApps() => _appStore.GetApps();

        public void SetApps(AppInfo[] apps) => _appStore.SetApps(apps);

        public bool HasApps() => _appStore.HasApps();

        public void ClearApps() => _appStore.ClearApps();
    }
}
