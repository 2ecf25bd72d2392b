/*
 * Declares the receiving side of remote control: raw bytes from a participant come in through
 * HandleDataReceivedAsync, requests surface as ControlRequestReceived, and answers go back per
 * participant identity through grant, deny or SendControlResponseAsync.
 */
using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Control;

public interface IRemoteControlReceiver
{
    event EventHandler<bool>? ControlStatusChanged;
    event EventHandler<RemoteControlRequestData>? ControlRequestReceived;
    bool IsControlled { get; }
    Task InitializeAsync();
    Task StartReceivingAsync();
    Task StopReceivingAsync();
    Task HandleDataReceivedAsync(byte[] data, string participantIdentity);
    Task GrantControlAsync(string participantIdentity);
    Task DenyControlAsync(string participantIdentity);
    Task ReleaseControlAsync();
    Task SendControlResponseAsync(string participantIdentity, bool granted);
}
