using ClassControl.Common;
using ClassControl.Common.Toast;
using ClassControl.CommonUtils.Helpers;
using ClassControl.Domain.Contracts.Control;

namespace ClassControl.CommonUtils.Toast;

/// <summary>
/// 비즈니스 계층이 요청한 토스트(스낵바)를 리소스 키의 문자열로 UI 스레드에서 띄웁니다.
/// </summary>
public class ToastService : IToastService
{
    public void ShowToast(string resourceKey)
    {
        var message = ResourceHelper.GetString(resourceKey);
        if (string.IsNullOrEmpty(message))
        {
            Logger.W($"[ToastService] No text for resource key '{resourceKey}'");
            return;
        }

        var dispatcherQueue = App.MainWindowRef?.DispatcherQueue;
        if (dispatcherQueue == null || !dispatcherQueue.TryEnqueue(() => ToastHelper.ShowToast(message)))
        {
            Logger.W($"[ToastService] Could not show toast '{resourceKey}': no UI thread");
        }
    }
}
