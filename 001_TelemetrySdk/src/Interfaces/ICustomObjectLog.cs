/*
 * Extends ILog with two JSON string properties and a generic method to deserialise them.
 */
namespace TelemetrySdk.Interfaces
{
    public interface ICustomObjectLog : ILog
    {
        string JsonCustomObject { get; set; }
        string JsonCustomObjectType { get; set; }

        T DeserialiseJsonObject<T>();
    }
}
