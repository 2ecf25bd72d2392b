/*
 * Exposes the recent-search list in a RecentSearchesDataStore through IRecentSearchesRepository.
 * Add, remove and clear pass each search string straight to the store, and reads wrap the store's
 * items in a RecentSearches model.
 */
using Microsoft.Data.Sqlite;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using Database.SQLiteStore;

namespace Database.Repositories
{
    public class RecentSearchesRepository : IRecentSearchesRepository
    {
        private readonly RecentSearchesDataStore _recentSearchesStore;

        public RecentSearchesRepository(RecentSearchesDataStore recentSearchesStore)
        {
            _recentSearchesStore = recentSearchesStore;
        }

        public RecentSearches GetRecentSearches()
        {
            var recentSearches = _recentSearchesStore.GetRecentSearches();
            // A new wrapper is built on each call, around whatever items the store returns.
            return new RecentSearches {
                SearchItems = recentSearches
            };
        }

        public void ClearRecentSearches()
        {
            _recentSearchesStore.ClearRecentSearches();
        }

        public void AddSearch(string searchItem)
        {
            _recentSearchesStore.AddSearch(searchItem);
        }

        public void RemoveSearch(string searchItem)
        {
            _recentSearchesStore.RemoveSearch(searchItem);
        }
    }
}
