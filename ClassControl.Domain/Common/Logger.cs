using System.Runtime.CompilerServices;

namespace ClassControl.Common
{
    /// <summary>
    /// Static logger used by every part: one line per call, written to the log file given to Init
    /// (and to the debug output), with the caller's member, file and line.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new();
        private static string? _logFilePath;

        /// <summary>
        /// Sets the folder and file name that log lines are written to.
        /// </summary>
        public static void Init(DirectoryInfo logDirectory, string fileName)
        {
            lock (_lock)
            {
                _logFilePath = Path.Combine(logDirectory.FullName, fileName);
            }
        }

        /// <summary>
        /// Creates the log folder given to Init, so that lines can be written from now on.
        /// </summary>
        public static void Initialize()
        {
            lock (_lock)
            {
                if (_logFilePath != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_logFilePath)!);
                }
            }
        }

        public static void I(string message, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
            => Write("I", message, caller, file, line);

        public static void W(string message, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
            => Write("W", message, caller, file, line);

        public static void D(string message, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
            => Write("D", message, caller, file, line);

        public static void E(string message, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
            => Write("E", message, caller, file, line);

        public static void E(Exception ex, string message, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
            => Write("E", $"{message} | {ex.GetType().Name}: {ex.Message}{Environment.NewLine}{ex.StackTrace}", caller, file, line);

        /// <summary>
        /// Masks an id for the log: keeps its first 4 characters.
        /// </summary>
        public static string MaskId(string? id)
        {
            if (string.IsNullOrEmpty(id)) return "(null)";
            return id.Length <= 4 ? new string('*', id.Length) : id[..4] + new string('*', id.Length - 4);
        }

        /// <summary>
        /// Masks a person's or class's name for the log: keeps its first character.
        /// </summary>
        public static string MaskName(string? name)
        {
            if (string.IsNullOrEmpty(name)) return "(null)";
            return name[0] + new string('*', name.Length - 1);
        }

        private static void Write(string level, string message, string caller, string file, int line)
        {
            var text = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{Environment.CurrentManagedThreadId}] {Path.GetFileName(file.Replace('\\', '/'))}:{line} {caller}: {message}";
            System.Diagnostics.Debug.WriteLine(text);
            lock (_lock)
            {
                if (_logFilePath == null) return;
                try
                {
                    File.AppendAllText(_logFilePath, text + Environment.NewLine);
                }
                catch (IOException)
                {
                    // Logging must never break the caller.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
