/*
 * Async store access by optional path: list items, fetch one by Guid, delete, and post an item or
 * a string, getting back a typed response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Client.Mobile.Store
{
    public interface IReadableDataStore<T>
    {
        Task<List<T>> GetItemsAsync(string path = "");
        Task<T> GetItemAsync(Guid id, string path = "");
        Task<bool> DeleteItemAsync(T item, string path = "");
        Task<TRsp> PostItemAsync<TRsp>(T item, string path = "");
        Task<TRsp> PostStringAsync<TRsp>(string s, string path = "");
    }
}
