using Avalonia.Controls;
using DrameTo.Views;
using Gst;
using GLib;
using Gst.Video;
using NLog;
using System;

namespace DrameTo.LiveView
{
    /// <summary>
    /// Wraps one GStreamer pipeline (rtspsrc, depay, parse, decode, watchdog, queue, convert, d3d11
    /// sink) for a single camera stream. The pipeline is built once and reused until
    /// DestroyPipeline clears it.
    /// </summary>
    internal class RTSPGStreamerClient
    {
        /// <summary>
        /// The RTSP pipeline
        /// </summary>
        private Pipeline pipeline;

        /// <summary>
        /// Current state of the RTSP client
        /// </summary>
        public RTSPClientStates ClientState { get; private set; }

        /// <summary>
        /// RTSP pipeline type allowed in this client  
        /// </summary>
        public RTSPPipelineType PipelineType { get; private set; }

        /// <summary>
        /// Gstreamer pipeline elements
        /// </summary>
        private Element rtspSrc, watchdog, depay, parse, decode, videoSink;

        /// <summary>
        /// Video queue and converter
        /// </summary>
        private Element videoconvert0, videoqueue0;

        /// <summary>
        /// Window handle for the video sink
        /// </summary>
        private nint windowHandle = IntPtr.Zero;

        private readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The pipeline type is fixed for the life of the client, so a change of codec needs a new
        /// client or a rebuilt pipeline.
        /// </summary>
        public RTSPGStreamerClient(RTSPPipelineType pipelineType)
        {
            ClientState = RTSPClientStates.Disconnected;
            PipelineType = pipelineType;
        }

        /// <summary>
        /// Called to connect to the RTSP stream
        /// </summary>
        /// <param name="ip">Ip address</param>
        /// <param name="port">Port</param>
        /// <param name="user">Username</param>
        /// <param name="password">Password</param>
        /// <param name="streamID">Stream ID</param>
        /// <param name="windowHandle">Window handle of the video sink</param>
        public async void Connect(string ip, ushort port, string user, string password, int streamID, IntPtr windowHandle)
        {
            try
            {
                // The URI and window handle are taken only on the first call. Later calls reuse
                // the existing pipeline and ignore new address, credentials or handle until
                // DestroyPipeline runs.
                if (pipeline == null)
                {
                    string rtspURI = $"rtsp://{Uri.EscapeDataString(user)}:{Uri.EscapeDataString(password)}@{ip}:{port}/snl/live/1/{streamID}";
                    this.windowHandle = windowHandle;

                    BuildPipeline(rtspURI);
                }

                // BuildPipeline leaves the pipeline null when an element cannot be made, so this
                // check stops a play attempt on a failed build.
                if (pipeline != null)
                {
                    // The state stays Connecting until a Progress "open" Complete message is seen
                    // in HandlePipelineMessage.
                    ClientState = RTSPClientStates.Connecting;
                    pipeline.SetState(State.Playing);
                }
            }
            catch (GException ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(GetParentWindow(), ex.Message, string.Empty, MessageBox.MessageBoxButtons.Ok);
            }
        }

        /// <summary>
        /// Call to reconnect to the RTSP stream
        /// </summary>
        public async void Reconnect()
        {
            try
            {
                // Reconnect only restarts an existing pipeline. If Connect never built one, this
                // does nothing and the state is not changed.
                if (pipeline != null)
                {
                    ClientState = RTSPClientStates.Connecting;
                    pipeline.SetState(State.Playing);
                }
            }
            catch (GException ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(GetParentWindow(), ex.Message, string.Empty, MessageBox.MessageBoxButtons.Ok);
            }
        }

        /// <summary>
        /// Call to disconnect from the RTSP stream
        /// </summary>
        public void Disconnect()
        {
            log.Debug("Disconnecting client");

            if (pipeline != null)
            {
                // Going to Null releases the network and sink resources, but the pipeline object
                // is kept so Reconnect can play it again.
                pipeline.SetState(State.Null);
                ClientState = RTSPClientStates.Disconnected;
            }
        }

        /// <summary>
        /// Will destroy the pipeline object when called.
        /// </summary>
        public void DestroyPipeline() 
        {
            // The reference is dropped without first setting the state to Null, so callers should
            // call Disconnect before this.
            if (pipeline != null)
                pipeline = null;

        }

        /// <summary>
        /// Update the current state of the RTSP client
        /// </summary>
        public async void UpdateConnectionStatus()
        {
            try
            {
                if (pipeline != null)
                {
                    // The using block disposes the polled message once it has been handled.
                    using (Message msg = pipeline.Bus.Poll(MessageType.Any, 0))
                    {
                        if (msg != null)
                        {
                            HandlePipelineMessage(msg);
                        }
                    }
                }
            }
            catch (GException ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(App.WindowManager.MainView, ex.Message, "Live Stream Exception", MessageBox.MessageBoxButtons.Ok);
            }
        }

