/*
 * Lists windows as WindowInfo: all of them, visible ones, or those filtered by process name or
 * title.
 */
using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Demo;

public interface IWindowEnumerationService
{
    List<WindowInfo> GetAllWindows();
    List<WindowInfo> GetVisibleWindows();
    List<WindowInfo> GetWindowsByProcessName(string processName);
    List<WindowInfo> GetWindowsByTitle(string title);
}
