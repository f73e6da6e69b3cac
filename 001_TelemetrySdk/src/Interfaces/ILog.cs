/*
 * Common shape that ICustomObjectLog and IExceptionLog extend: identifiers, a UTC timestamp, an
 * optional product reference, the ActivityType and a version string.
 */
using System;
using TelemetrySdk.Models;

namespace TelemetrySdk.Interfaces
{
    public interface ILog
    {
        long ActivityId { get; set; }
        string ClientId { get; set; }
        DateTime DateAddedUtc { get; set; }
        string Pcc { get; set; }
        int? ProductRefId { get; set; }
        ActivityType ActivityType { get; set; }
        string Version { get; set; }
    }
}
