/*
 * Holds a nullable launch date, and unlike the other log interfaces it does not extend ILog.
 */
using System;

namespace TelemetrySdk.Interfaces
{
    public interface ILaunchLog
    {
        DateTime? LaunchDate { get; set; }
    }
}
