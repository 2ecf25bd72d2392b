/*
 * Wraps a LiveKit room for screen sharing: join with a URL and token, publish this device's
 * screen, start or stop a participant's screen-share track by id, and leave. Events report video
 * frames, participants joining and leaving, the set of identities at connect time, and changes in
 * screen-share availability; rendering can be paused and received quality set.
 */
namespace ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Models.LiveKit;

public interface ILiveKitService
{
    bool IsLiveKitRoomConnected();
    bool IsLivekitConnectionStarted();
    Task<bool> JoinRoomAsync(string _url, string _token);
    Task<bool> PublishStudentScreen();
    Task ExitLiveKitRoom();
    object? GetImageSource();
    event EventHandler<VideoFrameEventArgs>? VideoFrameReceived;
    event EventHandler<string>? ParticipantConnected;
    event EventHandler<string>? ParticipantDisconnected;
    event EventHandler<HashSet<string>>? RoomConnected;
    event EventHandler<bool>? ScreenShareAvailabilityChanged;
    void GetScreenShareTrackOfParticipant(string id);
    void StopScreenShareTrackOfParticipant(string id);
    void SetReceivedVideoQuality(int quality = 2);
    void SetVideoRenderingPaused(bool isPaused);
    void ReportVideoFrameDisplayed();
    HashSet<string> GetConnectedParticipantIdentities();

    bool isScreenShareTrackAvailable();
    Task SetLocalAttributesAsync(Dictionary<string, string> attributes);
}
