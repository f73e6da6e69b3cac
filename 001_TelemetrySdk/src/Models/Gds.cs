/*
 * Enumerates Gds values with explicit numbers; the default zero value is Unknown.
 */
namespace TelemetrySdk.Models
{
    public enum Gds
    {
        Unknown = 0,
        Galileo = 1,
        Worldspan = 2,
        Apollo = 3,
        MultiGds = 4
    }
}
