/*
 * Declares one SaveChanges method that returns an int.
 */
namespace TelemetrySdk.Interfaces
{
    public interface IContext
    {
        int SaveChanges();
    }
}
