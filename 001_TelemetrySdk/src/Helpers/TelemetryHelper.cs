using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Newtonsoft.Json;
using TelemetrySdk.Core;
using TelemetrySdk.Models;

namespace TelemetrySdk.Helpers
{
    /// <summary>
    /// This is a telemetry singleton class
    /// </summary>
    public sealed class TelemetryHelper
    {
        /// <summary>
        /// volatile so the double-checked lock in Instance never publishes a reference before the
        /// constructor has finished.
        /// </summary>
        private static volatile TelemetryHelper instance;

        private TelemetryHelper()
        {
            // The engine is built here, so Config, IsBusy, BufferCount and every log call can rely
            // on Telemetry being set.
            InitializeTelemetry();
        }

        /// <summary>
        ///     Optional, unique id, will be combined with other contextual info to identify your client.
        /// </summary>
        public string EnvironmentDetails { get; set; }

        public Configuration Config => Telemetry.Config;

        public bool IsBusy => Telemetry.IsBusy;

        public int BufferCount => Telemetry.LogsBuffer.Count;

        /// <summary>
        /// A new settings object on each access. Ignoring reference loops lets objects with
        /// back-references serialise instead of throwing.
        /// </summary>
        internal JsonSerializerSettings JsonSettings => new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        ///     Current pcc.
        /// </summary>
        public string Pcc { get; set; }

        /// <summary>
        ///     Current client id.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        ///     Indicates if telemetry client has been enabled by Agent.
        /// </summary>
        public bool EnableTelemetry => Telemetry.EnableTelemetry;

        public Func<string> SetCurrentPcc { get; set; }


        internal TelemetryEngine Telemetry { get; set; }

        /// <summary>
        /// Keyed by product id. GetBaseLog falls back to the first entry it enumerates when no
        /// product id is given.
        /// </summary>
        internal Dictionary<string, ClientMetadata> ClientsDictionary = new Dictionary<string, ClientMetadata>();

        #region Singleton Logic

        private static readonly object syncRoot = new object();

