/*
 * Tracks the current NavigationState with optional data and a back history;
 * ClearHistoryAndNavigateTo takes an optional destination, and IsLastNavigationBack reports
 * whether the last move was back.
 */
using ClassControl.Domain.Enums;

namespace ClassControl.Domain.Contracts.Repository;

public interface INavigationRepository
{
    void NavigateTo(NavigationState newState);
    void NavigateTo(NavigationState newState, object? data);
    NavigationState GetCurrentState();
    object? GetCurrentStateData();
    bool CanNavigateBack();
    void NavigateBack();
    void ClearHistoryAndNavigateTo(NavigationState? destinationState = null);
    bool IsLastNavigationBack { get; }
}
