/*
 * Tracks the current navigation state under one key of a keyed store, with a stack of earlier
 * states for back navigation. SetCurrentState pushes the outgoing state only when the
 * NavigationState value changes. NavigateBack pops one entry into current without pushing
 * anything, so there is no forward history. Both constructors seed the current key, Home with no
 * data by default.
 */
using ClassControl.Domain.Enums;
using ClassControl.Domain.Models;
using System;
using System.Collections.Generic;

namespace Database.InMemoryStore
{
    public class NavigationStateStore : InMemoryDataStore<NavigationData>
    {
        public Stack<NavigationData> History { get; set; }
        private const string CURRENT_STATE_KEY = "current";

        public NavigationStateStore()
        {
            History = new Stack<NavigationData>();
            var initialState = new NavigationData(NavigationState.Home, null);
            InitializeDefaultState(initialState);
        }

        public NavigationStateStore(NavigationData initialState)
        {
            History = new Stack<NavigationData>();
            InitializeDefaultState(initialState);
        }

        public NavigationData GetCurrentState()
        {
            // The Home fallback applies only once the current key is no longer present, since both
            // constructors set it.
            return GetData(CURRENT_STATE_KEY, 
                new NavigationData(
                    NavigationState.Home,
                    null
                ));
        }

        public void SetCurrentState(NavigationData newState)
        {
            var currentState = GetCurrentState();
            
            // Example: going from Home with one payload to Home with another replaces the data
            // without a history entry; going from Home to a different state pushes Home.
            if (currentState.State != newState.State)
            {
                History.Push(currentState);
            }
            
            SetData(CURRENT_STATE_KEY, newState);
        }

        public bool NavigateBack()
        {
            if (History.Count > 0)
            {
                var previousState = History.Pop();
                SetData(CURRENT_STATE_KEY, previousState);
                return true;
            }
            return false;
        }

        public void ClearHistory()
        {
            // Leaves the current state as it is.
            History.Clear();
        }

        public bool CanNavigateBack()
        {
            return History.Count > 0;
        }

        public virtual bool IsNavigationAllowed(NavigationState fromState, NavigationState toState)
        {
            return true;
        }

        public virtual NavigationState[] GetAllowedNextStates()
        {
            return Enum.GetValues<NavigationState>();
        }

        private void InitializeDefaultState(NavigationData initialState)
        {
            SetData(CURRENT_STATE_KEY, initialState);
        }

        public override string ToString()
        {
            var current = GetCurrentState();
            return $"NavigationStateStore: Current={current}, History={History.Count} items";
        }
    }
}
