using System;
using Avalonia;
using NLog;
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Threading;
using DrameTo.Views;

namespace DrameTo.LiveView
{
    /// <summary>
    /// Hosts a native child window that GStreamer renders video into; the pipeline needs its
    /// handle.
    /// </summary>
    internal class RTSPControl : NativeControlHost
    {
        private IPlatformHandle?            platformHandle;
        private RTSPGStreamerClient?        client;
        private DispatcherTimer?            statusCheckTimer;
        private RTSPStreamConfiguration?    builtConfiguration;

        private readonly Logger             log = LogManager.GetCurrentClassLogger();

        public RTSPControl()
        {
            // Initializes the stream configuration property
            RtspStreamConfiguration = new RTSPStreamConfiguration();
        }

        static RTSPControl()
        {
            // Connecting the Changed event to the OnStreamConfigurationChanged handler, once for
            // the class: the handler acts on the control whose property changed
            RtspStreamConfigurationProperty.Changed.Subscribe(x =>
                OnStreamConfigurationChanged(x.Sender, x.NewValue.GetValueOrDefault<RTSPStreamConfiguration>()));
        }

        private RTSPStreamConfiguration rtspStreamConfiguration = new();


        public static readonly DirectProperty<RTSPControl, RTSPClientStates> ClientStateProperty =
            AvaloniaProperty.RegisterDirect<RTSPControl, RTSPClientStates>(
                nameof(ClientState),
                o => o.ClientState);

        public RTSPClientStates ClientState => client?.ClientState ?? RTSPClientStates.Disconnected;

        public static readonly DirectProperty<RTSPControl, RTSPStreamConfiguration> RtspStreamConfigurationProperty =
            AvaloniaProperty.RegisterDirect<RTSPControl, RTSPStreamConfiguration>(
                nameof(RtspStreamConfiguration),
                o => o.RtspStreamConfiguration, (o, v) => o.RtspStreamConfiguration = v);


        public RTSPStreamConfiguration RtspStreamConfiguration
        {
            /*
             *  SetAndRaise stores the value and also triggers the PropertyChanged event. We need to use this here because we have to tell Avalonia
             *  that our internal state has changed since we're using the Changed event.
             */
            get => rtspStreamConfiguration;
            set => SetAndRaise(RtspStreamConfigurationProperty, ref rtspStreamConfiguration, value);
        }

        /// <summary>
        /// Does nothing until CreateNativeControlCore has produced a handle; a configuration set
        /// before the control is attached is built there, once the handle exists.
        /// </summary>
        public async void BuildPipeline(RTSPStreamConfiguration streamConfiguration)
        {
            try
            {
                if (platformHandle != null)
                {
                    client = new RTSPGStreamerClient(streamConfiguration.PipelineType);
                    builtConfiguration = streamConfiguration;

                    statusCheckTimer = new(DispatcherPriority.Normal);
                    // The connection state is polled every 100 ms on the UI thread.
                    statusCheckTimer.Interval = new(0, 0, 0, 0, 100);
                    statusCheckTimer.Tick += OnStatusTimerTick;
                    statusCheckTimer.Start();

                    client.Connect(streamConfiguration.Ip, streamConfiguration.Port, streamConfiguration.Uname, streamConfiguration.Pswd, streamConfiguration.StreamID, platformHandle.Handle);
                    
                    // Bindings on ClientState need an explicit notification, since the value is
                    // read from the client and no field change raises one.
                    RaisePropertyChanged(ClientStateProperty, RTSPClientStates.Disconnected, ClientState);
                }
            }
            catch(GLib.GException e)
            {
                log.Error(e.Message);
                await MessageBox.Show(GetParentWindow(), e.Message, string.Empty, MessageBox.MessageBoxButtons.Ok);
            }
        }

        public void KillCamera()
        {
            if (client != null)
            {
                log.Info("Killing camera...");
    
                // Disconnect runs before DestroyPipeline; the timer is then stopped so no tick can
                // reach a client that is gone.
                client.Disconnect();
                client.DestroyPipeline();
                client = null;
            }

            if (statusCheckTimer != null)
            {
                statusCheckTimer.Stop();
                statusCheckTimer.Tick -= OnStatusTimerTick;
                statusCheckTimer = null;
            }
        }

        protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
        {
            platformHandle = base.CreateNativeControlCore(parent);
            // A stream configured before the handle existed, and never built, starts now (the
            // constructor's empty configuration names no camera)
            if (!string.IsNullOrEmpty(RtspStreamConfiguration?.Ip) && builtConfiguration != RtspStreamConfiguration)
                OnStreamConfigurationChanged(this, RtspStreamConfiguration);

            // We must return a valid window handle, otherwise an exception will be thrown
            return platformHandle;
        }

        /// <summary>
        /// Gets a parent window to parent the live view error dialog to; first checks MainWindow, if null then checks LoginWindow.
        /// </summary>
        /// <returns>
        /// A Window object.
        /// </returns>
        static Window GetParentWindow ()
        {
            return (Window?)App.WindowManager.MainView ?? App.WindowManager.LoginWindow ?? throw new InvalidOperationException("No window available for live stream error message.");
        }

        static async void OnStreamConfigurationChanged(AvaloniaObject element, RTSPStreamConfiguration commandValue)
        {
            try
            {
                if (commandValue == null)
                {
                    return;
                }

                // Ensure the associated pipeline is not already in use before building it: a
                // configuration the client was already built from is skipped, while a new one
                // (another stream) replaces a playing pipeline.
                if (element is RTSPControl o && (o.ClientState == RTSPClientStates.Disconnected || o.builtConfiguration != commandValue))
                {
                    o.KillCamera();
                    o.BuildPipeline(commandValue);
                }
            }
            catch (GLib.GException e)
            {
                await MessageBox.Show(GetParentWindow(), e.Message, string.Empty, MessageBox.MessageBoxButtons.Ok);
            }
        }

        async void OnStatusTimerTick(object? sender, EventArgs e)
        {
            try
            {
                if(client == null)
                {
                    return;
                }
                // The state is read before polling so a transition can be seen and passed to
                // bindings.
                RTSPClientStates previousClientState = ClientState;

                client.UpdateConnectionStatus();
                
                if (previousClientState != ClientState)
                {
                    log.Info($"RTSPClientState changed from {previousClientState} to {ClientState}");
                    RaisePropertyChanged(ClientStateProperty, previousClientState, ClientState);

        
                    // Reconnects on every drop to Disconnected, so the live view recovers on its
                    // own for as long as the window stays open.
                    if (ClientState == RTSPClientStates.Disconnected) {
                        log.Info("Attempting to reconnect");
                        client.Reconnect();
                        RaisePropertyChanged(ClientStateProperty, RTSPClientStates.Disconnected, ClientState);
                    }

                }
            }
            catch (GLib.GException ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(GetParentWindow(), ex.Message, "Live Stream Exception", MessageBox.MessageBoxButtons.Ok);
            }   
        }             
    }
}
