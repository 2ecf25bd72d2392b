/*
 * Keeps one authenticated WebSocket connection to the server and sends text messages over it. Each
 * received text message goes both to an unbounded channel and to the OnMessageReceived event.
 * ConnectAsync opens the socket with the stored access token and starts a background receive loop;
 * when the handshake returns 401, it refreshes the token once and retries. When the receive loop
 * fails, or the network comes back while the socket is down, AttemptReconnectAsync retries with
 * doubling delays, and _lockObject with _isReconnecting keeps a single retry loop running.
 * DisconnectAsync clears the token, which also stops automatic reconnection.
 */
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Tasks;
using System.Net;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;

namespace ClassControl.Interaction
{
    public class WebSocketService : IWebSocketService
    {
        private readonly IRepository _repository;
        private readonly INetworkControlService _networkControlService;
        private ClientWebSocket _webSocket;
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isConnected;
        private string _serverUrl;
        private string _authToken;

        /// <summary>
        /// With six attempts and a first delay of 1000 ms that doubles each time, the waits are
        /// 1000, 2000, 4000, 8000, 16000 and 32000 ms, about 63 s in all before
        /// OnReconnectionFailed is raised.
        /// </summary>
        private readonly int _maxReconnectAttempts = 6;
        private readonly int _initialReconnectDelay = 1000;
        /// <summary>
        /// This is a field rather than a local so that RefreshAccessToken can set it to the maximum
        /// and so end the loop in AttemptReconnectAsync.
        /// </summary>
        private int _attempts = 0;
        /// <summary>
        /// Read and written under _lockObject; it is true while a reconnection loop runs, so
        /// concurrent triggers return early instead of starting a second loop.
        /// </summary>
        private bool _isReconnecting = false;
        private readonly object _lockObject = new();

        public event EventHandler<string> OnMessageReceived;
        public event EventHandler OnConnectionClosed;
        public event EventHandler OnReconnectionFailed;

        /// <summary>
        /// The channel is unbounded and its writer is never completed here, so TryWrite in the
        /// receive loop never drops a message for lack of room; messages queue up until
        /// MessageReader is read.
        /// </summary>
        public readonly Channel<string> _messageChannel = Channel.CreateUnbounded<string>();
        public bool IsConnected => _isConnected;
        public ChannelReader<string> MessageReader => _messageChannel.Reader;

        public WebSocketService(IRepository repository, INetworkControlService networkControlService)
        {
            _repository = repository;
            _networkControlService = networkControlService;
            _webSocket = new ClientWebSocket();
            _cancellationTokenSource = new CancellationTokenSource();
            _isConnected = false;
            // The socket and token source created here are replaced on every ConnectAsync call.
            _serverUrl = ServerConstants.WebSocketUrl;

            if (_networkControlService != null)
            {
                // Network changes can start a reconnection through this handler; Dispose removes
                // it again.
                _networkControlService.ConnectionStatusChanged += OnNetworkStatusChanged;
            }
        }

        public async Task<WebSocketConnectResponse> ConnectAsync(bool afterRefresh = false)
        {
            try
            {
                // The token is read from the repository on every call, so a token renewed by
                // RefreshAccessToken is the one used on the retry.
                _authToken = _repository.GetUserInfo().AccessToken;
                // A new socket and token source are made for each attempt because a
                // ClientWebSocket can be connected only once; the receive loop of an earlier
                // connection keeps its own captured references.
                _webSocket = new ClientWebSocket();
                _cancellationTokenSource = new CancellationTokenSource();
                _webSocket.Options.SetRequestHeader("Authorization", $"Bearer {_authToken}");
                // This makes the handshake's HTTP status readable through HttpStatusCode in the
                // catch block, where it is used to detect 401.
                _webSocket.Options.CollectHttpResponseDetails = true;

                await _webSocket.ConnectAsync(new Uri(_serverUrl), _cancellationTokenSource.Token);
                
                _isConnected = true;

                lock (_lockObject)
                {
                    _isReconnecting = false;
                }

                // The receive loop runs in the background and its task is discarded; it handles
                // its own errors.
                _ = Task.Run(ReceiveMessagesAsync, _cancellationTokenSource.Token);

                Logger.I("[WebSocketService] connected successfully");

                return new WebSocketConnectResponse(
                    isConnected: true,
                    statusCode: null,
                    isErrorHandled: false
                );
            }
            catch (Exception ex)
            {
                var statusCode = _webSocket!.HttpStatusCode;
                _isConnected = false;

                Logger.E($"[WebSocketService] connection failed: {ex.Message} {statusCode}");
                      
                // For example, a first call that gets 401 refreshes the token and calls
                // ConnectAsync(true). If that call also gets 401, afterRefresh is true, so no
                // second refresh is made and the failure is returned: there is at most one retry.
                bool isRefreshToken = !afterRefresh && statusCode == System.Net.HttpStatusCode.Unauthorized;
                if (isRefreshToken)
                {
                    //토큰이 만료되어 리프레쉬 토큰 요청후 다시 연결
                    isRefreshToken = await RefreshAccessToken();
                }

                if (isRefreshToken)
                {
                    Logger.E("[WebSocketService] RefreshToken success at one more time");
                    return await ConnectAsync(true);
                }

                return new WebSocketConnectResponse(
                    isConnected: false, 
                    statusCode: statusCode,
                    isErrorHandled: false
                );
            }
        }

