/*
 * Shows a toast whose text is chosen by a resource key.
 */
namespace ClassControl.Domain.Contracts.Control;

public interface IToastService
{
    void ShowToast(string resourceKey);
}
