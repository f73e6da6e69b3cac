// Small working replacement for the telemetry web API that TelemetrySdk posts to: it stands in
// for the real service, which can't be had here. It takes POST api/storelogs on the base URL of
// TelemetrySdk.dll.config, refuses a request whose AuthToken header differs from the configured
// token, and prints and keeps each posted batch.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using TelemetrySdk.Models;

namespace TelemetryApi
{
    public class TelemetryApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        private readonly string _authToken;

        /// <summary>
        /// Every stored batch, in the order the posts arrived.
        /// </summary>
        public BlockingCollection<List<ActivityLog>> Batches { get; } = new BlockingCollection<List<ActivityLog>>();

        /// <param name="authToken">Token to accept instead of the configured one.</param>
        public TelemetryApiServer(string authToken = null)
        {
            var config = ConfigurationManager.OpenExeConfiguration(typeof(ActivityLog).Assembly.Location);
            _authToken = authToken ?? config.AppSettings.Settings["TelemetryApiAuthToken"].Value;
            _listener.Prefixes.Add(config.AppSettings.Settings["TelemetryApiBaseUrl"].Value + "api/storelogs/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Dispose stops the listener, which ends a pending GetContext.
                    return;
                }

                using (var response = context.Response)
                {
                    // One connection a request: a kept-alive one would outlive a stopped server.
                    response.KeepAlive = false;
                    if (context.Request.HttpMethod != "POST")
                    {
                        response.StatusCode = 405;
                        continue;
                    }
                    if (context.Request.Headers["AuthToken"] != _authToken)
                    {
                        response.StatusCode = 401;
                        continue;
                    }

                    List<ActivityLog> logs;
                    using (var reader = new StreamReader(context.Request.InputStream))
                        logs = JsonConvert.DeserializeObject<List<ActivityLog>>(reader.ReadToEnd());
                    foreach (var log in logs)
                    {
                        var detail = log.ActivityType == ActivityType.CustomJsonObject
                            ? log.JsonCustomObjectType + " " + log.JsonCustomObject
                            : log.ExceptionMessage;
                        Console.WriteLine($"{log.ActivityType} Pcc={log.Pcc} ProductRefId={log.ProductRefId} Version={log.Version} ClientId={log.ClientId} {detail}");
                    }
                    Batches.Add(logs);
                    response.StatusCode = 200;
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