        public async Task DisconnectAsync()
        {
            try
            {
                _isConnected = false;
                _authToken = null;
                // Cancelling first ends the receive loop's pending ReceiveAsync, and its catch
                // sees the cancellation and skips reconnecting. Clearing _authToken also makes
                // AttemptReconnectAsync return at once.
                _cancellationTokenSource?.Cancel();

                if (_webSocket != null && _webSocket.State == WebSocketState.Open)
                {
                    await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing", CancellationToken.None);
                }

                _webSocket?.Dispose();
                _webSocket = null;
            }
            catch (Exception ex)
            {
                Logger.E("[WebSocketService] disconnection error: " + ex.Message);
            }
        }

        public async Task<bool> SendMessageAsync(string message)
        {
            // DisconnectAsync clears _isConnected before nulling _webSocket, so this check
            // short-circuits before State is read on a null socket.
            if (!_isConnected || _webSocket.State != WebSocketState.Open)
            {
                Logger.W("[WebSocketService] is not connected");
                return false;
            }

            try
            {
                Logger.I("[WebSocketService] Send Message " + message);
                var messageBuffer = Encoding.UTF8.GetBytes(message);
                // The whole message goes as one final text frame; DisconnectAsync cancels a send
                // still in progress through the shared token source.
                await _webSocket.SendAsync(new ArraySegment<byte>(messageBuffer), WebSocketMessageType.Text, true, _cancellationTokenSource.Token);

                return true;
            }
            catch (Exception ex)
            {
                Logger.E("[WebSocketService] send message failed: " + ex.Message);
                return false;
            }
        }

        private async Task ReceiveMessagesAsync()
        {
            var buffer = new byte[4096];
            // Local copies tie this loop to the connection that started it, even after
            // ConnectAsync replaces the fields for a newer socket.
            var webSocket = _webSocket;
            var cancellationTokenSource = _cancellationTokenSource;
            using var messageStream = new MemoryStream();

            try
            {
                while (_isConnected && webSocket.State == WebSocketState.Open)
                {
                    var result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), cancellationTokenSource.Token);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        _isConnected = false;
                        OnConnectionClosed?.Invoke(this, EventArgs.Empty);
                        break;
                    }

                    // A message may arrive in several 4096-byte fragments; they collect in the
                    // stream until EndOfMessage is set.
                    messageStream.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;

