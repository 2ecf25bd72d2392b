/*
 * Reads and writes a single WindowState value.
 */
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Domain.Contracts.Repository;

public interface IWindowStateRepository
{
    WindowState GetWindowStateData();
    void SetWindowStateData(WindowState windowState);
}
