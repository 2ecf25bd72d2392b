using System;
using System.Collections.Generic;

namespace ClassControl.Domain.Models
{
    /// <summary>
    /// Provides data for running applications change events.
    /// Contains information about what process started or stopped and the current state of all running applications.
    /// </summary>
    public class RunningAppsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the type of change that occurred (Added or Removed).
        /// </summary>
        public RunningAppChangeType ChangeType { get; }

        /// <summary>
        /// Gets the information about the affected application.
        /// </summary>
        public RunningAppInfo ChangedApp { get; }

        /// <summary>
        /// Gets the current list of all running applications after the change.
        /// </summary>
        public IReadOnlyList<RunningAppInfo> AllRunningApps { get; }

        /// <summary>
        /// Creates a new instance of RunningAppsChangedEventArgs.
        /// </summary>
        /// <param name="changeType">The type of change that occurred.</param>
        /// <param name="changedApp">The application that was affected by the change.</param>
        /// <param name="allRunningApps">The current list of all running applications.</param>
        public RunningAppsChangedEventArgs(RunningAppChangeType changeType, RunningAppInfo changedApp, IReadOnlyList<RunningAppInfo> allRunningApps)
        {
            ChangeType = changeType;
            ChangedApp = changedApp;
            // The list is kept by reference as passed in and is meant to describe the state after
            // the change.
            AllRunningApps = allRunningApps;
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            // Null-safe for both values; for example, "Running app Added: 'notepad' (Total
            // running: 3)".
            return $"Running app {ChangeType}: '{ChangedApp?.ProcessName}' (Total running: {AllRunningApps?.Count})";
        }
    }
}
