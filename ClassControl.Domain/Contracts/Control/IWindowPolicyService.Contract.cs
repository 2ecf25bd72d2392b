/*
 * Applies window policies to a process or window, disabling minimize, maximize and close by
 * default, and drops the tracking by process id.
 */
namespace ClassControl.Domain.Contracts.Control;

public interface IWindowPolicyService
{
    void ApplyWindowPolicies(
        System.Diagnostics.Process process,
        bool disableMinimize = true,
        bool disableMaximize = true,
        bool disableClose = true,
        nint windowHandle = 0);

    void RemoveWindowPolicyTracking(int processId);
    void RestoreWindowPolicies(nint windowHandle);
}
