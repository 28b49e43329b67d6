using Avalonia.Threading;
using DrameTo.Views;
using NLog;
using BeldaVo;
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DrameTo.Services
{
    public class HttpServices
    {
        #region Private-fields
        private static readonly HttpClient Client = new HttpClient();
        private static Socket sender = null;
        private static Logger log = LogManager.GetCurrentClassLogger();
        #endregion

        #region Public-methods

        #region Self-clean-settings

        /// <summary>
        /// Apply the set self-clean settings.
        /// </summary>
        /// <param name="settings">The self clean settings.</param>
        /// <returns>Flag if the camera accepted the settings.</returns>
        public static async Task<bool> ApplySelfCleanSettingsAsync(string ip, string uname, string passwd, TriggerSettings settings, int httpPort = 80)
        {
            log.Info("Applying self-clean settings to camera...");
            // Only the credentials are URI-escaped; the schedule values are written raw, so
            // booleans are lower-cased to match the camera's "true"/"false" form.
            string cmd = "http://" + ip + ":" + httpPort + "/cgi-bin/param.cgi?userName=" + Uri.EscapeDataString(uname) + "&password=" + Uri.EscapeDataString(passwd) +
                        "&action=set&type=IOAlarm" +
                        "&ScheduledSelfClean=" + settings.ScheduledSelfClean.ToString().ToLower() +
                        "&TimedSelfClean=" + settings.TimedSelfClean.ToString().ToLower() +
                        "&TimeOneHours=" + settings.TimeOneHours +
                        "&TimeOneMinutes=" + settings.TimeOneMinutes +
                        "&TimeTwoHours=" + settings.TimeTwoHours +
                        "&TimeTwoMinutes=" + settings.TimeTwoMinutes +
                        "&TimeThreeHours=" + settings.TimeThreeHours +
                        "&TimeThreeMinutes=" + settings.TimeThreeMinutes +
                        "&TimeInterval=" + settings.TimeInterval;
            string response = await Client.GetStringAsync(cmd);
            if (response.Contains("Error"))
            {
                // An error reply is expected as "key=code"; a reply without "=" makes this index
                // throw, and a non-numeric code leaves error at 0.
                int.TryParse(response.Split('=')[1], out int error);
                string msg = $"Camera HTTP server error. Error code: {error}";
                log.Error(msg);
                throw new DalsanixException(msg);
            }
            // The settings count as accepted only if the reply contains "OK"; any other reply
            // without "Error" returns false.
            return response.Contains("OK");
        }

        /// <summary>
        /// Fetch the current time-trigger settings.
        /// </summary>
        /// <returns>The self-clean settings as nullable.</returns>
        public static async Task<BeldaVo.TriggerSettings> FetchSelfCleanSettings(string ip, string uname, string passwd, int httpPort = 80)
        {
            string cmd = "http://" + ip + ":" + httpPort + "/cgi-bin/param.cgi?userName=" + 
                        Uri.EscapeDataString(uname) + "&password=" + Uri.EscapeDataString(passwd) +
                        "&action=get&type=IOAlarm";
            // 1. Invoke HTTP request.
            string response = await Client.GetStringAsync(cmd);

            // 2. Test error msg and throw dalsanix exception if required.
            if (response.Contains("Error"))
            {
                int.TryParse(response.Split('=')[1], out int error);
                string msg = $"Camera HTTP server error. Error code: {error}";
                log.Error(msg);
                throw new DalsanixException(msg);
            }

            // 3. Convert response to JSON.
            string jsonstr = "{" + response.Replace("\r\n", ",").Replace("=", ":");
            // This removes the comma left by the final CRLF. If the reply has no trailing CRLF,
            // the last character of the last value is cut off instead.
            jsonstr = jsonstr.Substring(0, jsonstr.Length - 1);
            jsonstr += "}";

            // 4. Build self-clean settings object.
            if (!string.IsNullOrEmpty(jsonstr))
            {
                return TriggerSettings.FromJson(jsonstr);
            }
            else
            {
                return default;
            }
        }
        #endregion

        /// <summary>
        /// Test to see if the camera has enough space for upload / update.
        /// </summary>
        /// <returns>Flag if camera has enough space.</returns>
        public static async Task<bool> IsCameraSpaceSufficient(string ip, string uname, string pswd, int httpPort = 80)
        {
            string cmd = $"http://{ip}:{httpPort}/cgi-bin/upgrade.cgi?userName={Uri.EscapeDataString(uname)}&password={Uri.EscapeDataString(pswd)}&action=get&type=UpdateStatus&FlashSpace=29";
            // These headers are set on the shared static client, so they also go out with every
            // later request from any method of this class, and they are re-applied on each call.
            Client.DefaultRequestHeaders.Accept.Clear();
            Client.DefaultRequestHeaders.AcceptLanguage.Clear();
            Client.DefaultRequestHeaders.UserAgent.Clear();
            Client.DefaultRequestHeaders.AcceptEncoding.Clear();
            Client.DefaultRequestHeaders.Connection.Clear();

            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/html"));
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xhtml+xml"));
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("image/jxr"));
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));

            Client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("zh-Hans-CN"));
            Client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("zh-Hans", 0.8));
            Client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-US", 0.6));
            Client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en", 0.4));
            Client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("tr", 0.2));

            Client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("Mozilla", "5.0"));
            Client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            Client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
            Client.DefaultRequestHeaders.Connection.Add("keep-alive");

            string response = await Client.GetStringAsync(cmd);
            return response.Contains("OK");
        }

        /// <summary>
        /// Upload the firmware file to the camera.
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="uname"></param>
        /// <param name="pswd"></param>
        /// <param name="path"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static async Task<bool> UploadFwMultipart(string ip, string uname, string pswd, string path, int port = 80)
        {
            // The progress window is opened before any connection is made, so a connect or
            // file-open failure below throws with the window still open.
            App.WindowManager.OpenProgressBarWindow("Camera Firmware Upload", "Uploading", 0, 100);
            // Establish connection between client & server through TCP socket.
            StartSocketClient(ip, port);

            // Compose request header.
            string requestHeader = "GET ";
            // The multipart request is written by hand over a raw socket rather than through
            // HttpClient. The header block ends at the blank line, and the firmware bytes follow
            // with no boundary or part headers.
            requestHeader += $"/cgi-bin/upgrade.cgi?userName={Uri.EscapeDataString(uname)}&password={Uri.EscapeDataString(pswd)}";
            requestHeader += $"&action=update&type=UpdateData&UpdateData=data ";
            requestHeader += " HTTP/1.1\r\n";
            requestHeader += $"Date: Fri, 31 Dec 1999 22:47:06 GMT\r\n";
            requestHeader += $"Cache-Control: no-cache\r\n";
            requestHeader += $"Contact: no-cache\r\n";
            requestHeader += $"Server: DALSANIX\r\n";
            requestHeader += $"Content-Type:multipart/form-data;boundary=myboundary\r\n\r\n";
            byte[] headerBytes = Encoding.UTF8.GetBytes(requestHeader);
            await sender.SendAsync(headerBytes, SocketFlags.None);

            // Open binary firmware file as consecutive bytes.
            using FileStream file = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None);

            // Calculate the total number of chunks need for transmsission.
            int chunkSize = 30000;
            int totalChunks = (int)(file.Length / chunkSize);
            int totalBytesSent = 0;

            // Pre-process chunks to be sent.
            if (file.Length % chunkSize != 0)
            {
                totalChunks++;
            }
            await Task.Run(async () => {
                // Start sending chunked binary file through connected TCP socket.
                for (int ctr = 0; ctr < totalChunks; ctr++)
                {
                    int start = ctr * chunkSize;
                    int currentChunkSize = (int)Math.Min(file.Length - start, chunkSize);
                    byte[] byteToSent = new byte[currentChunkSize];
                    // The byte count read from the file is ignored. The whole buffer is sent even
                    // if Read returns fewer bytes than asked for.
                    int byteCount = file.Read(byteToSent, 0, byteToSent.Length);
                    // Progress adds up the bytes the socket reports as sent, so the percentage can
                    // stay under 100 if a send is partial.
                    totalBytesSent += await sender.SendAsync(byteToSent, SocketFlags.None);
                    // Show dialog with the progress as we send the file
                    double progress = (totalBytesSent * 100d) / file.Length;
                    // Progress updates are posted to the UI thread without awaiting, so upload
                    // pacing does not wait for the window to redraw.
                    Dispatcher.UIThread.InvokeAsync(() => App.WindowManager.UpdateProgressWindow(progress));
                    // This pauses 100 ms after each 30,000-byte chunk, which caps throughput at
                    // about 300 KB/s.
                    Thread.Sleep(100);
                }
            });
            // Wait 5 seconds before reporting completion, then close the connection.
            await Task.Delay(5000);
            sender.Close();
            return true;
        }

        /// <summary>
        /// Finish the update installation on camera.
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> UpdateComplete(string ip, string uname, string pswd, int httpPort = 80)
        {
            // This is sent after UploadFwMultipart to tell the camera the transfer is over.
            // Success means the reply contains "OK".
            string cmd = $"http://{ip}:{httpPort}/cgi-bin/upgrade.cgi?userName={Uri.EscapeDataString(uname)}&password={Uri.EscapeDataString(pswd)}&action=get&type=UpdateOver";
            string response = await Client.GetStringAsync(cmd);
            return response.Contains("OK");
        }

        /// <summary>
        /// Configure alarm settings on the camera so it knows what to do when "cleanTrigger" signal is received.
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> ConfigureAlarmSettings(string ip, string uname, string pswd, int httpPort = 80, int alarmDuration = 300)
        {
            // These fixed values describe alarm output 1. IssueManualTriggerAsync defaults to the
            // same output ID, so the two stay paired only while both use 1.
            int alarmOutId = 1;
            string alarmOutName = "cleanTrigger";
            int alarmMode = 2;
            int alarmValidSignal = 1;
            int alarmOutFrequency = 5;
            string cmd = $"http://{ip}:{httpPort}/cgi-bin/param.cgi?userName={Uri.EscapeDataString(uname)}&password={Uri.EscapeDataString(pswd)}&action=set&type=alarmOut";
            cmd += $"&alarmOutID={alarmOutId}&alarmOutName={alarmOutName}&alarmMode={alarmMode}&alarmValidSignal={alarmValidSignal}";
            // alarmDuration is passed through unchecked as alarmTime; its default is 300.
            cmd += $"&alarmOutFrequency={alarmOutFrequency}&alarmTime={alarmDuration}";
            string response = await Client.GetStringAsync(cmd);

            // 2. Test error msg and throw dalsanix exception if required.
            if (response.Contains("Error"))
            {
                int.TryParse(response.Split('=')[1], out int error);
                string msg = $"Camera HTTP server error. Error code: {error}";
                log.Error(msg);
                throw new DalsanixException(msg);
            }
            return response.Contains("OK");
        }

        /// <summary>
        /// Issue a manual alarm-out control request to the camera via its web server.
        /// </summary>
        /// <returns>Flag if succeeds.</returns>
        public static async Task<bool> IssueManualTriggerAsync(string ip, string uname, string pswd,int httpPort = 80, int alarmOutId = 1, int controlFlag = 1)
        {
            log.Info("Issuing manual trigger via CGI...");
            string cmd = "http://" + ip + ":" + httpPort + "/cgi-bin/alarm.cgi?userName=" + Uri.EscapeDataString(uname) + "&password=" + Uri.EscapeDataString(pswd) +
                        "&action=manualControl" +
                        "&alarmOutID=" + alarmOutId +
                        "&controlFlag=" + controlFlag;
            string response = await Client.GetStringAsync(cmd);
            if (response.Contains("Error"))
            {
                int.TryParse(response.Split('=')[1], out int error);
                string msg = $"Camera HTTP server error. Error code: {error}";
                log.Error(msg);
                throw new DalsanixException(msg);
            }
            return response.Contains("OK");
        }

        /// <summary>
        /// Test to see if a host that supports ICMP protocol is reachable.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static async Task<bool> PingHost(string address)
        {
            // Any failure, including a bad host name, a timeout or a non-success reply, ends up as
            // false; this method never throws.
            bool pingable = false;

            try
            {
                using (Ping pinger = new Ping())
                {
                    PingReply reply = await pinger.SendPingAsync(address);
                    pingable = reply.Status == IPStatus.Success;
                }
            }
            catch (PingException)
            {
                // Discard PingExceptions and return false;
            }
            catch (Exception)
            {
            }

            return pingable;
        }

        #endregion

        #region Private-methods

        /// <summary>
        /// HTTP socket client.
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        private static void StartSocketClient(string ip, int port = 80)
        {
            // IPAddress.Parse accepts only a literal address, so a host name throws here. The
            // socket is IPv4-only.
            IPEndPoint ip_end_point = new IPEndPoint(IPAddress.Parse(ip), port);
            sender?.Close();
            sender = new Socket(
                AddressFamily.InterNetwork,
                SocketType.Stream,
                ProtocolType.IP);
            // Connect is synchronous and replaces the static socket after closing the earlier one
            // (left open when an upload threw); concurrent uploads would share this field.
            sender.Connect(ip_end_point);
        }
        #endregion
    }
}
