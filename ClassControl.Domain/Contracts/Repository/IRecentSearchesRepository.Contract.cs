/*
 * Keeps recent search strings: add one, remove one, clear all, or read them as RecentSearches.
 */
using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Repository;

public interface IRecentSearchesRepository
{
    RecentSearches GetRecentSearches();
    void ClearRecentSearches();
    void AddSearch(string searchItem);
    void RemoveSearch(string searchItem);
}
