using ClassControl.Common;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Models.LiveKit;
using LiveKit;

namespace ClassControl.Business.Service
{
    /// <summary>
    /// The class's LiveKit room: joins it with the token the classroom server granted, publishes the
    /// student's screen and follows the screen-share track of the sharing participant.
    /// </summary>
    public class LiveKitService : ILiveKitService
    {
        private readonly object _lock = new();
        private LiveKitRoom? _room;
        private bool _connectionStarted;
        private bool _screenShareTrackAvailable;
        private string? _screenSharerId;

#pragma warning disable CS0067 // raised by remote tracks and participants, which only a media server relays
        public event EventHandler<VideoFrameEventArgs>? VideoFrameReceived;
        public event EventHandler<string>? ParticipantConnected;
        public event EventHandler<string>? ParticipantDisconnected;
#pragma warning restore CS0067
        public event EventHandler<HashSet<string>>? RoomConnected;
        public event EventHandler<bool>? ScreenShareAvailabilityChanged;

        public bool IsLiveKitRoomConnected() => _room?.IsConnected == true;

        public bool IsLivekitConnectionStarted() => _connectionStarted;

        public async Task<bool> JoinRoomAsync(string _url, string _token)
        {
            await ExitLiveKitRoom();
            var room = new LiveKitRoom();
            try
            {
                _connectionStarted = true;
                await room.ConnectAsync(_url, _token);
                lock (_lock) _room = room;
                Logger.I("[LiveKitService] Joined LiveKit room");
                RoomConnected?.Invoke(this, GetConnectedParticipantIdentities());
                return true;
            }
            catch (Exception ex)
            {
                Logger.E(ex, "[LiveKitService] Failed to join LiveKit room");
                _connectionStarted = false;
                return false;
            }
        }

        public async Task<bool> PublishStudentScreen()
        {
            var room = _room;
            if (room == null || !room.IsConnected)
            {
                Logger.W("[LiveKitService] PublishStudentScreen: room not connected");
                return false;
            }
            return await room.PublishScreenAsync();
        }

        public Task ExitLiveKitRoom()
        {
            LiveKitRoom? room;
            lock (_lock)
            {
                room = _room;
                _room = null;
            }
            _connectionStarted = false;
            _screenSharerId = null;
            if (room != null)
            {
                room.Disconnect();
                Logger.I("[LiveKitService] Left LiveKit room");
            }
            SetScreenShareTrackAvailable(false);
            return Task.CompletedTask;
        }

        /// <summary>No video renderer exists without a media server; the view shows its placeholder.</summary>
        public object? GetImageSource() => null;

        public void GetScreenShareTrackOfParticipant(string id)
        {
            _screenSharerId = id;
            Logger.I($"[LiveKitService] Following screen share of {Logger.MaskId(id)}");
            // a track becomes available once the room relays one of this participant
            SetScreenShareTrackAvailable(_room?.RemoteParticipantIdentities.Contains(id) == true);
        }

        public void StopScreenShareTrackOfParticipant(string id)
        {
            _screenSharerId = null;
            SetScreenShareTrackAvailable(false);
        }

        // Video quality, pausing and frame reports act on received video tracks, which need a media server
        public void SetReceivedVideoQuality(int quality = 2)
        {
        }

        public void SetVideoRenderingPaused(bool isPaused)
        {
        }

        public void ReportVideoFrameDisplayed()
        {
        }

        public HashSet<string> GetConnectedParticipantIdentities() =>
            new(_room?.RemoteParticipantIdentities ?? Array.Empty<string>());

        public bool isScreenShareTrackAvailable() => _screenShareTrackAvailable;

        public async Task SetLocalAttributesAsync(Dictionary<string, string> attributes)
        {
            var room = _room;
            if (room == null || !room.IsConnected)
            {
                Logger.W("[LiveKitService] SetLocalAttributesAsync: room not connected");
                return;
            }
            await room.SetLocalAttributesAsync(attributes);
        }

        private void SetScreenShareTrackAvailable(bool available)
        {
            if (_screenShareTrackAvailable == available) return;
            _screenShareTrackAvailable = available;
            ScreenShareAvailabilityChanged?.Invoke(this, available);
        }
    }
}
