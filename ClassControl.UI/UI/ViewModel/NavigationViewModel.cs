/*
 * Exposes navigation state kept by the repository. CurrentState and CanNavigateBack are read live
 * from it, and the navigation methods forward to it while logging and swallowing exceptions. The
 * view model changes no state itself. After a repository change, the NavigationState callback
 * registered in the constructor raises property notifications and NavigationStateChanged, which
 * carries the new state and whether the repository flags the last move as a back navigation.
 * Dispose removes the callback by the key passed in.
 */
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Models;
using ClassControl.Provider;
using System;
using System.ComponentModel;

namespace ClassControl.UI.ViewModel;

/// <summary>
/// 네비게이션 상태 변경 이벤트 인자
/// </summary>
public class NavigationStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// The state reached, taken from the value in the repository change.
    /// </summary>
    public NavigationState NewState { get; }
    /// <summary>
    /// True when the repository marked the move as a back navigation, which lets listeners tell a
    /// back move from a forward one.
    /// </summary>
    public bool IsBackNavigation { get; }

    public NavigationStateChangedEventArgs(NavigationState newState, bool isBackNavigation = false)
    {
        NewState = newState;
        IsBackNavigation = isBackNavigation;
    }
}

/// <summary>
/// 네비게이션 상태를 관리하는 ViewModel (Repository 사용)
/// </summary>
public class NavigationViewModel : INotifyPropertyChanged, IDisposable
{
    private readonly IRepository _repository;
    private readonly string _key;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// 네비게이션 상태 변경 이벤트
    /// </summary>
    public event EventHandler<NavigationStateChangedEventArgs>? NavigationStateChanged;

    private string? _callbackId = null;

    /// <summary>
    /// 현재 네비게이션 상태
    /// </summary>
    public NavigationState CurrentState => _repository.GetCurrentState();

    /// <summary>
    /// 뒤로가기 가능 여부
    /// </summary>
    public bool CanNavigateBack => _repository.CanNavigateBack();

    /// <summary>
    /// 현재 상태 표시용 문자열
    /// </summary>
    public string CurrentStateDisplay => $"Current: {CurrentState}";

    public NavigationViewModel(string key)
    {
        // The callback is registered in the constructor, so state changes reach
        // OnNavigationStateChanged from construction on.
        _repository = ServiceProvider.Repository;
        _key = key;

        // Repository Callback 등록
        _callbackId = _repository.AddCallback(key, RepositoryCallbackType.NavigationState, OnNavigationStateChanged);

        Logger.I("NavigationViewModel initialized");
    }

    /// <summary>
    /// 지정된 상태로 네비게이션
    /// </summary>
    /// <param name="newState">이동할 상태</param>
    public void NavigateTo(NavigationState newState)
    {
        try
        {
            // The previous state is read before the move only to log the transition.
            var previousState = _repository.GetCurrentState();
            _repository.NavigateTo(newState);
            Logger.I($"Navigated from {previousState} to {newState}");
        }
        catch (Exception ex)
        {
            Logger.E("Navigation failed: " + ex.Message);
        }
    }

    /// <summary>
    /// 이전 상태로 뒤로가기
    /// </summary>
    public void NavigateBack()
    {
        try
        {
            // Checked first, so an empty history logs a warning instead of calling NavigateBack on
            // the repository.
            if (_repository.CanNavigateBack())
            {
                _repository.NavigateBack();
                Logger.I("Navigated back successfully");
            }
            else
            {
                Logger.W("Cannot navigate back - no previous state");
            }
        }
        catch (Exception ex)
        {
            Logger.E("Navigate back failed: " + ex.Message);
        }
    }

    /// <summary>
    /// 히스토리를 지우고 지정된 상태로 이동
    /// </summary>
    public void ClearHistoryAndNavigateTo(NavigationState? destinationState = null)
    {
        try
        {
            _repository.ClearHistoryAndNavigateTo(destinationState);
            // A null destination is logged as Login; what the repository does with null is decided
            // there.
            Logger.I($"Navigation history cleared and navigated to {destinationState ?? NavigationState.Login}");
        }
        catch (Exception ex)
        {
            Logger.E("Clear history failed: " + ex.Message);
        }
    }

    /// <summary>
    /// 이동 가능한 상태들 반환 (전체 상태)
    /// </summary>
    /// <returns>이동 가능한 상태 배열</returns>
    public NavigationState[] GetAllowedNextStates()
    {
        try
        {
            // Returns every enum value, not filtered by the current state; the empty array is
            // returned only if enumeration throws.
            return Enum.GetValues<NavigationState>();
        }
        catch (Exception ex)
        {
            Logger.E("Get allowed states failed: " + ex.Message);
            return new NavigationState[0];
        }
    }

    /// <summary>
    /// Repository의 네비게이션 상태 변경 이벤트 처리
    /// </summary>
    private void OnNavigationStateChanged(DataChangedEventArgs<object> e)
    {
        // 프로퍼티 변경 알림
        OnPropertyChanged(nameof(CurrentState));
        // All three properties are raised on any callback, whatever its change type, since each
        // one reads the repository live.
        OnPropertyChanged(nameof(CurrentStateDisplay));
        OnPropertyChanged(nameof(CanNavigateBack));

        Logger.I($"Navigation state changed: {e.ChangeType} - {e.Key} = {e.NewValue}");

        try
        {
            // The event is raised only when the new value is a NavigationState; other payloads,
            // including null, stop after the notifications.
            if (e.NewValue is NavigationState newState)
            {
                // 상태 변경 이벤트 발생
                NavigationStateChanged?.Invoke(this, new NavigationStateChangedEventArgs(newState, _repository.IsLastNavigationBack));
            }
        }
        catch (Exception ex)
        {
            Logger.E($"Error updating sidebar: {ex.Message}");
        }
    }

    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void Dispose()
    {
        if (!string.IsNullOrEmpty(_key))
        {
            // Removes the registration by the key given at construction; an empty key skips
            // removal.
            _repository.RemoveCallback(_key);
            _callbackId = null;
        }
    }

    public override string ToString()
    {
        return $"NavigationViewModel: {CurrentState}";
    }
}
