/*
 * Declares a single platform hook, CloseApp, that takes no arguments and returns nothing.
 */
namespace QuadaFen.PlatformServices
{
    public interface ICloseAppService
    {
        void CloseApp();
    }
}