                    // GetBuffer returns the whole internal array, which can be longer than the
                    // data, so Length limits the decode; SetLength(0) then empties the stream for
                    // the next message.
                    var message = Encoding.UTF8.GetString(messageStream.GetBuffer(), 0, (int)messageStream.Length);
                    messageStream.SetLength(0);
                    _messageChannel.Writer.TryWrite(message);
                    Logger.I("[WebSocketService] Message received: " + message);
                    OnMessageReceived?.Invoke(this, message);
                }
            }
            catch (Exception ex)
            {
                // A cancellation from DisconnectAsync or Dispose is taken as an intended shutdown,
                // so no event is raised and no reconnection is started.
                if (!cancellationTokenSource.Token.IsCancellationRequested)
                {
                    Logger.E("[WebSocketService] receive error: " + ex.Message);
                    _isConnected = false;
                    OnConnectionClosed?.Invoke(this, EventArgs.Empty);

                    if (!string.IsNullOrEmpty(_authToken))
                    {
                        _ = AttemptReconnectAsync();
                    }
                }
            }
        }


        private void OnNetworkStatusChanged(object sender, EventArgs e)
        {
            Logger.I($"[WebSocketService] Network status changed - IsConnected: {_networkControlService?.IsConnected}, IsWebSocketConnected: {_isConnected}");
            
            // Attempt to reconnect if network is available but WebSocket is disconnected

            if (_networkControlService != null && _networkControlService.IsConnected && !_isConnected)
            {
                _ = AttemptReconnectAsync();

            }
            else if (_networkControlService != null && !_networkControlService.IsConnected)
            {
                Logger.I($"[WebSocketService] Network connection lost");
            }

            // This runs on every network change. While the socket is closed, SendMessageAsync only
            // logs and returns false, so the status goes out once the socket reconnects.
            sendNetworkChangStatus();
        }
        
        private async Task sendNetworkChangStatus()
        {
            if (_networkControlService == null) return;

            await SendMessageAsync(_networkControlService.getNetworkConnectionTypeEvent());
        }

        private async Task AttemptReconnectAsync()
        {
            lock (_lockObject)
            {
                // The method returns when the socket is already connected, when the user is signed
                // out (no token), or when another loop is already running.
                if (_isConnected || string.IsNullOrEmpty(_authToken) || _isReconnecting)
                {
                    return;
                }
                _isReconnecting = true;
            }

            try
            {
                _attempts = 0;

                while (_attempts < _maxReconnectAttempts)
                {
                    _attempts++;
                    try
                    {
                        // 기존 회차에 따른 대기 시간
                        var reconnectDelay = _initialReconnectDelay * (int)Math.Pow(2, _attempts - 1);

                        Logger.I($"[WebSocketService] Attempting WebSocket reconnection in {reconnectDelay}ms (attempt {_attempts}/{_maxReconnectAttempts})");
                        await Task.Delay(reconnectDelay);

                        // ConnectAsync can itself refresh the token on a 401 before this result is
                        // checked.
                        if ((await ConnectAsync()).IsConnected)
                        {
                            // The current network connection type is reported once the socket is
                            // open again.
                            sendNetworkChangStatus();

                            Logger.I("[WebSocketService] reconnected successfully");
                            break;
                        }
                        else
                        {
                            Logger.E($"[WebSocketService] reconnection attempt {_attempts} failed");

                            if (_attempts >= _maxReconnectAttempts)
                            {
                                Logger.E("[WebSocketService] Maximum reconnection attempts reached. Giving up.");

                                OnReconnectionFailed?.Invoke(this, EventArgs.Empty);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.E($"[WebSocketService] Error during WebSocket reconnection attempt {_attempts}: {ex.Message}");
                    
                        if (_attempts >= _maxReconnectAttempts)
                       {
                            Logger.E("[WebSocketService] Maximum reconnection attempts reached with errors. Giving up.");

                            OnReconnectionFailed?.Invoke(this, EventArgs.Empty);
                        }
                    }

                }
            }
            finally
            {
                lock (_lockObject)
                {
                    _isReconnecting = false;
                }
            }
        }

        /// <summary>
        /// access token 재발급
        /// </summary>
        public async Task<bool> RefreshAccessToken()
        {
            // shared with the HTTP tasks: callers refused the same token wait for one refresh (the refresh token is used up)
            if (await RefreshTokenTask.RenewAsync(_repository, _authToken)) return true;

            bool isDisconnect = string.IsNullOrEmpty(_repository.GetAuthToken()); // the refresh was refused: signed out
            if (isDisconnect)
            {
                Logger.E($"[WebSocketService] error handled set attempts to max to reset");
                // A failed refresh that leaves no stored token sets _attempts to 6. The
                // ConnectAsync call inside the loop then returns not connected, the check on
                // _attempts raises OnReconnectionFailed, and the while condition ends the loop.
                _attempts = _maxReconnectAttempts;
            }
            return false;
        }

        /// <summary>
        /// Unsubscribes from network changes, so no reconnection can start afterwards. It cancels
        /// the token, which makes the receive loop's catch skip reconnecting, and it disposes the
        /// current socket.
        /// </summary>
        public void Dispose()
        {
            if (_networkControlService != null)
            {
                _networkControlService.ConnectionStatusChanged -= OnNetworkStatusChanged;
            }

            _cancellationTokenSource?.Cancel();
            _webSocket?.Dispose();
        }
    }
}
