/*
 * Enumerates product kinds; an unassigned field reads as Unknown, the zero value.
 */
namespace TelemetrySdk.Models
{
    public enum ProductType
    {
        Unknown = 0,
        Plugin = 1,
        DesctopApp = 2,
        Web = 3
    }
}
