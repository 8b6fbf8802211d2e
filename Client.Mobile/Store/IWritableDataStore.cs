/*
 * Async add, update and delete of items, each reporting success.
 */
using System.Threading.Tasks;

namespace Client.Mobile.Store
{
    public interface IWritableDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(T item);
    }
}
