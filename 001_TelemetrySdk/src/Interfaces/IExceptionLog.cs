/*
 * Extends ILog with one string property for an exception message.
 */
namespace TelemetrySdk.Interfaces
{
    public interface IExceptionLog : ILog
    {
        string ExceptionMessage { get; set; }
    }
}
