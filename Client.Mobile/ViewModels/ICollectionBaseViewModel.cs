/*
 * Declares the shared contract for list view models over items of type T, which must implement
 * IIdentifiable and have a parameterless constructor. It exposes the bound item collection, items
 * pending deletion, selection and expansion state, and async fetch and delete calls.
 */
using Client.Mobile.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Threading;

namespace Client.Mobile.ViewModels
{
    public interface ICollectionBaseViewModel<T>
          : IBaseViewModel
        where T : IIdentifiable, new()
    {
        /// <summary>
        /// Keys are int, while GetItemAsync and Delete take string ids.
        /// </summary>
        Dictionary<int, T> PendingDeleteItems { get; set; }
        ObservableCollection<T> Items { get; set; }

        bool Selected { get; set; }

        bool Expanded { get; set; }

        void ToggleSelection(T item);
        void ToggleExpansion(T item);
        Task ReLoadItemsAsync(string path = "");

        void DeleteSelection();

        Task<T> GetItemAsync(string path, string id, CancellationToken cancellationToken);

        /// <summary>
        /// The caller chooses the response type TRsp; it is not tied to T.
        /// </summary>
        Task<TRsp> DeleteItemAsync<TRsp>(string path, T item, CancellationToken cancellationToken);

        void Delete(string id);
    }
}
