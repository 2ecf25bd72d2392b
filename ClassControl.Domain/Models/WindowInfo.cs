using ClassControl.Domain.Enums;
using System;
using System.Drawing;

namespace ClassControl.Domain.Models
{
    /// <summary>
    /// Represents information about a window
    /// </summary>
    public class WindowInfo
    {
        /// <summary>
        /// Gets or sets the window handle
        /// </summary>
        public IntPtr WindowHandle { get; set; }

        /// <summary>
        /// Gets or sets the window title
        /// </summary>
        public string WindowTitle { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the process name that owns this window
        /// </summary>
        public string ProcessName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the process ID that owns this window
        /// </summary>
        public int ProcessId { get; set; }

        /// <summary>
        /// Gets or sets whether this window is currently visible
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets the window type/category
        /// </summary>
        public WindowType WindowType { get; set; }

        /// <summary>
        /// Gets or sets the window state (maximized, minimized, etc.)
        /// </summary>
        public AppState WindowState { get; set; }

        /// <summary>
        /// Gets or sets the window bounds/position
        /// </summary>
        public Rectangle WindowBounds { get; set; }

        /// <summary>
        /// Returns a string representation of the window info
        /// </summary>
        public override string ToString()
        {
            // The empty-string defaults keep null out of the output, so an unset window prints " -
            // (PID: 0)".
            return $"{WindowTitle} - {ProcessName} (PID: {ProcessId})";
        }
    }
}
