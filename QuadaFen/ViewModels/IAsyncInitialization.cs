/*
 * Exposes a read-only Initialization task that callers can await.
 */
using NLog;
using System.Threading.Tasks;
using QuadaFen.Consts;

namespace QuadaFen.ViewModels
{
    public interface IAsyncInitialization
    {
        Task Initialization { get; }
    }
}
