/*
 * Brings back the main window; it takes no target argument.
 */
namespace ClassControl.Domain.Contracts.Control;

public interface IWindowRestoreService
{
    void RestoreMainWindow();
}
