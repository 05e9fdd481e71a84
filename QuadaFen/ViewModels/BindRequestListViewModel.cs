/*
 * Keeps a paged, observable list of bind requests for one page type, fetched from the equipment
 * data store using the search criteria and dealer held by a shared filter view model. The
 * constructor starts the first load, and both the reload and next-page commands take the same
 * semaphore without waiting, so at most one load runs and a request made during a load is dropped,
 * not queued. Each fetch appends rows, then sets the server total, the fully-loaded flag and a
 * title with the count. OnAppearing records the navigation depth, which ItemTapped checks before
 * pushing a detail page. A network-state message switches the empty-list tip between offline and
 * no-data text.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using QuadaFen.Services;
using QuadaFen.Views;
using System;
using QuadaFen.Util;
using QuadaFen.Api.Dto;
using QuadaFen.Resources;

namespace QuadaFen.ViewModels
{
    /// <summary>
    /// Paged list of bind requests for one page type, filtered by the shared filter view model.
    /// </summary>
    public class BindRequestListViewModel : BaseViewModel
    {
        /// <summary>
        /// Navigation stack depth saved by OnAppearing; ItemTapped compares the live depth with it.
        /// Until OnAppearing runs it stays 0.
        /// </summary>
        int currentPageLevel;

        public string PageType { get; set; }

        public ObservableCollection<BindRequest> BindRequestListItems { get; set; }

        readonly EquipmentDataStore DataStore;
        readonly BindRequestFilterViewModel bindRequestFilterViewModel;

        private int id;
        public int Id
        {
            get { return id; }
            set
            {
                SetProperty(ref id, value);
                // Setting Id starts a fire-and-forget lookup; its result is discarded.
                LoadItemById(value);
            }
        }

        private int count;
        public int Count
        {
            get { return count; }
            set
            {
                SetProperty(ref count, value);
                // HasValue follows the total count from the server, not the number of rows loaded.
                HasValue = value > 0;
            }
        }

        private bool isFullyLoaded;
        public bool IsFullyLoaded
        {
            get { return isFullyLoaded; }
            set
            {
                SetProperty(ref isFullyLoaded, value);
            }
        }

        private bool hasValue;
        public bool HasValue
        {
            get { return hasValue; }
            set
            {
                SetProperty(ref hasValue, value);
            }
        }

        private bool isLoadingNextPage;
        public bool IsLoadingNextPage
        {
            get { return isLoadingNextPage; }
            set
            {
                SetProperty(ref isLoadingNextPage, value);
            }
        }

        private bool isOffline;
        public bool IsOffline
        {
            get { return isOffline; }
            set
            {
                SetProperty(ref isOffline, value);
            }
        }

        /// <summary>
        /// One permit shared by the full load and the next-page load; both take it with Wait(0), so
        /// a second caller returns at once instead of waiting.
        /// </summary>
        readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);

        private string listTips = AppResources.EquipmentNoDataTips;
        public String ListTips
        {
            get { return listTips; }
            set
            {
                SetProperty(ref listTips, value);
            }
        }

        public BindRequestListViewModel(string pageType, BindRequestFilterViewModel filterVM)
        {
            Logger.o.Info($"BindRequestListViewModel");

            PageType = pageType;
            Title = Util.Utility.GetEquipmentPageType(PageType);
            bindRequestFilterViewModel = filterVM;

            BindRequestListItems = new ObservableCollection<BindRequest>();

            DataStore = Util.Utility.GetEquipmentDataStore();

            // The first load is started but not awaited here; the task is kept so callers can
            // await it. Exceptions inside the load are logged by ExecuteLoadItemsCommand, not
            // thrown.
            Initialization = InitializeAsync();

            // Refresh the list tips when network state changed.
            MessagingCenter.Subscribe<string>(this, "NetworkStateChanged", (app) =>
            {
                // The string payload of the message is not used; every message re-reads the
                // offline flag.
                RefreshListTips();
            });
        }

        public Task Initialization { get; private set; }
        protected async Task InitializeAsync()
        {
            Logger.o.Info($"BindRequestListViewModel.InitializeAsync");

             await ExecuteLoadItemsCommand();
        }

        public void OnAppearing()
        {
            // Called when the page shows, so the saved depth is the list page's own level.
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public void OnDisAppearing()
        {
        }

        public async Task ExecuteLoadItemsCommand(bool isReload = false)
        {
            Logger.o.Info($"BindRequestListViewModel.ExecuteLoadItemsCommand");

            // Use 0 instead of -1 for non blocking call.
            if (!runningSemaphore.Wait(0))
                return;

            IsBusy = true;
            // Cleared before loading so it stays false until GetPagedList recomputes it; if the
            // fetch throws it remains false.
            IsFullyLoaded = false;

            try
            {
                // Emptying the list first makes GetPagedList request from offset 0.
                BindRequestListItems.Clear();
                await GetPagedList(false, isReload);
            }
            catch (Exception ex)
            {
                Logger.o.Error(ex);
            }
            finally
            {
                IsBusy = false;
                IsLoadingNextPage = false;
                // Released in finally so a failed fetch does not keep the permit and block every
                // later load.
                runningSemaphore.Release();
            }
        }

        public Command ReloadItemsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await ExecuteLoadItemsCommand(true);
                });
            }
        }

        public Command LoadNextPageCommand
        {
            get
            {
                return new Command(async () =>
                {
                    Logger.o.Info($"BindRequestListViewModel.LoadNextPageCommand");

                    // Has next page.
                    if (BindRequestListItems.Count < Count)
                    {
                        // Use 0 instead of -1 for non blocking call. 
                        if (!runningSemaphore.Wait(0))
                            return;

                        IsLoadingNextPage = true;

                        try
                        {
                            await GetPagedList(true);
                        }
                        catch (Exception ex)
                        {
                            Logger.o.Error(ex);
                        }
                        finally
                        {
                            IsBusy = false;
                            IsLoadingNextPage = false;
                            runningSemaphore.Release();
                        }
                    }
                });
            }
        }

        private async Task GetPagedList(bool isNextPage, bool isReload = false)
        {
            Logger.o.Info($"BindRequestListViewModel.GetPagedList");

            IsOffline = false;

            if (!isNextPage)
            {
                BindRequestListItems.Clear();
            }

            // Page size is 10. The offset is the number of rows already loaded, so appending rows
            // moves the offset forward.
            var bindRequestList = await DataStore.GetBindRequestsByParameters (Consts.UIConfig.ListPageSize, BindRequestListItems.Count, bindRequestFilterViewModel.SearchCriteria, PageType, bindRequestFilterViewModel.Dealer);
            // Amount is the total reported by the server, not the number of rows in this page.
            if (bindRequestList.Data != null && bindRequestList.Amount > 0)
            {
                // Update the list.
                foreach (var item in bindRequestList.Data)
                {
                    BindRequestListItems.Add(item);
                }

                // Update the total count.
                Count = bindRequestList.Amount;
            }
            else
            {
                // A null or empty result resets the total, so HasValue becomes false.
                Count = 0;
            }

            // Needs at least one row. An empty list is never counted as fully loaded.
            IsFullyLoaded = (BindRequestListItems != null && BindRequestListItems.Count >= 1 && BindRequestListItems.Count >= Count);

            // Example: a total of 25 appends " (25)" to the page-type title; an empty result shows
            // " (0)".
            Title = Util.Utility.GetEquipmentPageType(PageType) + $" ({Count})";
        }

        public Command<BindRequest> ItemTapped
        {
            get
            {
                return new Command<BindRequest>(async (BindRequest item) =>
                {
                    Logger.o.Info($"BindRequestListViewModel.ItemTapped");

                    if (item == null)
                        return;

                    // A deeper stack than at OnAppearing means a page is already pushed, so
                    // repeated taps do not push a second detail page.
                    if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
                        return;

                    // Only the item's Id is passed to the detail page.
                    await Shell.Current.Navigation.PushAsync(new BindRequestDetailPage(item.Id));
                });
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or see its failures; any exception from the
        /// lookup is caught here.
        /// </summary>
        public async void LoadItemById(int id)
        {
            Logger.o.Info($"BindRequestListViewModel.LoadItemById");

            try
            {
                var item = await Util.Utility.GetEquipmentDataStore().GetBindRequestById(id);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the empty-list message according to the offline flag.
        /// </summary>
        public void RefreshListTips()
        {
            // Offline mode.
            if (Util.Utility.GetIsOfflineFlag())
            {
                // IsOffline is also reset to false at the start of every fetch, so it only stays
                // true until the next load.
                IsOffline = true;
                ListTips = AppResources.EquipmentNoNetworkTips;
            }
            else
            {
                IsOffline = false;
                ListTips = AppResources.EquipmentNoDataTips;
            }
        }
    }
}
