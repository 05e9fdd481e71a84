/*
 * Declares a single setup call that receives a configuration file path.
 */
namespace QuadaFen.Util
{
    public interface ILogService
    {
        void Initialize(string configFile);
    }
}
