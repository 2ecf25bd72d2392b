using ClassControl.Domain.Contracts.Application;
using ClassControl.Common;
using System;

namespace ClassControl.Business.Service
{
    /// <summary>
    /// Countdown timer service that counts down for a specified time period
    /// </summary>
    public class CountdownTimerService : TimerService, ICountdownTimerService
    {
        #region Private Variables

        private readonly int _instanceId;
        private static int _instanceCounter = 0;

        private TimeSpan _duration;
        private TimeSpan _updateInterval;
        private TimeSpan _timeRemaining;

        /// <summary>
        /// Initial elapsed time set during Initialize() (server/local UTC diff, kept separate from _stopwatch to prevent double-count).
        /// </summary>
        private TimeSpan _initialElapsed;
        private System.Diagnostics.Stopwatch _stopwatch;

        #endregion

        #region Public Parameters

        /// <summary>
        /// Current remaining time
        /// </summary>
        public TimeSpan TimeRemaining => _timeRemaining;

        /// <summary>
        /// Total countdown duration
        /// </summary>
        public TimeSpan TotalDuration => _duration;

        /// <summary>
        /// Get InstanceID
        /// </summary>
        public int InstanceId => _instanceId;

        /// <summary>
        /// Occurs on every countdown update with the remaining time.
        /// </summary>
        public event EventHandler<TimeSpan>? TimerTick;

        /// <summary>
        /// Occurs when timer reaches zero.
        /// </summary>
        public event EventHandler? TimerCompleted;

        /// <summary>
        /// Occurs when timer progress changes (0.0 to 1.0, 0% to 100%).
        /// Progress = (TotalDuration - TimeRemaining) / TotalDuration
        /// </summary>
        public event EventHandler<double>? ProgressChanged;

        // ----- Private Properties -----

        /// <summary>
        /// Total elapsed time = initial elapsed time + time since stopwatch start.
        /// Combined here to compute _timeRemaining, preventing double-count since _initialElapsed is separate from _stopwatch.
        /// </summary>
        private TimeSpan TotalElapsed => _initialElapsed + _stopwatch.Elapsed;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for CountdownTimerService.
        /// Server UTC is used when provided (eliminates client system clock drift); local UTC is used as fallback.
        /// </summary>
        /// <param name="sessionStartTimeUtc">Session start time in UTC (server or local UTC preferred).</param>
        /// <param name="duration">Total countdown duration.</param>
        /// <param name="updateInterval">UI update interval.</param>
        /// <param name="serverUtcNow">Server UTC current time (optional). Pass DateTime.UtcNow from API response.</param>
        public CountdownTimerService(DateTime sessionStartTimeUtc, TimeSpan duration, TimeSpan updateInterval, DateTime? serverUtcNow = null)
            : base()
        {
            _instanceId = System.Threading.Interlocked.Increment(ref _instanceCounter);
            Initialize(sessionStartTimeUtc, duration, updateInterval, serverUtcNow);

            Tick += OnCountdownTick;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize countdown timer parameters.
        /// Server UTC is used when provided.
        /// </summary>
        /// <param name="sessionStartTimeUtc">Session start time in UTC.</param>
        /// <param name="duration">Total countdown duration.</param>
        /// <param name="updateInterval">UI update interval.</param>
        /// <param name="serverUtcNow">Server UTC current time (preferred). Pass DateTime.UtcNow from API response.</param>
        public void Initialize(DateTime sessionStartTimeUtc, TimeSpan duration, TimeSpan updateInterval, DateTime? serverUtcNow = null)
        {
            _duration = duration;
            _updateInterval = updateInterval;

            // Calculate delta between server/local now and session start
            // Prefer server UTC to eliminate client system clock drift
            var nowUtc = serverUtcNow ?? DateTime.UtcNow;
            _initialElapsed = nowUtc - sessionStartTimeUtc;

            // Guard against negative time when session has just started
            if (_initialElapsed < TimeSpan.Zero)
                _initialElapsed = TimeSpan.Zero;

            // Stopwatch starts accumulating from zero (initial elapsed lives separately in _initialElapsed)
            _stopwatch = System.Diagnostics.Stopwatch.StartNew();

            Logger.I($"[CountdownTimerService] Initialized: sessionStart={sessionStartTimeUtc:O}, " +
                     $"serverNow={nowUtc:O}, initialElapsed={_initialElapsed.TotalSeconds:F1}s, " +
                     $"duration={duration.TotalSeconds:F1}s, " +
                     $"timeSource={(serverUtcNow.HasValue ? "Server" : "LocalFallback")}");

            // Calculate initial remaining time
            _timeRemaining = duration > _initialElapsed
                ? duration - _initialElapsed
                : TimeSpan.Zero;
        }

        /// <summary>
        /// Start countdown timer.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }

            _stopwatch.Start();
            Start(_updateInterval);
        }

