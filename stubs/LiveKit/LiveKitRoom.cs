// Stand-in for the LiveKit C# SDK's room (no media server exists here): a room that a participant
// connects to and that hands on the data-stream chunks other participants send.
namespace LiveKit
{
    public class LiveKitRoom
    {
        /// <summary>Raised with the bytes and the sender's identity of each data-stream chunk.</summary>
        public event Action<byte[], string>? StreamDataReceived;

        /// <summary>Hands a received data-stream chunk to the subscribers.</summary>
        public void OnStreamData(byte[] data, string participantIdentity) => StreamDataReceived?.Invoke(data, participantIdentity);
    }
}
