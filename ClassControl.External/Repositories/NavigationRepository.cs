/*
 * Wraps a NavigationStateStore with transition checks and a flag that records whether the latest
 * move was a back step. Every forward move asks the store whether the step from the current state
 * to the target is allowed. It then sets the new state, or throws InvalidOperationException and
 * leaves the state unchanged. History and the current state live in the store; only the back flag
 * is held here.
 */
using System;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Models;
using Database.InMemoryStore;

namespace Database.Repositories
{
    public class NavigationRepository : INavigationRepository
    {
        private readonly NavigationStateStore _navigationStore;
        /// <summary>
        /// Set to true only by a successful NavigateBack. Each forward navigation or history reset
        /// clears it, so it always describes the most recent call.
        /// </summary>
        private bool _isLastNavigationBack = false;

        public NavigationRepository(NavigationStateStore navigationStore)
        {
            _navigationStore = navigationStore ?? throw new ArgumentNullException(nameof(navigationStore));
        }

        public bool IsLastNavigationBack => _isLastNavigationBack;

        public void NavigateTo(NavigationState newState)
        {
            // The flag is cleared before the check, so even a rejected forward move leaves it
            // false.
            _isLastNavigationBack = false;

            if (_navigationStore.IsNavigationAllowed(_navigationStore.GetCurrentState().State, newState))
            {
                _navigationStore.SetCurrentState(new NavigationData(newState, null));
            }
            else
            {
                throw new InvalidOperationException($"Navigation from {_navigationStore.GetCurrentState()} to {newState} is not allowed.");
            }
        }

        public void NavigateTo(NavigationState newState, object data)
        {
            _isLastNavigationBack = false;

            if (_navigationStore.IsNavigationAllowed(_navigationStore.GetCurrentState().State, newState))
            {
                _navigationStore.SetCurrentState(new NavigationData(newState, data));
            }
            else
            {
                throw new InvalidOperationException($"Navigation from {_navigationStore.GetCurrentState()} to {newState} is not allowed.");
            }
        }

        public NavigationState GetCurrentState()
        {
            return _navigationStore.GetCurrentState().State;
        }

        public object GetCurrentStateData()
        {
            return _navigationStore.GetCurrentState().Data;
        }

        public bool CanNavigateBack()
        {
            return _navigationStore.CanNavigateBack();
        }

        public void NavigateBack()
        {
            // The flag is raised before the store moves back, so it is already true once the
            // previous state is current.
            _isLastNavigationBack = true;

            if (!_navigationStore.NavigateBack())
            {
                // A failed back move resets the flag before throwing, so callers never see true
                // without a state change.
                _isLastNavigationBack = false;
                throw new InvalidOperationException("Cannot navigate back - no previous state in history.");
            }
        }
        /// <summary>
        /// A null destination means Settings. If the target is already current, only the history is
        /// cleared and the allowed check is skipped, so a state need not permit a move to itself.
        /// </summary>
        public void ClearHistoryAndNavigateTo(NavigationState? destinationState = null)
        {
            _isLastNavigationBack = false;  // Clear back navigation flag  

            var targetState = destinationState ?? NavigationState.Settings;

            if (_navigationStore.GetCurrentState().State == targetState) {
                _navigationStore.ClearHistory();
                return;
            }

            if (_navigationStore.IsNavigationAllowed(_navigationStore.GetCurrentState().State, targetState))
            {
                _navigationStore.SetCurrentState(new NavigationData(targetState, null));
                // History is cleared after the new state is set, so anything the state change adds
                // to history is dropped as well.
                _navigationStore.ClearHistory();
            }
            else
            {
                throw new InvalidOperationException($"Navigation from {_navigationStore.GetCurrentState()} to {targetState} is not allowed.");
            }
        }



    }
}
