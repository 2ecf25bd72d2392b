/*
 * Wraps a WebSocket connection: incoming messages arrive both as OnMessageReceived events and
 * through a channel reader, ConnectAsync takes a flag for connecting after a refresh, and sending
 * returns a bool.
 */
using System.Threading.Channels;

namespace ClassControl.Domain.Contracts.Control;

public interface IWebSocketService
{
    event EventHandler<string>? OnMessageReceived;
    event EventHandler? OnConnectionClosed;
    event EventHandler? OnReconnectionFailed;
    ChannelReader<string> MessageReader { get; }
    bool IsConnected { get; }
    Task<WebSocketConnectResponse> ConnectAsync(bool afterRefresh = false);
    Task DisconnectAsync();
    Task<bool> SendMessageAsync(string message);
}