        #region Private Methods

        /// <summary>
        /// Get the main window to async display a message box
        /// </summary>
        /// <returns>Main or login window</returns>
        private static Window GetParentWindow()
        {
            // Errors are shown over the main view when it exists, otherwise over the login window.
            // With neither open this throws.
            Window parentWindow = App.WindowManager.MainView;
            if (parentWindow == null)
            {
                parentWindow = App.WindowManager.LoginWindow
                    ?? throw new InvalidOperationException("No window available for live stream error message.");
            }
            return parentWindow;
        }

        /// <summary>
        /// If the element failed to create write to the log file.
        /// </summary>
        /// <param name="elementName">Name of the element we are logging</param>
        /// <param name="elem">Reference to the gstreamer element</param>
        private void LogFailedElementCreate(string elementName, Element elem)
        {
            if (elem == null)
            {
                log.Info($"Failed to create: {elementName}"); ;
            }
        }

        /// <summary>
        /// Create the gstreamer pipeline
        /// </summary>
        /// <param name="rtspURI">RTSP stream</param>
        private void BuildPipeline(string rtspURI)
        {
            log.Info("Building pipeline");

            // Video decoding elements
            rtspSrc = ElementFactory.Make("rtspsrc", "Source");

            // Decoding pipeline
            if (PipelineType == RTSPPipelineType.H264)
            {
                log.Info("Building H264 decoding pipeline");
                BuildH264MidPipeline();
            }
            else if (PipelineType == RTSPPipelineType.H265)
            {
                log.Info("Building H265 decoding pipeline");
                BuildH265MidPipeline();
            }
            else if (PipelineType == RTSPPipelineType.MJPEG)
            {
                log.Info("Building MJPEG decoding pipeline");
                BuildMJPEGMidPipeline();
            }
            else
            {
                log.Error($"Unsupported pipeline type: {PipelineType}");
                return;
            }

            // Create a watchdog element
            watchdog = ElementFactory.Make("watchdog", "Watchdog");

            // Video sink
            videoqueue0 = ElementFactory.Make("queue", "videoqueue0");
            // Leaky 2 drops the oldest buffers when full, so a stalled sink shows the newest
            // frames rather than a backlog.
            videoqueue0?["leaky"] = 2;
            // 100000000 ns is 100 ms. With zero buffer and byte limits, time is the only cap on
            // the queue.
            videoqueue0?["max-size-time"] = 100000000UL;
            videoqueue0?["max-size-buffers"] = 0;
            videoqueue0?["max-size-bytes"] = 0;
            videoconvert0 = ElementFactory.Make("videoconvert", "videoconvert0");
            videoSink = ElementFactory.Make("d3d11videosink", "d3d11videosink");
            // With sync off, frames are drawn on arrival without clock pacing. With async off, the
            // sink does not hold back the state change waiting for preroll.
            videoSink?["sync"] = false;
            videoSink?["async"] = false;

            // Validate the pipeline elements were created correctly
            if (rtspSrc == null || watchdog == null || depay == null || parse == null ||
                decode == null || videoqueue0 == null || videoconvert0 == null || videoSink == null)
            {
                log.Error("Failed to create all pipeline elements");
                LogFailedElementCreate(nameof(rtspSrc), rtspSrc);
                LogFailedElementCreate(nameof(watchdog), watchdog);
                LogFailedElementCreate(nameof(depay), depay);
                LogFailedElementCreate(nameof(parse), parse);
                LogFailedElementCreate(nameof(decode), decode);
                LogFailedElementCreate(nameof(videoqueue0), videoqueue0);
                LogFailedElementCreate(nameof(videoconvert0), videoconvert0);
                LogFailedElementCreate(nameof(videoSink), videoSink);
                return;
            }

            //Setup video elements
            rtspSrc["location"] = rtspURI;
            // Zero latency keeps no jitter buffer delay, which favors live view over smooth
            // playback.
            rtspSrc["latency"] = 0;
            rtspSrc["udp-reconnect"] = true;
            // The watchdog posts an error when no buffer passes within 5000 ms.
            // HandlePipelineMessage treats that error as a disconnect.
            watchdog["timeout"] = 5000;

            // Setup pipeline
            pipeline = new Pipeline("rtspPipeline");
            pipeline.Add(rtspSrc, depay, parse, decode, watchdog, videoqueue0, videoconvert0, videoSink);
            // rtspsrc is not linked here because its source pad only appears at runtime.
            // OnRSTPSrcPadAdded links it to depay.
            if (!Element.Link(depay, parse, decode, watchdog))
            {
                log.Error("Failed to link start of video pipeline");
                return;
            }
            if (!Element.Link(videoqueue0, videoconvert0, videoSink))
            {
                log.Error("Failed to link end of video pipeline");
                return;
            }
            if (!watchdog.Link(videoqueue0))
            {
                log.Error("Failed to link middle of pipeline");
                return;
            }

            // Setup callbacks
            rtspSrc.Connect("pad-added", OnRSTPSrcPadAdded);
            // Sync emission is needed so Bus_SyncMessage runs on the streaming thread and sets the
            // window handle before the sink makes its own window.
            pipeline.Bus.EnableSyncMessageEmission();
            pipeline.Bus.AddSignalWatch();
            pipeline.Bus.SyncMessage += Bus_SyncMessage;

            // Start
            pipeline.SetState(State.Ready);
            log.Info("Pipeline complete");
        }

