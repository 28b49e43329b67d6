namespace DrameTo.LiveView
{
    /// <summary>
    /// Holds what Connect needs to build the RTSP URI and choose the decode pipeline.
    /// </summary>
    public class RTSPStreamConfiguration
    {
        /// <summary>
        ///     Gets or sets the ip address of the camera.
        /// </summary>
        public string Ip { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the port number of the camera.
        /// </summary>
        public ushort Port { get; set; }

        /// <summary>
        ///     Gets or sets the username for the camera.
        /// </summary>
        public string Uname { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the password for the camera.
        /// </summary>
        public string Pswd { get; set; } = string.Empty;


        /// <summary>
        ///     Gets or sets the pipeline type.
        /// </summary>
        public RTSPPipelineType PipelineType { get; set; }

        /// <summary>
        ///     Gets or sets the stream id.
        /// </summary>
        public int StreamID { get; set; }
    }

    /// <summary>
    /// States of the RTSP client, from Disconnected through Connecting to Connected.
    /// </summary>
    public enum RTSPClientStates
    {
        Disconnected = 0,
        Connecting,
        Connected
    }

    /// <summary>
    /// The codec of the stream, which selects the depay, parse and decode elements.
    /// </summary>
    public enum RTSPPipelineType
    {
        H264,
        H265,
        MJPEG
    }
}
