/*
 * Shows a paged list of notices of one type, loading the first page when constructed and further
 * pages on demand. Full loads and next-page loads first check connectivity, then take
 * runningSemaphore without waiting, so a request that arrives while another load runs is dropped
 * rather than queued. Count holds the server's total, which limits further pages and appears in
 * the title; IsFullyLoaded and HasValue report whether all rows, or any rows, were received.
 * Tapping an item navigates to the detail page, guarded by the navigation depth recorded in
 * OnAppearing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class NoticesViewModel : BaseViewModel
    {
        private NoticesItem _selectedItem;
        private bool hasValue = true;
        private bool isFullyLoaded;
        private bool isLoadingNextPage;
        private readonly NoticesDataStore DataStore = new NoticesDataStore();

        private readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);
        private bool isOffline;

        public ObservableCollection<NoticesItem> Items { get; set; }
        public string PageType { get; set; }
        private int count;
        public Command SearchItemCommand { get; }
        public Command<NoticesItem> ItemTapped { get; }
        public Command SearchCommand { get; }
        public Command ReloadItemsCommand { get; }
        public Command LoadNextPageCommand { get; }
        /// <summary>
        /// Navigation stack depth when this page last appeared; it is zero until OnAppearing runs,
        /// and then any non-empty stack blocks OnItemSelected.
        /// </summary>
        private int currentPageLevel;
        public NoticesItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // Selecting an item navigates at once; the constructor's null assignment is
                // harmless because OnItemSelected returns on null before touching Shell.
                OnItemSelected(value);
            }
        }
        public bool IsFullyLoaded
        {
            get => isFullyLoaded;
            set => SetProperty(ref isFullyLoaded, value);
        }
        public bool IsLoadingNextPage
        {
            get => isLoadingNextPage;
            set => SetProperty(ref isLoadingNextPage, value);
        }
        public bool HasValue
        {
            get => hasValue;
            set => SetProperty(ref hasValue, value);
        }
        public bool IsOffline
        {
            get => isOffline;
            set => SetProperty(ref isOffline, value);
        }
        public int Count
        {
            get => count;
            set => SetProperty(ref count, value);
        }
        public string SearchText { get; set; }
        public Task Initialization { get; private set; }
        protected async Task InitializeAsync()
        {
            await ExecuteLoadItemsCommand();
        }

        public NoticesViewModel(string noticeType)
        {
            Logger.o.Info("NoticesViewModel(" + noticeType + ")");
            PageType = noticeType;
            this.Title = Utility.GetNoticeTypeLabel(PageType);

            IsBusy = true;
            SelectedItem = null;
            IsFullyLoaded = false;
            Items = new ObservableCollection<NoticesItem>();
            ItemTapped = new Command<NoticesItem>(OnItemSelected);
           
            ReloadItemsCommand = new Command(async () => await OnReloadItemsCommand());
            LoadNextPageCommand = new Command(async () => await OnLoadNextPageCommand());

            // The first load starts here and is not awaited; callers can await Initialization.
            // IsBusy, set above, is cleared when that load finishes or finds the device offline.
            Initialization = InitializeAsync();
        }

        public void OnAppearing()
        {
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public async Task OnReloadItemsCommand()
        {

            await ExecuteLoadItemsCommand(true);
          
        }

        public async Task ExecuteLoadItemsCommand(bool isReload=false)
        {
            Logger.o.Info("NoticesViewModel.ExecuteLoadItemsCommand");
            // Connectivity is checked before the semaphore, so the offline branch clears the list
            // even while another load holds it.
            this.IsOffline = await Utility.IsOffline();
            if (!IsOffline)
            {

                // Wait(0) tries the semaphore without blocking; false means a load is already
                // running, and this request is dropped.
                if (!runningSemaphore.Wait(0))
                {
                    return;
                }
                IsBusy = true;
                IsFullyLoaded = false;
                Items.Clear();
                try
                {
                    Items.Clear();
                    await LoadNoticeListPage(false);
                }
                catch (Exception exception)
                {

                    // Only full loads show the network-error toast; next-page failures are only
                    // logged.
                    await Views.PopupToast.Display(AppResources.NetworkConnectionError, null);

                    Logger.o.Error(exception);
                }
                finally
                {
                    IsBusy = false;
                    // Released in finally so that a failed load does not cause every later load to
                    // be dropped.
                    runningSemaphore.Release();
                }
            }
            else
            {
                Items.Clear();
                Count = 0;
                HasValue = false;
                IsBusy = false;
                IsLoadingNextPage = false;
                this.Title = Utility.GetNoticeTypeLabel(PageType) + "\n" + string.Format(" ({0})", Count);
            }
          
        }

        private async void OnItemSelected(NoticesItem item)
        {
            Logger.o.Info("NoticesViewModel.OnItemSelected");
            if (item == null)
                return;
            // A deeper stack than when this page appeared means a page has already been pushed, so
            // repeated taps do not push a second detail page.
            if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
            {
                return;
            }
            await Shell.Current.GoToAsync($"NotificationDetailPage?ItemId={item.Id}");

        }
        public async Task OnLoadNextPageCommand()
        {
            Logger.o.Info("NoticesViewModel.OnLoadNextPageCommand");
            this.IsOffline = await Utility.IsOffline();
            if (!IsOffline)
            {
                // Fetches more only while fewer rows are held than the server's total; e.g. with
                // Count 45 and 45 items loaded, the call does nothing.
                if (Items.Count < Count)
                {
                    if (!runningSemaphore.Wait(0))
                    {
                        return;
                    }


                    IsLoadingNextPage = true;
                    try
                    {
                        await LoadNoticeListPage(true);
                    }
                    catch (Exception e)
                    {
                        Logger.o.Error(e);
                    }
                    finally
                    {
                        IsLoadingNextPage = false;
                        runningSemaphore.Release();
                    }

                }
            }
            else
            {
                Items.Clear();
                Count = 0;
                HasValue = false;
                IsBusy = false;
                IsLoadingNextPage = false;
                this.Title = Utility.GetNoticeTypeLabel(PageType) + "\n" + string.Format(" ({0})", Count);
            }
        }

        private async Task LoadNoticeListPage(bool isNextPage)
        {
            Logger.o.Info("NoticesViewModel.LoadNoticeListPage");
            HasValue = true;
            if (!isNextPage)
            {  
                Items.Clear();
            }           

            // The offset is the number of rows already held, so each next page continues where the
            // previous one ended.
            var response = await DataStore.GetItemsByConditionsAsync(this.SearchText, PageType, null, null, null, null, Items.Count, Consts.UIConfig.ListPageSize);
            // An empty page or a zero total sets Count to 0 and HasValue to false, even on a
            // next-page load that keeps its earlier rows.
            if ((response.NoticeList != null) && (response.amount > 0))
            {
                foreach (var selectedItem in response.NoticeList)
                {
                    Items.Add(selectedItem);
                }

               Count = response.amount;

            }
            else
            {
                HasValue = false;
                Count = 0;
            }

            // True when at least one row is held and no more remain; e.g. if a page held 20 rows
            // and the total were 45, loads give 20, 40 and then 45 rows, and only the third sets
            // it. An empty result leaves it false.
            IsFullyLoaded = Items != null && Items.Count >= 1 && !(Items.Count < Count);
            // Puts the total on a second line after the type label, shown as " (45)" for a Count
            // of 45.
            this.Title = Utility.GetNoticeTypeLabel(PageType) + "\n" + string.Format(" ({0})", Count);
        }



    }
}
