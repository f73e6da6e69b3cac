/*
 * Enumerates the log kinds; zero is Unknown, so an unset field defaults to it.
 */
namespace TelemetrySdk.Models
{
    public enum ActivityType
    {
        Unknown = 0,
        LaunchTimeStamp = 1,
        Exception = 2,
        CustomJsonObject = 3,
    }
}
