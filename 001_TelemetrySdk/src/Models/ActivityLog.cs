/*
 * One telemetry record that can hold an exception, a launch time stamp or a custom JSON object,
 * with ActivityType telling which fields apply.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using TelemetrySdk.Interfaces;

namespace TelemetrySdk.Models
{
    public class ActivityLog : ILog, ICustomObjectLog, IExceptionLog, ILaunchLog
    {
        public ActivityLog(string pcc)
        {
            Pcc = pcc;
        }

        public ActivityLog()
        {
        }

        public long ActivityId { get; set; }

        public DateTime DateAddedUtc { get; set; }

        public string Version { get; set; }

        public string ExceptionMessage { get; set; }

        public ActivityType ActivityType { get; set; }

        public string JsonCustomObject { get; set; }

        public string JsonCustomObjectType { get; set; }

        /// <summary>
        /// These attributes require a Pcc of three or four characters wherever data annotations are
        /// validated.
        /// </summary>
        [Required]
        [MaxLength(4)]
        [MinLength(3)]
        public string Pcc { get; set; }

        public string ClientId { get; set; }

        public DateTime? LaunchDate { get; set; }

        public int? ProductRefId { get; set; }

        public string EnvironmentDetails { get; set; }

        public virtual ProductInfo Product { get; set; }

        /// <summary>
        /// Turns JsonCustomObject back into T, so the caller must choose the type that matches
        /// JsonCustomObjectType.
        /// </summary>
        public T DeserialiseJsonObject<T>()
        {
            return JsonConvert.DeserializeObject<T>(JsonCustomObject);
        }
    }


}
