/*
 * Generic async store contract: whole items are added and updated, single items are fetched or
 * deleted by string id, and listing takes an optional forceRefresh that defaults to false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuadaFen.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(string id);
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
        Task<IEnumerable<T>> SearchItemsAsync(T item);
    }
}
