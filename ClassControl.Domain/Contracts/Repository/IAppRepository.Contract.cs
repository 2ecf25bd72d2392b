/*
 * Stores the discovered AppInfo array, with a presence check and a clear.
 */
using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Repository;

public interface IAppRepository
{
    AppInfo[] GetApps();
    void SetApps(AppInfo[] apps);
    bool HasApps();
    void ClearApps();
}
