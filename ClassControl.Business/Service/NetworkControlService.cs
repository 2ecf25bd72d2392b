/*
 * Tracks whether the device has a usable network connection and of what kind, using the Windows
 * NetworkInformation API, and raises ConnectionStatusChanged when either value changes.
 * RefreshConnectionStatus reads the current internet connection profile and writes both
 * properties; it runs in the constructor, on StartMonitoring and on each NetworkStatusChanged
 * notification while monitoring is on. After Dispose both getters report a disconnected state and
 * refreshes stop. getNetworkConnectionTypeEvent combines the connection type with user, classroom
 * and room data from the repository into a serialized StudentActionEvent.
 */
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.DeviceControl;
using System;
using System.Collections.Generic;
using System.Text.Json;
using Windows.Networking.Connectivity;

namespace ClassControl.Business.Service
{
    public class NetworkControlService : INetworkControlService, IDisposable
    {
        private bool _isConnected;
        private string _connectionType;
        private bool _disposed = false;
        private bool _monitoring = false;
        private readonly ILiveKitService _liveKitService;
        private readonly IRepository _repository;

        public bool IsConnected
        {
            get
            {
                if (_disposed) return false;
                return _isConnected;
            }
            private set
            {
                // Raising only on a real change keeps repeated refreshes with the same result
                // silent; a refresh that changes both properties raises the event twice, once per
                // setter.
                if (_isConnected != value)
                {
                    _isConnected = value;
                    OnConnectionStatusChanged();
                }
            }
        }

        public string ConnectionType
        {
            get
            {
                // After disposal this returns an empty string, not "None".
                if (_disposed) return string.Empty;
                return _connectionType;
            }
            private set
            {
                if (_connectionType != value)
                {
                    _connectionType = value;
                    OnConnectionStatusChanged();
                }
            }
        }

        public event EventHandler ConnectionStatusChanged;

        public NetworkControlService(
            ILiveKitService liveKitService,
            IRepository repository)
        {
            _liveKitService = liveKitService;
            _repository = repository;
            // This first refresh runs before any handler can have subscribed, so its change
            // notifications reach nobody; callers read the properties instead.
            RefreshConnectionStatus();
        }

        public void StartMonitoring()
        {
            // The _monitoring flag prevents a second subscription to the static
            // NetworkStatusChanged event, which would run every refresh twice.
            if (_disposed || _monitoring) return;

            try
            {
                NetworkInformation.NetworkStatusChanged += OnNetworkStatusChanged;
                _monitoring = true;
                RefreshConnectionStatus();
                Logger.I("[NetworkControlService] Connection monitoring started");
            }
            catch (Exception e)
            {
                Logger.E("[NetworkControlService] Error starting connection monitoring: " + e.Message);
            }
        }

        public void StopMonitoring()
        {
            if (_disposed) return;

            try
            {
                if (_monitoring)
                {
                    // NetworkStatusChanged is static, so the handler, and through it this
                    // instance, stays referenced until it is removed here.
                    NetworkInformation.NetworkStatusChanged -= OnNetworkStatusChanged;
                    _monitoring = false;
                    Logger.I("[NetworkControlService] Connection monitoring stopped");
                }
            }
            catch (Exception e)
            {
                Logger.E("[NetworkControlService] Error stopping connection monitoring: " + e.Message);
            }
        }

        private void OnNetworkStatusChanged(object sender)
        {
            RefreshConnectionStatus();
        }

        public void RefreshConnectionStatus()
        {
            if (_disposed) return;

            try
            {
                var profile = NetworkInformation.GetInternetConnectionProfile();
                if (profile == null)
                {
                    IsConnected = false;
                    ConnectionType = "None";
                    Logger.I("[NetworkControlService] No internet connection");
                    return;
                }

                var adapter = profile.NetworkAdapter;
                if (adapter == null)
                {
                    IsConnected = false;
                    ConnectionType = "None";
                    Logger.I("[NetworkControlService] No network adapter found");
                    return;
                }

                var type = adapter.IanaInterfaceType;
                // Maps the adapter's IANA interface type: 71 gives "WIFI", 243 gives "MOBILE", and
                // any other value gives "UNKNOWN".
                var connectionType = type switch
                {
                    71 => "WIFI",
                    243 => "MOBILE",
                    _ => "UNKNOWN"
                };

                var connectivityLevel = profile.GetNetworkConnectivityLevel();
                // Local-only access still counts as connected; for example LocalAccess on adapter
                // type 71 yields IsConnected true and type "WIFI", while ConstrainedInternetAccess
                // or None yields false and "None".
                bool connected = connectivityLevel == NetworkConnectivityLevel.InternetAccess ||
                                 connectivityLevel == NetworkConnectivityLevel.LocalAccess;

                IsConnected = connected;
                ConnectionType = connected ? connectionType : "None";
                Logger.I($"[NetworkControlService] Connection Status - IsConnected: {IsConnected}, Type: {ConnectionType}");
            }
            catch (Exception ex)
            {
                Logger.E("[NetworkControlService] Error refreshing connection status: " + ex.Message);
                // Any failure reading the profile leaves the service reporting disconnected,
                // firing the change event if it was connected before.
                IsConnected = false;
                ConnectionType = "None";
            }
        }

        protected virtual void OnConnectionStatusChanged()
        {
            ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            // StopMonitoring runs before _disposed is set because it returns early once the
            // service is disposed and would then leave the static handler subscribed.
            if (_disposed) return;
            StopMonitoring();
            _disposed = true;
        }

        public string getNetworkConnectionTypeEvent()
        {
            try
            {
                var currentUser = _repository.GetCurrentUser();
                string classId = null;

                try
                {
                    var tokenData = _repository.GetLivekitTokenData();
                    classId = tokenData?.ClassroomId;
                }
                catch (Exception ex)
                {
                    Logger.W($"[NetworkControlService] Failed to get classId from LiveKit token data: {ex.Message}");
                    // A failure reading the token data ends the method with an empty string, the
                    // same result as missing user or class data.
                    return string.Empty;
                }

                if (currentUser?.Id == null || string.IsNullOrEmpty(classId))
                {
                    Logger.W("[NetworkControlService] Required data not available for WebSocket message");
                    return string.Empty;
                }

                var roomDetails = _repository.GetRoomById(classId);
                // Missing room details fall back to the literal "XYZ" code and a receiver list
                // holding "teacher"; otherwise the single receiver is the room's CreatedBy value
                // as a string.
                string participationCode = roomDetails?.ParticipationCode ?? "XYZ";
                var receiverIds = new string[] { roomDetails?.CreatedBy.ToString() ?? "teacher" };

                // EventTypeValue reads the property getter, so after disposal it is an empty
                // string; the "None" fallback applies only to null.
                return JsonSerializer.Serialize(new StudentActionEvent()
                {
                    SenderId = currentUser.Id,
                    ClassId = classId,
                    ParticipationCode = participationCode,
                    ReceiverIds = new List<string>(receiverIds),
                    EventTypeKey = "NETWORK",
                    EventTypeValue = ConnectionType ?? "None"
                });
            }
            catch (Exception ex)
            {
                Logger.E($"[NetworkControlService] Error sending network status via WebSocket: {ex.Message}");
            }
            return string.Empty;
        }
    }
}
