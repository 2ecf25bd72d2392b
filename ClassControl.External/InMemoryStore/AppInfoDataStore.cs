/*
 * Keeps the discovered app list as one array under a single fixed key, so each SetApps replaces
 * the whole list.
 */
using ClassControl.Domain.Models;
using System;

namespace Database.InMemoryStore
{
    public class AppInfoDataStore : InMemoryDataStore<AppInfo[]>
    {
        private const string APPS_KEY = "discovered_apps";
        public AppInfoDataStore() : base()
        {
        }
        public AppInfo[] GetApps()
        {
            // Yields an empty array, not null, while no list is stored.
            return GetData(APPS_KEY, Array.Empty<AppInfo>());
        }
        public void SetApps(AppInfo[] apps)
        {
            SetData(APPS_KEY, apps);
        }
        public bool HasApps()
        {
            return ContainsKey(APPS_KEY);
        }
        public void ClearApps()
        {
            RemoveData(APPS_KEY);
        }
    }
}
