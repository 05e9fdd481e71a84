/*
 * Declares one callback that receives an app URL string and returns nothing.
 */
namespace QuadaFen.PlatformServices
{
    public interface IVersionUpdate
    {
        void VersionUpdated(string appUrl);
    }
}
