/*
 * Drives a paged notice search list whose filters the view supplies: a search text, plus type,
 * publish-date and expire-date filters that are each applied only when their confirmed flag is
 * set. A first-page load clears Items and fetches from offset zero, while a next-page load appends
 * using the current item count as the offset and a fixed page size. Both paths check connectivity
 * first and empty the list when offline. They also share one semaphore taken without waiting, so a
 * load requested while another runs is dropped. Selecting an item navigates to a detail page
 * unless a page has already been pushed above this one.
 */
using QuadaFen.Api.Dto;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class SearchNotificationDetailViewModel : BaseViewModel
    {
        public ObservableCollection<NoticesItem> Items { get; set; }
        public Command SearchItemCommand { get; }
        public Command SaveCommand { get; }
        public Command CancelCommand { get; }
        public Command<NoticesItem> ItemTapped { get; }
        public Command SearchCommand { get; }

        public Command ReloadItemsCommand { get; }
        public Command LoadNextPageCommand { get; }

        private NoticesItem _selectedItem;
        
        private bool isFullyLoaded;
        private bool isLoadingNextPage;
        private bool isOffline;
        private bool isNotificationTypeConfirmed;
        private bool isPublishDateConfirmed;
        private bool isExpireDateConfirmed;
        private int count;
        private string searchCriteria;
        private string filterCategory;
        private string notificationType;
        private string publishDateType;
        private string expireDateType;
        private bool isNotificationTypeVisible;
        private bool isPublishDateVisible;
        private bool isOtherPublishDateVisible;
        private bool isOtherExpireDateVisible;
        private bool isExpireDateVisible;
        private DateTime? publishDateFrom;
        private DateTime? publishDateTo;
        private DateTime? expireDateFrom;
        private DateTime? expireDateTo;

        /// <summary>
        /// Setting an item also starts navigation through OnItemSelected; that method is async
        /// void, so the setter returns at its first await rather than after navigation completes.
        /// </summary>
        public NoticesItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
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


        /// <summary>
        /// Starts true so no empty state shows before the first load; LoadNoticeListPage sets it
        /// true on entry and false when the store returns no list or no items, and the offline
        /// branches set it false.
        /// </summary>
        private bool hasValue = true;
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


        public bool IsNotificationTypeConfirmed { 
            get => isNotificationTypeConfirmed;
            set => SetProperty(ref isNotificationTypeConfirmed, value);
        }

        public bool IsPublishDateCofirmed
        {
            get => isPublishDateConfirmed;
            set => SetProperty(ref isPublishDateConfirmed, value);
        }

        public bool IsExpireDateCofirmed
        {
            get => isExpireDateConfirmed;
            set => SetProperty(ref isExpireDateConfirmed, value);
        }

        public int Count { get => count; set => SetProperty(ref count, value); }

        public string SearchCriteria { get => searchCriteria; set => SetProperty(ref searchCriteria, value); }

        public string FilterCategory
        {
            get => filterCategory;
            set => SetProperty(ref filterCategory, value);
        }

        public string NotificationType { get => notificationType; set => SetProperty(ref notificationType, value); }

        public string PublishDateType { get => publishDateType; set => SetProperty(ref publishDateType, value); }

        public string ExpireDateType { get => expireDateType; set => SetProperty(ref expireDateType, value); }

        public bool IsNotificationTypeVisible { 
            get => isNotificationTypeVisible;
            set => SetProperty(ref isNotificationTypeVisible, value); 
        }

        public bool IsPublishDateVisible { 
            get => isPublishDateVisible;
            set => SetProperty(ref isPublishDateVisible, value);
        }

        public bool IsOtherPublishDateVisible { 
            get => isOtherPublishDateVisible; 
            set => SetProperty(ref isOtherPublishDateVisible, value);
        }

        public bool IsOtherExpireDateVisible { 
            get => isOtherExpireDateVisible;
            set => SetProperty(ref isOtherExpireDateVisible, value);
        }

        public bool IsExpireDateVisible { 
            get => isExpireDateVisible;
            set => SetProperty(ref isExpireDateVisible, value);
        }
        public DateTime? PublishDateFrom { get => publishDateFrom; set => SetProperty(ref publishDateFrom, value); }
        public DateTime? PublishDateTo {
            get => publishDateTo;
            set => SetProperty(ref publishDateTo, value);
        }

        public DateTime? ExpireDateFrom {
            get => expireDateFrom;
            set => SetProperty(ref expireDateFrom, value);
        }
        public DateTime? ExpireDateTo {
            get => expireDateTo;
            set => SetProperty(ref expireDateTo, value);
        }

        public Task Initialization { get; private set; }

        /// <summary>
        /// Navigation stack depth recorded in OnAppearing; OnItemSelected compares the current
        /// depth with it to ignore taps once another page sits above this one.
        /// </summary>
        public int CurrentPageLevel { get; set; }

        /// <summary>
        /// Runs the same path as a reload, including the connectivity check and the semaphore gate.
        /// </summary>
        protected async Task InitializeAsync()
        {
            await ExecuteLoadItemsCommand();
        }

        public ObservableCollection<NoticesItem> NotificationItems { get; set; }

        private readonly NoticesDataStore DataStore = new NoticesDataStore();

        /// <summary>
        /// An initial count of 1 makes this a single-entry gate, and callers use Wait(0), which
        /// returns false immediately instead of blocking.
        /// </summary>
        private readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);

        public SearchNotificationDetailViewModel()
        {
            Logger.o.Info("NoticesViewModel()");

            IsFullyLoaded = false;
            IsBusy = false;

            Items = new ObservableCollection<NoticesItem>();
            // The commands invoke these async handlers without awaiting them, so each load method
            // catches its own exceptions and resets its own progress flags.
            ReloadItemsCommand = new Command(async () => await OnReloadItemsCommand());
            LoadNextPageCommand = new Command(async () => await OnLoadNextPageCommand());
        }
        public void OnAppearing()
        {
            // Recorded on every appearance, so after returning from a detail page the stored depth
            // matches the stack again and taps navigate.
            this.CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        async void OnItemSelected(NoticesItem item)
        {
            Logger.o.Info("NoticesViewModel.OnItemSelected");

            // A null value, for example when the selection is cleared, returns without navigating.
            if (item == null)
            {
                return;
            }

            //防止连点
            if (Shell.Current.Navigation.NavigationStack.Count > this.CurrentPageLevel)
            {
                return;
            }

            // This will push the NotificationDetailPage onto the navigation stack
            await Shell.Current.GoToAsync($"NotificationDetailPage?ItemId={item.Id}");
        }

        public async Task OnReloadItemsCommand()
        {
            await ExecuteLoadItemsCommand(true);
        }

        /// <summary>
        /// Both the initial load and a reload call LoadNoticeListPage(false), which clears Items
        /// before fetching the first page.
        /// </summary>
        public async Task ExecuteLoadItemsCommand(bool isReload = false)
        {
            Logger.o.Info("NoticesViewModel.ExecuteLoadItemsCommand");

            // Connectivity is checked before the semaphore is taken, and the offline branch below
            // runs without the semaphore.
            IsOffline = await Utility.IsOffline();

            if (!IsOffline)
            {
                // If another first-page or next-page load holds the semaphore, this request ends
                // here and is not queued.
                if (!runningSemaphore.Wait(0))
                {
                    return;
                }
                IsBusy = true;
                IsFullyLoaded = false;

                try
                {
                    await LoadNoticeListPage(false);

                }
                catch (Exception ex)
                {
                    // Any exception, not only a network failure, shows the network-error toast and
                    // is logged.
                    await PopupToast.Display(AppResources.NetworkConnectionError);
                    Logger.o.Error(ex);
                }
                finally
                {
                    IsBusy = false;
                    // Released in finally so a failed load does not block every later load.
                    runningSemaphore.Release();
                }
            }
            else
            {
                // Offline resets the list to its empty state: no items, Count 0, HasValue false
                // and both progress flags cleared.
                Items.Clear();
                this.Count = 0;
                HasValue = false;
                IsBusy = false;
                IsLoadingNextPage = false;
            }
        }

        /// <summary>
        /// Returns the fetched page, or null when no filter is active or the store returns no list.
        /// Because a first page clears Items first, the Items.Count offset it passes is 0 for a
        /// first page and the number already shown for a next page.
        /// </summary>
        private async Task<IEnumerable<NoticesItem>> LoadNoticeListPage(bool isNextPage)
        {
            HasValue = true;
            

            Logger.o.Info("NoticesViewModel.LoadNoticeListPage");

            if (!isNextPage)
            {
                if (Items != null)
                {
                    Items.Clear();
                }
            }

            // A search needs at least one confirmed filter or a non-empty search text; otherwise
            // only a tip toast is shown, and on a first-page load Items has already been cleared.
            if (IsNotificationTypeConfirmed || IsPublishDateCofirmed || IsExpireDateCofirmed || !string.IsNullOrEmpty(this.searchCriteria))
            {
                // Unconfirmed filters are sent as an empty type and null dates, even when the view
                // holds values for them.
                var notificationType = string.Empty;
                DateTime? publishFromDate = null;
                DateTime? publishToDate = null;
                DateTime? expireFromDate = null;
                DateTime? expireToDate = null;
                if (IsNotificationTypeConfirmed)
                {
                    notificationType = NotificationType;
                }
                if (IsPublishDateCofirmed)
                {
                    publishFromDate = PublishDateFrom;
                    publishToDate = PublishDateTo;
                }
                if (IsExpireDateCofirmed)
                {
                    expireFromDate = ExpireDateFrom;
                    expireToDate = ExpireDateTo;
                }

                // With 20 items already shown, a next-page request starts at offset 20 and asks
                // for ListPageSize items.
                var result = await DataStore.GetItemsByConditionsAsync(SearchCriteria, notificationType, publishFromDate, publishToDate, expireFromDate, expireToDate, Items.Count, Consts.UIConfig.ListPageSize);
                if (result.NoticeList == null)
                {
                    HasValue = false;
                    return null;
                }

                // Count takes result.amount, which the completeness check below and
                // OnLoadNextPageCommand compare with Items.Count.
                if (result.NoticeList != null && result.amount > 0)
                {
                    foreach (var item in result.NoticeList)
                    {
                        Items.Add(item);
                    }

                    this.Count = result.amount;
                }
                else
                {
                    // A returned list with amount 0 is treated as an empty result.
                    HasValue = false;
                    this.Count = 0;
                }
                // True only when at least one item is present and Items.Count is not below Count:
                // Count 45 with 40 shown gives false, 45 shown gives true, and an empty result
                // stays false.
                IsFullyLoaded = Items != null && Items.Count >= 1 && !(Items.Count < this.Count);
                return result.NoticeList;
            }
            else
            {
                await PopupToast.Display(AppResources.NoticeTips);
                return null;
            }
        }

        public async Task OnLoadNextPageCommand()
        {
            Logger.o.Info("NoticesViewModel.OnLoadNextPageCommand");

            IsOffline = await Utility.IsOffline();

            if (!IsOffline)
            {
                // Stops once every counted item is shown, which also covers Count 0 before any
                // search has returned results.
                if (Items.Count >= Count)
                {
                    return;
                }
                if (!runningSemaphore.Wait(0))
                {
                    return;
                }
                // Only the next-page indicator is raised here, not IsBusy, although the finally
                // block clears both.
                IsLoadingNextPage = true;
                
                try
                {
                    await LoadNoticeListPage(true);
                }
                catch (Exception ex)
                {
                    // Next-page failures are only logged, with no toast, unlike the first-page
                    // load.
                    Logger.o.Error(ex);
                }
                finally
                {
                    IsLoadingNextPage = false;
                    IsBusy = false;
                    runningSemaphore.Release();
                }
            }
            else
            {
                Items.Clear();
                this.Count = 0;
                HasValue = false;
                IsBusy = false;
                IsLoadingNextPage = false;
            }
        }
    }
}