        /// <summary>
        /// Reset countdown to start.
        /// </summary>
        public void Reset()
        {
            Stop();
            // Zero the initial elapsed (no server correction on reset)
            _initialElapsed = TimeSpan.Zero;
            _stopwatch.Reset();
            _timeRemaining = _duration;
        }

        /// <summary>
        /// Extend countdown by specified minutes.
        /// </summary>
        /// <param name="extensionMinutes">Minutes to extend.</param>
        public void Extend(int extensionMinutes)
        {
            Logger.I($"[CountdownTimerService.Extend] Called with extensionMinutes={extensionMinutes}");
            Logger.I($"[CountdownTimerService.Extend] Old duration={_duration}, Old timeRemaining={_timeRemaining}");

            _duration = _duration.Add(TimeSpan.FromMinutes(extensionMinutes));

            // Calculate current total elapsed time (based on UTC)
            var elapsed = TotalElapsed;

            // New remaining time = new duration - elapsed time
            _timeRemaining = _duration > elapsed
                ? _duration - elapsed
                : TimeSpan.Zero;

            Logger.I($"[CountdownTimerService.Extend] New duration={_duration}, New timeRemaining={_timeRemaining}");

            // Emit progress changed event
            var progress = (_duration.TotalSeconds - _timeRemaining.TotalSeconds) / _duration.TotalSeconds;
            progress = Math.Clamp(progress, 0.0, 1.0);
            TimerTick?.Invoke(this, _timeRemaining);
            ProgressChanged?.Invoke(this, progress);
        }

        /// <summary>
        /// Update countdown with new session information.
        /// When serverUtcNow is provided, switches the time source to server UTC.
        /// </summary>
        /// <param name="newStartTimeUtc">New start time.</param>
        /// <param name="newDurationMinutes">New duration in minutes.</param>
        /// <param name="serverUtcNow">Server UTC current time (optional). Pass when called from an API response (e.g. sync).</param>
        public void Update(DateTime newStartTimeUtc, int newDurationMinutes, DateTime? serverUtcNow = null)
        {
            Logger.I($"[CountdownTimerService.Update] Called with newStartTime={newStartTimeUtc}, newDurationMinutes={newDurationMinutes}");
            Logger.I($"[CountdownTimerService.Update] Old duration={_duration}, new duration={TimeSpan.FromMinutes(newDurationMinutes)}");
            Logger.I($"[CountdownTimerService.Update] Old timeRemaining={_timeRemaining}");

            _duration = TimeSpan.FromMinutes(newDurationMinutes);

            // Re-align initial elapsed to the new start (server UTC preferred, local UTC fallback) and reset stopwatch to prevent UTC drift
            var nowUtc = serverUtcNow ?? DateTime.UtcNow;
            _initialElapsed = nowUtc - newStartTimeUtc;
            if (_initialElapsed < TimeSpan.Zero)
                _initialElapsed = TimeSpan.Zero;
            _stopwatch.Restart();

            // Calculate current total elapsed time (based on UTC)
            var elapsed = TotalElapsed;

            // Recalculate remaining time
            _timeRemaining = _duration > elapsed
                ? _duration - elapsed
                : TimeSpan.Zero;

            Logger.I($"[CountdownTimerService.Update] Elapsed time={elapsed}, New timeRemaining={_timeRemaining}");

            // Emit progress changed event
            var progress = (_duration.TotalSeconds - _timeRemaining.TotalSeconds) / _duration.TotalSeconds;
            progress = Math.Clamp(progress, 0.0, 1.0);
            TimerTick?.Invoke(this, _timeRemaining);
            ProgressChanged?.Invoke(this, progress);
        }

        /// <summary>
        /// Handler for countdown tick event.
        /// </summary>
        private void OnCountdownTick(object? sender, EventArgs e)
        {
            // Calculate total elapsed time (base elapsed + stopwatch)
            var elapsed = TotalElapsed;

            // Calculate remaining time
            _timeRemaining = _duration > elapsed
                ? _duration - elapsed
                : TimeSpan.Zero;

            if (_timeRemaining.TotalSeconds > 0)
            {
                // Calculate and emit progress
                var progress = (_duration.TotalSeconds - _timeRemaining.TotalSeconds) / _duration.TotalSeconds;
                progress = Math.Clamp(progress, 0.0, 1.0);
                TimerTick?.Invoke(this, _timeRemaining);
                ProgressChanged?.Invoke(this, progress);
            }
            else
            {
                // Timer completed
                Stop();
                _timeRemaining = TimeSpan.Zero;
                TimerCompleted?.Invoke(this, EventArgs.Empty);
                ProgressChanged?.Invoke(this, 1.0); // 100% completed
            }
        }

        public override void Dispose()
        {
            Tick -= OnCountdownTick;
            _stopwatch?.Stop();
            base.Dispose();
        }
        #endregion
    }
}
