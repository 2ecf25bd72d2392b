/*
 * Holds LiveKit connection state, server URL and token; the URL and token may be null.
 */
using ClassControl.Domain.Enums.LiveKit;

namespace ClassControl.Domain.Models.LiveKit
{
    public class LiveKitConnection
    {
        public LiveKitState IsConnected;
        public string? Url;
        public string? token;
    }
}
