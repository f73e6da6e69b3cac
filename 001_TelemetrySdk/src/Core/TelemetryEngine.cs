using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using TelemetrySdk.Helpers;
using TelemetrySdk.Models;

namespace TelemetrySdk.Core
{
    /// <summary>
    /// Buffers activity logs in memory and posts them to the telemetry service in batches on a
    /// timer. Settings are read from the config file of the assembly holding this class.
    /// </summary>
    internal class TelemetryEngine
    {
        /// <summary>
        /// Maximum number of records to be included in one batch transfer
        /// </summary>
        private readonly int _maxBatchSize;

        /// <summary>
        /// Service will try to send telemetry each x seconds
        /// </summary>
        private int _saveInterval;

        private readonly Action<Exception> _logAction;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so sending runs off the
        /// caller's thread.
        /// </summary>
        private readonly Timer _timer;

        private readonly HttpClient _client;

        /// <summary>
        /// Set by SaveAllAndClose, so a tick that is still sending does not restart the timer
        /// </summary>
        private volatile bool _closing;

        /// <summary>
        /// Will be true, while business logic is trying to send telemetry to the telemetry server
        /// </summary>
        public bool IsBusy { get; internal set; }

        internal Configuration Config;

        /// <summary>
        /// Service will try to send telemetry each x seconds
        /// </summary>
        internal int SaveInterval
        {
            get { return _saveInterval; }
            set
            {
                _saveInterval = value;
                // The setter runs during construction before the timer exists only if called
                // earlier; the null check keeps that safe. Example: 5 seconds becomes an interval
                // of 5000 ms.
                if (_timer != null)
                    _timer.Interval = TimeSpan.FromSeconds(value).TotalMilliseconds;
            }
        }

        /// <summary>
        /// Controls the sending of Telemetry.  If the app.config has a key of [EnableTelemetry], its value is used (false when it can't be parsed).
        /// </summary>
        internal bool EnableTelemetry { get; set; }

        /// <summary>
        /// All logs are saved to this memory buffer.  The buffer is thread-safe
        /// </summary>
        internal BlockingCollection<ActivityLog> LogsBuffer = new BlockingCollection<ActivityLog>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="saveInterval">
        /// Service will try to send telemetry each x seconds
        /// Minimum value is 2
        /// </param>
        /// <param name="maxBatchSize">
        /// Max size of one batch to send at once (minimum is 5, maximum is 100)
        /// </param>
        public TelemetryEngine(int saveInterval, int maxBatchSize = 30, Action<Exception> logAction = null)
        {
            // Both limits are checked before any config or timer work, so invalid arguments fail
            // without creating a timer.
            if (saveInterval < 2)
                throw new ArgumentException("Incorect value of [saveInterval] parameter. Minimum value is 2", nameof(saveInterval));

            if (maxBatchSize < 5 || maxBatchSize > 100)
                throw new ArgumentException("Incorect value of [maxBatchSize] parameter. Minimum value is 5, maximum is 100", nameof(maxBatchSize));

            try
            {
                // CodeBase is a URI, so it is converted to a local path before opening the
                // matching .config file.
                var exePath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
                Config = ConfigurationManager.OpenExeConfiguration(exePath);

                _maxBatchSize = maxBatchSize;
                _logAction = logAction;

                _timer = new Timer();
                SaveInterval = saveInterval;
                _timer.Elapsed += SendTelemetryDataTimerElapsed;
                // The timer starts before the HttpClient is built; if the client setup throws, the
                // catch disposes it.
                _timer.Enabled = true;

                _client = new HttpClient(GetWebRequestHandler())
                {
                    BaseAddress = new Uri(Config.AppSettings.Settings["TelemetryApiBaseUrl"].Value)
                };
                _client.DefaultRequestHeaders.Accept.Clear();
                _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                _client.DefaultRequestHeaders.Add("AuthToken", Config.AppSettings.Settings["TelemetryApiAuthToken"].Value);

                EnableTelemetry = true;
                // A missing key leaves telemetry on; a value that is present but unparsable turns
                // it off, because TryParse returns false.
                if (Config.AppSettings.Settings.AllKeys.Contains("EnableTelemetry"))
                    EnableTelemetry = bool.TryParse(Config.AppSettings.Settings["EnableTelemetry"].Value, out var enable) & enable;
            }
            catch (Exception ex)
            {
                _timer?.Dispose();
                logAction?.Invoke(ex);
                throw;
            }
        }

        private WebRequestHandler GetWebRequestHandler()
        {
            return new WebRequestHandler
            {
                UseDefaultCredentials = true,
                AllowPipelining = true,
                ServerCertificateValidationCallback = CertificateValidation.CertificateValidationCallback
            };
        }

        /// <summary>
        /// As this is Timer.Elapsed event, the exceptions must be controlled
        /// </summary>
        private void SendTelemetryDataTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // An empty buffer skips the tick and leaves the timer running.
            if (!LogsBuffer.Any()) return;

            IsBusy = true;
            // The timer is paused while sending so that ticks cannot overlap on a slow send.
            _timer.Enabled = false;

            SendTelemetry();

            if (!_closing)
                _timer.Enabled = true;
            IsBusy = false;
        }

        private void SendTelemetry()
        {
            try
            {
                // Drains the buffer in chunks of at most _maxBatchSize. Example: 65 logs with a
                // batch size of 30 gives posts of 30, 30 and 5.
                while (LogsBuffer.Count > 0)
                {
                    var logsBatch = new List<ActivityLog>();
                    while (logsBatch.Count < _maxBatchSize && LogsBuffer.TryTake(out var log))
                        logsBatch.Add(log);

                    // Blocks until each post finishes, so batches go out in order, one at a time.
                    StoreLogAsync(logsBatch).Wait();
                }
            }
            catch (Exception ex)
            {
                // ignore telemetry exceptions
                _logAction?.Invoke(ex);
            }
        }

        private async Task<string> StoreLogAsync(IEnumerable<ActivityLog> logs)
        {
            try
            {
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(logs, Formatting.None, TelemetryHelper.Instance.JsonSettings), Encoding.UTF8, "application/json");
                // The relative path is resolved against BaseAddress, so a base URL without a
                // trailing slash loses its last segment.
                var response = await _client.PostAsync("api/storelogs", contentPost);
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex) 
            {
                _logAction?.Invoke(ex);
                // Failures come back as text and do not throw, so the batch is dropped and
                // draining continues with the next batch.
                return ex.ToString();
            }
            
        }

        /// <summary>
        /// Send all activityLogs to the TelemetryApi.
        /// Stops and closes the sending timer
        /// </summary>
        public void SaveAllAndClose()
        {
            _closing = true;
            _timer.Stop();

            // Waits up to about 21 polls of 250 ms, roughly 5 seconds, for a send in progress.
            var waitingSeconds = 20;
            while (IsBusy && waitingSeconds-- >= 0) System.Threading.Thread.Sleep(250);

            // ok, last user try
            if (waitingSeconds >= 0)
                SendTelemetry();

            _timer.Close();
        }
    }
}
