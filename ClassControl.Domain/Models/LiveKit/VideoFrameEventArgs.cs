namespace ClassControl.Domain.Models.LiveKit
{
    /// <summary>
    /// One received video frame in I420 layout; the plane buffers are pooled and returned by the receiver.
    /// </summary>
    public class VideoFrameEventArgs : EventArgs
    {
        public byte[] YPlane { get; set; } = Array.Empty<byte>();
        public byte[] UPlane { get; set; } = Array.Empty<byte>();
        public byte[] VPlane { get; set; } = Array.Empty<byte>();
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
