/*
 * Declares one parameterless method that returns the version as a string.
 */
namespace QuadaFen.PlatformServices
{
    public interface IVersionService
    {
        string GetVersion();
    }
}
