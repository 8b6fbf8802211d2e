/*
 * Generic list view model. It keeps the items in an observable collection and tracks each item's
 * Selected and Expanded flags. After every change it recomputes view-model-level Selected and
 * Expanded flags. It stages selected items for deletion in PendingDeleteItems, and it wraps
 * AuthWebClient for get, post, put and delete calls built from a path. ReLoadItemsAsync uses
 * IsBusy to ignore calls made while a load is already running.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Client.Mobile.Authentication;

using Client.Mobile.Models;

namespace Client.Mobile.ViewModels
{
    public abstract class CollectionBaseViewModel<T> : BaseViewModel, ICollectionBaseViewModel<T> where T : IIdentifiable, new()
    {
        #region Protected Members

        protected readonly ITokenAccessor<UserTokenAccessor> TokenAccessor;
        protected readonly AuthWebClient AuthWebClient;

        #endregion

        /// <summary>
        /// Keys are the positions the items had in Items when DeleteSelection ran.
        /// </summary>
        public Dictionary<int, T> PendingDeleteItems { get; set; } = new Dictionary<int, T>();
        public ObservableCollection<T> Items { get; set; } = new ObservableCollection<T>();

        #region Constructor
        protected CollectionBaseViewModel(ITokenAccessor<UserTokenAccessor> userTokenAccessor, IMessageHandlerFactory factory)
        {
            TokenAccessor = userTokenAccessor;

            AuthWebClient = new AuthWebClient(userTokenAccessor, factory);
        }
        #endregion

        #region Public Methods

        public virtual void DeleteSelection()
        {
            try
            {
                // Once PendingDelete is set, later calls return at once until something sets it
                // back to false.
                if (PendingDelete) return;
                PendingDelete = true;
                // Iterates over a copy of Items, so removing from Items inside the loop does not
                // break the enumeration. For example, with Items [A, B, C] and A and C selected,
                // PendingDeleteItems gets {0: A, 2: C} and Items becomes [B].
                foreach (var item in new ObservableCollection<T>(Items).Select((s, i) => new { s, i }).ToDictionary(x => x.i, x => x.s).Where(i => i.Value.Selected).ToList())
                {
                    DeSelect(item.Value);
                    PendingDeleteItems.Add(item.Key, item.Value);
                    Items.Remove(item.Value);
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e);
                // Rethrows after logging, which keeps the original stack trace.
                throw;
            }
            
        }

        public void Delete(string id)
        {
            // Only the first item whose UniqueId equals id is affected.
            var d = Items.FirstOrDefault(i => i.UniqueId.Equals(id));
            DeSelect(d);
            Items.Remove(d);
        }

        public void ToggleSelection(T item)
        {
            if (item.Selected)
            {
                DeSelect(item);
            }
            else
            {
                Select(item);
            }            
        }

        private int _listViewRowSpan = 2;

        public int ListViewRowSpan
        {
            get => _listViewRowSpan;
            set => SetProperty(ref _listViewRowSpan, value);
        }

        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set
            {
                // Runs before SetProperty, so the row span is set even when Selected does not
                // change: true gives 1 and false gives 2.
                ListViewRowSpan = value ? 1 : 2;                
                SetProperty(ref _selected, value);
            }

        }

        private bool _expanded;

        public bool Expanded
        {
            get => _expanded;
            set => SetProperty(ref _expanded, value);
        }

        private bool _pendingDelete;

        public bool PendingDelete
        {
            get => _pendingDelete;
            set => SetProperty(ref _pendingDelete, value);
        }

        protected virtual void Select(T item)
        {
            item.Selected = true;
            // True if any item is still selected; it is recounted over all items rather than kept
            // as a running count.
            Selected = Items.Count(j => j.Selected) > 0;
        }

        protected virtual void DeSelect(T item)
        {
            item.Selected = false;
            Selected = Items.Count(j => j.Selected) > 0;
        }


        public void ToggleExpansion(T item)
        {
            if (item.Expanded)
            {
                Collapse(item);
            }
            else
            {
                Expand(item);
            }
        }

        private void Expand(T item)
        {
            item.Expanded = true;
            // Same pattern as selection: true while any item is expanded.
            Expanded = Items.Count(j => j.Expanded) > 0;
        }

        private void Collapse(T item)
        {
            item.Expanded = false;
            Expanded = Items.Count(j => j.Expanded) > 0;
        }


        public virtual async Task ReLoadItemsAsync(string path = "")
        {
            // Calls made while a load is running return at once without loading anything.
            if (IsBusy) return;

            IsBusy = true;
            // Also resets ListViewRowSpan to 2 through the Selected setter.
            Selected = false;


            try
            {
                // Cleared before the request, so the list is empty while loading and stays empty
                // if GetAsync throws; the finally block still resets IsBusy.
                Items.Clear();
                var items = await AuthWebClient.GetAsync<List<T>>(path, CancellationToken.None); 

                foreach (var i in items)
                {
                    Items.Add(i);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }


        public void AddItem(T item)
        {


            Items.Add(item);
        }

        public async Task<T> GetItemAsync(string path, string id, CancellationToken cancellationToken)
        {
            // Joins the path and id with a slash; for example, "device" and "42" request
            // "device/42".
            return await AuthWebClient.GetAsync<T>($"{path}/{id}", cancellationToken);
        }

        protected async Task<List<T>> GetItemsAsync(string path, CancellationToken cancellationToken)
        {
            return await AuthWebClient.GetAsync<List<T>>(path, cancellationToken);
        }

        protected async Task<TRsp> PostItemAsync<TRsp>(string path, T item, CancellationToken cancellationToken)
        {
            // The item is sent as the body to path itself, with no id appended; PutItemAsync does
            // the same.
            return await AuthWebClient.PostAsync<TRsp>(path, item, cancellationToken);
        }

        public async Task<TRsp> DeleteItemAsync<TRsp>(string path, T item, CancellationToken cancellationToken)
        {
            // The id comes from item.UniqueId, appended to the path after a slash.
            return await AuthWebClient.DeleteAsync<TRsp>($"{path}/{item.UniqueId}", cancellationToken);
        }

        protected async Task<TRsp> PutItemAsync<TRsp>(string path, T item, CancellationToken cancellationToken)
        {
            return await AuthWebClient.PutAsync<TRsp>(path, item, cancellationToken);
        }




        #endregion
    }
}