        /// <summary>
        ///     This is a singleton pattern just one instance of Dratarel telemetry can exists in the context of single AppDomain.
        ///     If such an implementation doesn't fit single telemetry into your needs - replace it with a static object.
        /// </summary>
        public static TelemetryHelper Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two waiting threads from both constructing it.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new TelemetryHelper();
                        }
                    }
                }

                return instance;
            }
        }

        #endregion Singleton Logic

        #region Public Methods

        private void InitializeTelemetry()
        {
            // Engine errors go to every registered client's LogAction, and clients without one are
            // skipped. The dictionary is read when the error occurs, so later registrations also
            // receive them.
            Telemetry = new TelemetryEngine(10, 30, (ex) =>
            {
                foreach (var client in ClientsDictionary)
                {
                    client.Value.LogAction?.Invoke(ex);
                }
            });
        }

        /// <summary>
        ///     Use this method to Register your product id in telemetry sdk.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="client"></param>
        public void RegisterProduct(string productId, ClientMetadata client)
        {
            // Registering the same id again replaces the earlier metadata instead of throwing.
            ClientsDictionary[productId] = client;
        }

        /// <summary>
        ///     Seconds interval when telemetry is sending packages to the Dratarel Agent. Increase it in case of performance
        ///     problems.
        /// </summary>
        /// <param name="seconds"></param>
        public void ChangeSendInterval(int seconds)
        {
            // No range check; the value goes straight to the engine.
            this.Telemetry.SaveInterval = seconds;
        }

        #endregion Public Methods

        #region Private Methods

        private string GetCurrentPcc()
        {
            try
            {
                // The delegate takes precedence over Pcc. If it throws, the stored Pcc is used, so
                // a failing callback does not stop logging.
                return SetCurrentPcc != null ? SetCurrentPcc.Invoke() : this.Pcc;
            }
            catch (Exception)
            {
                return this.Pcc;
            }
        }


        /// <summary>
        ///     Gets base log information. If there are any nulls in output object it indicates that client sould not be logged in
        ///     telemetry.
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        private ActivityLog GetBaseLog(string productId = null)
        {
            //validations
            ClientMetadata client = null;
            // A null id skips the lookup. An unknown id throws even when telemetry is disabled,
            // because this runs before the EnableTelemetry check.
            if (productId != null &&
                ClientsDictionary.TryGetValue(productId, out client) == false)
            {
                throw new ArgumentException(
                    "Cannot find specyfic product. Please register telemetry for your product first (TelemetryHelper.instance.RegisterProduct(...)).",
                    nameof(productId));
            }

            var pcc = GetCurrentPcc();

            // No pcc means null, and every public log method then drops the entry silently. This
            // check runs before the registration fallback, so an empty dictionary does not throw
            // in that case.
            if (string.IsNullOrEmpty(pcc)) return null;

            int? productRefId;
            string version;
            if (client != null)
            {
                productRefId = client.ProductId;
                version = client.DratarelVersion;
            }
            else
            {
                //take fist available
                var clientKv = ClientsDictionary.FirstOrDefault();
                if (clientKv.Value != null)
                {
                    productRefId = clientKv.Value.ProductId;
                    version = clientKv.Value.DratarelVersion;
                }
                else
                {
                    //throw exception
                    throw new Exception(
                        "No product has been register for telemetry. Please register telemetry for your product first (TelemetryHelper.instance.RegisterProduct(...)).");
                }
            }


            // ActivityLog.Pcc declares a length of 3 to 4, but nothing here checks it.
            var log = new ActivityLog(pcc)
            {
                ClientId = ClientId,
                ProductRefId = productRefId,
                Version = version,
                DateAddedUtc = DateTime.UtcNow,
                EnvironmentDetails = this.EnvironmentDetails
            };

            return log;
        }

        #endregion Private Methods

        #region Public Logs

        /// <summary>
        ///     Log all will not save prepared logs into activity log table. Use it only before the application is close or there
        ///     is no other way to send logs then on local drive.
        /// </summary>
        public void SaveAllAndClose()
        {
            Telemetry.SaveAllAndClose();
        }

        /// <summary>
        ///     Saves the exception to telemetry log.
        /// </summary>
        /// <param name="productId">Product Id.</param>
        /// <param name="message">Message.</param>
        public void LogException(string productId, string message)
        {
            var log = GetBaseLog(productId);
            if (log == null) return;
            log.ExceptionMessage = message;
            LogException(log);
        }

        /// <summary>
        ///     Saves the exception to telemetry log.
        /// </summary>
        /// <param name="message">Message.</param>
        public void LogException(string message)
        {
            var log = GetBaseLog();
            if (log == null) return;
            log.ExceptionMessage = message;
            LogException(log);
        }

        /// <summary>
        ///     Logs the exception.
        /// </summary>
        /// <param name="log">Base telemetry log information.</param>
        private void LogException(ActivityLog log)
        {
            //has client enabled telemetry
            if (!Telemetry.EnableTelemetry) return;
            log.ActivityType = ActivityType.Exception;
            Telemetry.LogsBuffer.Add(log);
        }

        #endregion Public Logs

        #region Public Logs

        /// <summary>
        ///     Saves the launch event to telemetry log.
        /// </summary>
        /// <param name="productId">Product Id.</param>
        public void LogLaunchEvent(string productId)
        {
            var log = GetBaseLog(productId);
            if (log == null) return;
            LogLaunchEvent(log);
        }

        /// <summary>
        ///     Saves the launch event to telemetry log.
        /// </summary>
        public void LogLaunchEvent()
        {
            var log = GetBaseLog();
            if (log == null) return;
            LogLaunchEvent(log);
        }

        /// <summary>
        ///     Logs the launch event.
        /// </summary>
        /// <param name="log">Base telemetry log information.</param>
        private void LogLaunchEvent(ActivityLog log)
        {
            //has client enabled telemetry
            if (!Telemetry.EnableTelemetry) return;
            // Read separately from DateAddedUtc, so the two timestamps can differ slightly.
            log.LaunchDate = DateTime.UtcNow;
            log.ActivityType = ActivityType.LaunchTimeStamp;
            Telemetry.LogsBuffer.Add(log);
        }

        #endregion Public Logs

        #region Public Logs

        /// <summary>
        ///     Saves provided object to telemetry log.
        /// </summary>
        /// <typeparam name="T">Object.</typeparam>
        /// <param name="customObject">Custom Object.</param>
        /// <param name="label">Optional, Label to associate with the provided object in telemetry analysis tools.</param>
        public void LogCustomObject<T>(T customObject, string label = null)
        {
            var log = GetBaseLog();
            if (log == null) return;

            LogCustomObject(log, customObject, label);
        }

        /// <summary>
        ///     Saves provided object to telemetry log.
        /// </summary>
        /// <typeparam name="T">Object.</typeparam>
        /// <param name="productId">Product ID.</param>
        /// <param name="customObject">Custom Object.</param>
        /// <param name="label">Optional, Label to associate with the provided object in telemetry analysis tools.</param>
        public void LogCustomObject<T>(string productId, T customObject, string label = null)
        {
            var log = GetBaseLog(productId);
            if (log == null) return;

            LogCustomObject(log, customObject, label);
        }

        /// <summary>
        ///     Saves the custom object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="log">Base telemetry log information.</param>
        /// <param name="customObject"></param>
        /// <param name="label"></param>
        private void LogCustomObject<T>(ActivityLog log, T customObject, string label = null)
        {
            //has client enabled telemetry
            if (!Telemetry.EnableTelemetry) return;

            // Without a label the type name is recorded; for example, T = TelemetrySdk.Models.Pcc
            // gives "TelemetrySdk.Models.Pcc".
            log.JsonCustomObjectType = label ?? typeof(T).FullName;
            // Serialised on the caller's thread at log time, so later changes to the object are
            // not captured.
            log.JsonCustomObject = JsonConvert.SerializeObject(customObject,
                Formatting.None, Instance.JsonSettings);
            log.ActivityType = ActivityType.CustomJsonObject;
            Telemetry.LogsBuffer.Add(log);
        }

        #endregion Public Logs
    }
}
