// Stand-in for the LiveKit C# SDK's room (no media server exists here): a room that a participant
// connects to; no other participant's data-stream chunks arrive.
namespace LiveKit
{
    public class LiveKitRoom
    {
        /// <summary>Raised with the bytes and the sender's identity of each data-stream chunk.</summary>
        public event Action<byte[], string>? StreamDataReceived;

        /// <summary>Whether <see cref="ConnectAsync"/> succeeded and <see cref="Disconnect"/> was not called since.</summary>
        public bool IsConnected { get; private set; }

        /// <summary>Identities of the other participants in the room (none: no media server relays them here).</summary>
        public IReadOnlyCollection<string> RemoteParticipantIdentities { get; } = Array.Empty<string>();

        /// <summary>Joins the room at the server URL with the access token the classroom server granted.</summary>
        public Task ConnectAsync(string url, string token)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out _) || string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("room URL and token expected");
            }
            IsConnected = true;
            return Task.CompletedTask;
        }

        /// <summary>Publishes the local screen as a track; true when the room is connected.</summary>
        public Task<bool> PublishScreenAsync() => Task.FromResult(IsConnected);

        /// <summary>Sets attributes of the local participant (nobody receives them here).</summary>
        public Task SetLocalAttributesAsync(IDictionary<string, string> attributes) => Task.CompletedTask;

        public void Disconnect() => IsConnected = false;
    }
}
