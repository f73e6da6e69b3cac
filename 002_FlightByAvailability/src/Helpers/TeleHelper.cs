/*
 * Logs custom objects and exception text to telemetry under one fixed client id, the same id the
 * plugin registers its telemetry product with.
 */
using TelemetrySdk.Helpers;
using TelemetrySdk.Models;

namespace FlightByAvailability.Helpers
{
    internal static class TeleHelper
    {
        public static string telemetryClientId = "FlightByAvailability";

        public static void LogCustomObject<T>(T obj)
        {
            TelemetryHelper.Instance.LogCustomObject<T>(telemetryClientId, obj);
        }

        public static void LogException(string exception)
        {
            TelemetryHelper.Instance.LogException(telemetryClientId, exception);
        }
    }
}
