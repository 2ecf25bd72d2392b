/*
 * Loads a packaged text asset into OpenSourceLicenseText for binding. The caller must await
 * OpenSourceLicenseTextAsync after construction; until then, and after any load failure, the text
 * is empty. Dispose clears the PropertyChanged subscribers once, so later changes notify no one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Storage;

namespace ClassControl.UI.ViewModel;

/// <summary>
/// 공지사항 다이얼로그를 위한 ViewModel
/// </summary>
public class OpenSourceLicenseViewModel : INotifyPropertyChanged, IDisposable
{
    private bool _disposed = false;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string OpenSourceLicenseText
    {
        get => _openSourceLicenseText;
        set
        {
            // Skips the notification when the text is unchanged, for example a failed load after
            // an earlier failed load.
            if (_openSourceLicenseText != value)
            {
                _openSourceLicenseText = value;
                OnPropertyChanged(nameof(OpenSourceLicenseText));
            }
        }
    }

    private string _openSourceLicenseText = string.Empty;

    public OpenSourceLicenseViewModel()
    {
    }

    /// <summary>
    /// 공지사항 텍스트 비동기 로드
    /// </summary>
    public async Task OpenSourceLicenseTextAsync()
    {
        try
        {
            StorageFile file = await StorageFile.GetFileFromApplicationUriAsync(new Uri("ms-appx:///assets/ClassControlWindow_Announcement.txt"));
            // The setter raises PropertyChanged, so the bound view updates once the file has been
            // read.
            OpenSourceLicenseText = await Windows.Storage.FileIO.ReadTextAsync(file);
        }
        catch (Exception ex)
        {
            Common.Logger.E(ex, "[OpenSourceLicenseViewModel] Failed to load announcement text file");
            // A missing or unreadable asset is logged and leaves the text empty instead of
            // throwing to the caller.
            OpenSourceLicenseText = string.Empty;
        }
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // 이벤트 핸들러 해제
                PropertyChanged = null;
            }
            _disposed = true;
        }
    }
}