        /// <summary>
        /// Provide decode elements for an H264 stream
        /// </summary>
        private void BuildH264MidPipeline()
        {
            depay = ElementFactory.Make("rtph264depay", "Depay");
            parse = ElementFactory.Make("h264parse", "Parse");
            decode = ElementFactory.Make("avdec_h264", "Decode");
        }

        /// <summary>
        /// Provide decode elements for an H265 stream
        /// </summary>
        private void BuildH265MidPipeline()
        {
            depay = ElementFactory.Make("rtph265depay", "Depay");
            parse = ElementFactory.Make("h265parse", "Parse");
            decode = ElementFactory.Make("avdec_h265", "Decode");
        }

        /// <summary>
        /// Provide decoding elements for an MJPEG stream
        /// </summary>
        private void BuildMJPEGMidPipeline()
        {
            depay = ElementFactory.Make("rtpjpegdepay", "Depay");
            // The identity element passes JPEG data through unchanged, so the same depay, parse,
            // decode link works for every codec.
            parse = ElementFactory.Make("identity", "Parse");
            decode = ElementFactory.Make("jpegdec", "Decode");
        }

        /// <summary>
        /// Assign window handle to the video sink
        /// </summary>
        /// <param name="o">Object invoking the message</param>
        /// <param name="args">Sync message arguments</param>
        private void Bus_SyncMessage(object o, SyncMessageArgs args)
        {
            var message = args.Message;
            if (!Gst.Video.Global.IsVideoOverlayPrepareWindowHandleMessage(message))
                return;

            var src = message.Src as Element;
            if (src == null)
                return;

            // Embeds the video in the host window given to Connect, not a separate sink window. A
            // zero handle leaves the choice to the sink.
            new VideoOverlayAdapter(src.Handle).WindowHandle = windowHandle;
        }

        /// <summary>
        /// Link the RTSP stream to the depay element
        /// </summary>
        /// <param name="o">Object making the call</param>
        /// <param name="args">Signal arguments passed in the call</param>
        private void OnRSTPSrcPadAdded(object o, SignalArgs args)
        {
            if (depay == null)
            {
                log.Error("Depay element not initialized.");
                return;
            }

            var depayPad = depay.GetStaticPad("sink");
            if (depayPad == null)
            {
                log.Error("Failed to get depay sink pad.");
                return;
            }

            // rtspsrc may add more than one pad, for example audio. Only the first pad links to
            // depay and later ones are ignored.
            if (depayPad.IsLinked)
            {
                log.Warn("RTSPSrc already linked to depay");
                return;
            }

            if (args.Args.Length == 0 || args.Args[0] is not Pad pad)
            {
                log.Error("RTSPSrc pad-added without a valid pad.");
                return;
            }

            log.Info("Linking RTSPSrc with depay");
            // A non-video pad, or one whose caps do not match this depay, fails here and is only
            // logged.
            if (pad.Link(depayPad) == PadLinkReturn.Ok)
            {
                log.Info("Linked RTSPSrc with depay");
            }
            else
            {
                log.Error("Failed to link RTSPSrc with depay");
            }
        }

        /// <summary>
        /// Handle the bus messages
        /// </summary>
        /// <param name="msg">The message object</param>
        private void HandlePipelineMessage(Message msg)
        {
            switch (msg.Type)
            {
                case MessageType.Error:
                    msg.ParseError(out GException gerr, out string debug);
                    // Watch dog doesnt close the stream correctly. Which leaves the resource open.
                    // This should free the device up as it goes so we can connect again.
                    if (gerr.Message == "Watchdog triggered")
                    {
                        log.Warn("Stream disconnected. Watchdog triggered.");
                        Disconnect();
                    }
                    else
                    {
                        log.Error($"[Error] {gerr.Message}, debug information {debug}.");
                    }
                    break;
                case MessageType.Eos:
                    log.Warn("Stream disconnected. End of stream");
                    Disconnect();
                    break;
                case MessageType.Progress:
                    msg.ParseProgress(out ProgressType type, out string code, out string text);
                    // A Complete progress with the "open" code is the only thing that moves the
                    // state to Connected.
                    if (type == ProgressType.Complete && code == "open")
                    {
                        log.Info("Client connected. Detected via progress message");
                        ClientState = RTSPClientStates.Connected;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
