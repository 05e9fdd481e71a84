/*
 * Shows the user's fences as a list, loaded from the fence data store with the shared filter view
 * model's search criteria, each DTO mapped to a FenceList row. A load starts at construction and
 * again on "RefreshList" messages from two named senders. A non-blocking SemaphoreSlim lets one
 * load run at a time, and extra requests are dropped rather than queued. Count, HasValue and
 * IsFullyLoaded are derived from the rows after each load. A Shell query value in Content shows an
 * alert popup once per distinct text, and tapping a row pushes the fence map page unless a page is
 * already above this one.
 */
using QuadaFen.Api.Dto;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    /// <summary>
    /// 围栏界面 逻辑
    /// </summary>
    [QueryProperty(nameof(Content), nameof(Content))]
    public class FenceListViewModel : BaseViewModel
    {
        #region 公共函数
        public ObservableCollection<FenceList> ListItems { get; set; }

        private string content;
        /// <summary>
        /// Filled by Shell navigation through the QueryProperty attribute. Every assignment calls
        /// LoadNotification, even when the text repeats, and that method then skips the repeat.
        /// </summary>
        public string Content
        {
            get => content;
            set
            {
                content = value;
                LoadNotification(value);
            }
        }

        /// <summary>
        /// Holds the last alert text shown, so LoadNotification can skip the same text arriving
        /// twice in a row.
        /// </summary>
        private string alertSn = string.Empty;
        /// <summary>
        /// 报警的sn
        /// </summary>
        public string AlertSn
        {
            get => alertSn;
            set => SetProperty(ref alertSn, value);
        }

        /// <summary>
        /// 总记录数量
        /// </summary>
        private int count;
        public int Count
        {
            get => count;
            set
            {
                SetProperty(ref count, value);
                // HasValue follows Count on every assignment: 0 gives false, 3 gives true.
                HasValue = value > 0;
            }
        }

        /// <summary>
        /// 终端数据已全部加载
        /// </summary>
        private bool isFullyLoaded = false;
        public bool IsFullyLoaded
        {
            get => isFullyLoaded;
            set
            {
                SetProperty(ref isFullyLoaded, value);
            }
        }

        private bool hasValue = false;
        /// <summary>
        /// 是否有数据
        /// </summary>
        public bool HasValue
        {
            get => hasValue;
            set => SetProperty(ref hasValue, value);
        }

        bool isLoadingNextPage = false;
        public bool IsLoadingNextPage
        {
            get => isLoadingNextPage;
            set => SetProperty(ref isLoadingNextPage, value);
        }

        bool isOffline = false;
        public bool IsOffline
        {
            get => isOffline;
            set => SetProperty(ref isOffline, value);
        }

        private bool hasSearchCriteria = false;
        /// <summary>
        /// 是否启用了搜索条件
        /// </summary>
        public bool HasSearchCriteria
        {
            get => hasSearchCriteria;
            set => SetProperty(ref hasSearchCriteria, value);
        }

        private string listTips = AppResources.EquipmentNoDataTips;

        public string ListTips
        {
            get => listTips;
            set => SetProperty(ref listTips, value);
        }

        /// <summary>
        /// 同步锁
        /// </summary>
        private readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(initialCount: 1);

        /// <summary>
        /// 保存当前页面层级
        /// </summary>
        private int currentPageLevel = 0;

        /// <summary>
        /// The filter view model is kept so that every load reads its current SearchCriteria.
        /// </summary>
        public FenceListViewModel(FenceListFilterViewModel filterVM)
        {
            Logger.o.Info("FenceListViewModel()");
            filterViewModel = filterVM;

            ListItems = new ObservableCollection<FenceList>();


            DataStore = Utility.GetFenceDataStore();

            // Starts the first load without awaiting it; callers can await Initialization to know
            // when it has finished.
            Initialization = InitializeAsync();

            MessagingCenter.Subscribe<string>(this, "RefreshList", async (sender) =>
            {
                // Only these two sender strings trigger a reload; RefreshList from any other
                // sender is ignored.
                if (sender.Equals("FenceListViewModel") || sender.Equals("FenceDetailMapPage"))
                {
                    await ExecuteLoadItemsCommand();
                }
            });

            MessagingCenter.Subscribe<string>(this, "NetworkStateChanged", (app) =>
            {
                // The payload is not read; any network change just re-evaluates the offline flag
                // and swaps the empty-list tip.
                RefreshListTips();
            });
        }

        #region 初始化

        /// <summary>
        /// 围栏存储
        /// </summary>
        private readonly FenceDataStore DataStore;

        /// <summary>
        /// 初始化任务
        /// </summary>
        public Task Initialization { get; private set; }

        /// <summary>
        /// Loads the items associated with this viewmodel (asynchronous).
        /// </summary>
        /// <returns>The items async.</returns>
        protected async Task InitializeAsync()
        {
            Logger.o.Info("FenceListViewModel()");
            await ExecuteLoadItemsCommand();
        }
        #endregion

        /// <summary>
        /// 过滤对象
        /// </summary>
        private readonly FenceListFilterViewModel filterViewModel;

        /// <summary>
        /// 界面可见时
        /// </summary>
        public void OnAppearing()
        {
            // 保存当前页面层级
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        /// <summary>
        /// 界面隐藏时
        /// </summary>
        public void OnDisAppearing()
        {

        }

        /// <summary>
        /// 弹出报警通知界面
        /// </summary>
        /// <param name="content"></param>
        public async void LoadNotification(string content)
        {
            Logger.o.Info("FenceListViewModel.LoadNotification");

            // Compared before AlertSn is updated. Receiving "A" then "A" shows one popup, while
            // "A", "B", "A" shows three.
            if (AlertSn == content)
            {
                return;
            }

            // Stored before the popup is awaited, so the same text arriving while the popup is
            // open is also skipped.
            AlertSn = content;

            try
            {
                // Any exception from the popup is caught and dropped; as an async void method,
                // nothing else would observe it.
                await PopupAlert.Display(AppResources.Alert, content, AppResources.Close, true);
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Executes the Command command factory method, defined in the viewmodel to define the actions to be 
        /// carried out when the Command is invoked.
        /// </summary>
        /// <param name="isReload">是否重新加载</param>
        /// <returns></returns>
        public async Task ExecuteLoadItemsCommand(bool isReload = false)
        {
            Logger.o.Info("FenceListViewModel.ExecuteLoadItemsCommand");

            // Wait(0) tries to take the semaphore without blocking. If a load or next-page fetch
            // holds it, this call returns at once instead of waiting, so overlapping refreshes
            // collapse into one.
            if (!runningSemaphore.Wait(0)) //同步锁，如果有其他线程在执行
            {
                return;
            }

            IsBusy = true;
            // Cleared before loading; GetPagedList sets it again from the new rows.
            IsFullyLoaded = false;
            try
            {
                ListItems.Clear();

                await GetPagedList(false, isReload);
            }
            catch (Exception e)
            {
                Logger.o.Error(e);
            }
            finally
            {
                // Runs on success and failure alike, so the busy flags drop and the semaphore is
                // released. Without Release, every later Wait(0) would refuse to load.
                IsBusy = false;
                IsLoadingNextPage = false;
                runningSemaphore.Release();
            }
        }

        /// <summary>
        /// 重新加载第一页
        /// </summary>
        public Command ReloadItemsCommand => new Command(async () => await ExecuteLoadItemsCommand(true));

        /// <summary>
        /// 加载下一页
        /// </summary>
        /// <returns></returns>
        public Command LoadNextPageCommand => new Command(async () =>
        {
            // The command is an expression-bodied property, so each read of LoadNextPageCommand
            // builds a new Command instance.
            Logger.o.Info("FenceListViewModel.LoadNextPageCommand");

            // Fetches only while fewer rows are shown than Count. With 10 rows and Count 10 the
            // tap does nothing and no semaphore is taken.
            if (ListItems.Count < Count)
            {
                if (!runningSemaphore.Wait(0)) //同步锁，如果有其他线程在执行
                {
                    return;
                }

                IsLoadingNextPage = true;

                try
                {
                    // Passing true keeps the current rows, so the returned items are appended
                    // after them.
                    await GetPagedList(true);
                }
                catch (Exception e)
                {
                    Logger.o.Error(e);
                }
                finally
                {
                    IsBusy = false;
                    IsLoadingNextPage = false;
                    runningSemaphore.Release();
                }
            }
        });

        public async Task<int> CheckFenceAmount()
        {
            var result = await DataStore.CheckFenceNumber();
            // Returns the length of the Data array from the fence number check, not the number of
            // rows in ListItems.
            return result.Data.Length;
        }

        private async Task GetPagedList(bool isNextPage, bool isReload = false)
        {
            Logger.o.Info("FaultListViewModel.GetPagedList");

            // A first-page load clears the rows; a next-page load keeps them.
            if (!isNextPage)
            {
                ListItems.Clear();
            }

            var result = await DataStore.GetFenceList(filterViewModel.SearchCriteria);

            // A null result or null Data adds nothing and leaves Count at its previous value.
            if (result != null && result.Data != null)
            {
                int itemCount = 0;

                foreach (FenceListItemDto item in result.Data)
                {
                    // Each row starts unfolded. A FenceStatus of "1" shows the On text; any other
                    // value, null included, shows Off.
                    FenceList fenceList = new FenceList()
                    {
                        IsUnfold = true,
                        FenceID = item.FenceID,
                        FenceName = item.FenceName,
                        FenceStatus = item.FenceStatus == "1" ? AppResources.On : AppResources.Off,
                        Numberofequipment = item.Numberofequipment,

                    };
                    ListItems.Add(fenceList);
                    itemCount++;
                }

                // Count is taken from the rows now held, so after a successful load IsFullyLoaded
                // is true whenever a row exists. For example, 4 rows give Count 4, and 4 >= 4.
                Count = ListItems.Count;
            }


            // Needs at least one row, so an empty list leaves IsFullyLoaded false even though 0 >=
            // 0.
            IsFullyLoaded = ListItems != null && ListItems.Count >= 1 && ListItems.Count >= Count;

            Logger.o.Info("IsFullyLoaded: " + IsFullyLoaded);
            Logger.o.Info("FaultListItems.Count: " + ListItems.Count);
        }

        /// <summary>
        /// 列表的折叠或展开（设备分组时）
        /// </summary>
        public Command<FenceList> HeadlineTapped => new Command<FenceList>((FenceList item) =>
        {

            Logger.o.Info("FenceListViewModel.HeadlineTapped");
            if (item == null)
                return;

            // Expects item to be one of ListItems; IndexOf gives -1 for any other object.
            int itemIndex = ListItems.IndexOf(item);

            // Removing and reinserting at the same index makes the ObservableCollection raise
            // change events, so the list redraws the row with its new IsUnfold value.
            ListItems.RemoveAt(itemIndex);
            item.IsUnfold = !item.IsUnfold;
            ListItems.Insert(itemIndex, item);

        });

        /// <summary>
        /// 列表点击
        /// </summary>
        public Command<FenceList> ItemTapped => new Command<FenceList>(async (FenceList item) =>
            {
                Logger.o.Info("FenceListViewModel.ItemTapped");

                if (item == null)
                    return;

                // 页面跳转时防止2次点击
                if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
                {
                    // Example: OnAppearing saved 1, and the first tap pushed the detail page, so
                    // the stack now holds 2. Since 2 > 1, a second tap returns here.
                    return;
                }

                // Opens the map page for the tapped fence, identified by its FenceID.
                await Shell.Current.Navigation.PushAsync(new FenceDetailMapPage(item.FenceID));
            });

        public void RefreshListTips()
        {
            // The offline flag picks the empty-list tip: the no-network text when offline, the
            // no-data text otherwise.
            if (Utility.GetIsOfflineFlag())
            {
                IsOffline = true;
                ListTips = AppResources.EquipmentNoNetworkTips;
            }
            else
            {
                IsOffline = false;
                ListTips = AppResources.EquipmentNoDataTips;
            }
        }
        #endregion
    }
}
