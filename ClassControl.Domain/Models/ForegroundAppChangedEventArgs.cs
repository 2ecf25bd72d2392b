using System;

namespace ClassControl.Domain.Models
{
    /// <summary>
    /// Provides data for foreground application change events.
    /// Contains information about the current app that gained focus.
    /// </summary>
    public class ForegroundAppChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the information about the application that gained focus.
        /// </summary>
        public ForegroundAppInfo CurrentApp { get; }

        /// <summary>
        /// Creates a new instance of ForegroundAppChangedEventArgs.
        /// </summary>
        /// <param name="currentApp">The application that is now in the foreground.</param>
        public ForegroundAppChangedEventArgs(ForegroundAppInfo currentApp)
        {
            // No null check here; ToString copes with a null app by printing an empty name.
            CurrentApp = currentApp;
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            // For example, a notepad window gives "Foreground changed to 'notepad'".
            return $"Foreground changed to '{CurrentApp?.ProcessName}'";
        }
    }
}
