/*
 * Shows a paged list of equipment whose query is built from the filter selections held in the
 * EquipmentFilterViewModel given to the constructor. ExecuteLoadItemsCommand clears the list and
 * fetches the first page, and LoadNextPageCommand appends the following page using the current
 * item count as the offset. Both run GetPagedList under one SemaphoreSlim, so only one fetch is in
 * flight at a time. GetPagedList maps each response row to an EquipmentList, updates the total,
 * online and offline counts, decides IsFullyLoaded and refreshes the empty-list tip. Row tap
 * commands push detail, manual, trajectory and fault pages, guarded by the stack depth recorded in
 * OnAppearing.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using QuadaFen.Api.Dto;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace QuadaFen.ViewModels
{
    public class EquipmentListViewModel : BaseViewModel
    {
        /// <summary>
        /// An initial count of 1 makes this a mutex. Callers use Wait(0), which returns false at
        /// once when a fetch is already running, so overlapping loads are dropped rather than
        /// queued.
        /// </summary>
        private readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Navigation stack depth recorded by OnAppearing. Row commands refuse to push when the
        /// stack is deeper than this. Until OnAppearing sets it, the value 0 blocks pushes from any
        /// non-empty stack.
        /// </summary>
        int currentPageLevel;

        public string PageType { get; set; }

        public ObservableCollection<EquipmentList> EquipmentListItems { get; set; }
        private readonly EquipmentDataStore DataStore;

        private readonly EquipmentFilterViewModel equipmentFilterViewModel;

        string serialNumber;
        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                SetProperty(ref serialNumber, value);
                // Each assignment starts a fire-and-forget lookup through LoadItemBySerialNumber,
                // and the setter returns before that lookup finishes.
                LoadItemBySerialNumber(value);
            }
        }

        int count;
        /// <summary>
        /// HasValue follows Count and is true only for a positive total.
        /// </summary>
        public int Count { get { return count; } set { SetProperty(ref count, value); HasValue = value > 0; } }

        bool isFullyLoaded;
        public bool IsFullyLoaded { get { return isFullyLoaded; } set { SetProperty(ref isFullyLoaded, value); } }

        bool hasValue;
        public bool HasValue { get { return hasValue; } set { SetProperty(ref hasValue, value); } }

        bool isLoadingNextPage;
        public bool IsLoadingNextPage { get { return isLoadingNextPage; } set { SetProperty(ref isLoadingNextPage, value); } }

        bool isOffline;
        public bool IsOffline { get { return isOffline; } set { SetProperty(ref isOffline, value); } }

        string listTips = AppResources.EquipmentNoBindingTips;
        public string ListTips { get { return listTips; } set { SetProperty(ref listTips, value); } }

        bool hasSearchCriteria;
        public bool HasSearchCriteria { get { return hasSearchCriteria; } set { SetProperty(ref hasSearchCriteria, value); } }


        public bool MinorEndCustomer { get { return minorEndCustomer; } set { SetProperty(ref minorEndCustomer, value); } }
        /// <summary>
        /// Field initializer that reads the signed-in user's type once, at construction. It is true
        /// only for the exact string "EndCustomer2".
        /// </summary>
        bool minorEndCustomer = AuthService.I.UserProfile.UserType.Equals("EndCustomer2");

        string equipmentStatus = "All";
        public string EquipmentStatus { get => equipmentStatus; set => SetProperty(ref equipmentStatus, value); }

        int offlineCount;
        /// <summary>
        /// OnPropertyChanged is called explicitly after SetProperty, so a notification is raised
        /// even when the value is unchanged; OnlineCount does the same.
        /// </summary>
        public int OfflineCount { get => offlineCount; set { SetProperty(ref offlineCount, value); OnPropertyChanged("OfflineCount"); } }

        int onlineCount;
        public int OnlineCount { get => onlineCount; set { SetProperty(ref onlineCount, value); OnPropertyChanged("OnlineCount"); } }

        string status = "";
        public string Status
        {
            get => status;
            set => SetProperty(ref status, value);
        }

        public EquipmentListViewModel(EquipmentFilterViewModel filterVM)
        {
            Logger.o.Info("EquipmentListViewModel()");

            equipmentFilterViewModel = filterVM;

            EquipmentListItems = new ObservableCollection<EquipmentList>();
            DataStore = Utility.GetEquipmentDataStore();
            Initialization = InitializeAsync();

            // Only "RefreshList" messages whose sender string is one of these two names reload the
            // list. The reload starts again from the first page with isReload false.
            MessagingCenter.Subscribe<string>(this, "RefreshList", async (sender) =>
            {
                if (sender.Equals("EquipmentListViewModel") || sender.Equals("EquipmentDetailTabbedPage"))
                {
                    await ExecuteLoadItemsCommand(false);
                }
            });

            // A connectivity change only swaps the tip text; the list itself is not reloaded.
            MessagingCenter.Subscribe<string>(this, "NetworkStateChanged", (app) =>
            {
                RefreshListTips();
            });
        }

        public Task Initialization { get; private set; }

        /// <summary>
        /// The constructor's initial load goes through the same semaphore, so a RefreshList message
        /// arriving while it runs is dropped.
        /// </summary>
        protected async Task InitializeAsync()
        {
            Logger.o.Info("EquipmentListViewModel.InitializeAsync");
            await ExecuteLoadItemsCommand(false);
        }

        public void OnAppearing()
        {
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count();
        }

        public void OnDisAppearing()
        {
        }

        public async Task ExecuteLoadItemsCommand(bool isReload = false)
        {
            Logger.o.Info("EquipmentListViewModel.ExecuteLoadItemsCommand");
            //只允许一个线程进入
            if (!runningSemaphore.Wait(0))
                return;
            IsBusy = true;

            // IsFullyLoaded is reset before the list is emptied, so nothing treats the list as
            // complete while the reload is under way.
            IsFullyLoaded = false;

            try
            {
                // Clearing first makes GetPagedList request offset 0. If the fetch throws, the
                // error is logged and the list stays empty.
                EquipmentListItems.Clear();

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
                // Released in finally so an exception from the fetch cannot leave the semaphore
                // held, which would block every later load.
                runningSemaphore.Release();
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command. This variant passes isReload true,
        /// unlike the constructor and message-driven loads.
        /// </summary>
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
                    Logger.o.Info("EquipmentListViewModel.LoadNextPageCommand");
                    // A next page is fetched only while fewer items are loaded than the server
                    // total. For example, 20 of 45 loaded asks for more, and 45 of 45 does
                    // nothing.
                    if (EquipmentListItems.Count < Count)
                    {
                        //只允许一个线程进入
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
                            // IsBusy is cleared here too, although only the full reload sets it.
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
            Logger.o.Info("EquipmentListViewModel.GetPagedList");
            if (!isNextPage)
                EquipmentListItems.Clear();
            // The page request uses size Consts.UIConfig.ListPageSize and an offset equal to the
            // items already loaded. With a page size of 20, the first call asks from 0 and the
            // next from 20. Filter values are read at call time, so changes made in the filter
            // view model apply to the next fetch.
            EquipmentListDto resp = await DataStore.GetEquipmentsByParameters(Consts.UIConfig.ListPageSize,
                                                                                     EquipmentListItems.Count,
                                                                                     equipmentFilterViewModel.Status,
                                                                                     equipmentFilterViewModel.EquipmentStatus,
                                                                                     equipmentFilterViewModel.SearchCriteria,
                                                                                     equipmentFilterViewModel.DealerId,
                                                                                     equipmentFilterViewModel.MachineModelId,
                                                                                     equipmentFilterViewModel.MachineType,
                                                                                     equipmentFilterViewModel.TotalHoursMin,
                                                                                     equipmentFilterViewModel.TotalHoursMax,
                                                                                     equipmentFilterViewModel.LocationCode);

            // When Data is null or Amount is zero, no rows are added and all three counts are set
            // to 0.
            if (resp.Data != null && resp.Amount > 0)
            {
                foreach (Api.Dto.Equipments item in resp.Data)
                {
                    // IsFault is true for any value other than the string "0", null included. A
                    // null TotalHours shows "-"; otherwise it is formatted with "F", e.g. 1234.5
                    // becomes "1234.50" in a culture with two default decimals and a dot
                    // separator. Role flags are checked again for every row.
                    var model = new EquipmentList()
                    {
                        IsUnfold = true,
                        New = item.New,
                        IsFault = item.IsFault != "0",
                        SerialNumber = item.SerialNumber,
                        Model = item.Model,
                        NameNote = item.NameNote,
                        EquipmentType = item.EquipmentType,
                        Dealer = item.Dealer,
                        TotalHours = item.TotalHours == null ? "-" : String.Format("{0:F}", item.TotalHours),
                        Status = item.Status,
                        Location = item.Location,
                        LocationTime = item.LocationTime,
                        HasEBookViewRole = Utility.HasEBookViewRole(),
                        HasServiceManualViewRole = Utility.HasServiceManualViewRole(),
                    };
                    EquipmentListItems.Add(model);
                }
                Count = resp.Amount;
                OnlineCount = resp.Online;
                OfflineCount = resp.Offline;
            }
            else
            {
                Count = 0;
                OnlineCount = 0;
                OfflineCount = 0;
            }

            // Fully loaded needs at least one row and a loaded count reaching Count, so an empty
            // result stays false. For example, 40 of 45 gives false and 45 of 45 gives true.
            if (EquipmentListItems != null && EquipmentListItems.Count >= 1 &&
                EquipmentListItems.Count >= Count)
            {
                IsFullyLoaded = true;
            }
            else
            {
                IsFullyLoaded = false;
            }

            // The tip is recalculated after every page so it matches the current connectivity and
            // search state.
            RefreshListTips();
        }

        public Command<EquipmentList> HeadlineTapped
        {
            get
            {
                return new Command<EquipmentList>((item) =>
                {
                    Logger.o.Info("EquipmentListViewModel.HeadlineTapped");
                    if (item == null)
                        return;
                    // Removing and reinserting at the same index makes the collection raise remove
                    // and add notifications, so bound views redraw that row with the toggled
                    // IsUnfold.
                    var index = EquipmentListItems.IndexOf(item);
                    EquipmentListItems.RemoveAt(index);
                    item.IsUnfold = !item.IsUnfold;
                    EquipmentListItems.Insert(index, item);
                });
            }
        }

        public Command<EquipmentList> ItemTapped
        {
            get
            {
                return new Command<EquipmentList>(async (item) =>
                 {
                     Logger.o.Info("EquipmentListViewModel.ItemTapped");
                     if (item == null)
                         return;
                     // If the stack has grown since OnAppearing, a page was already pushed from
                     // this list, so a repeated tap is ignored.
                     if (Shell.Current.Navigation.NavigationStack.Count() > currentPageLevel)
                         return;
                     await Shell.Current.Navigation.PushAsync(new EquipmentDetailTabbedPage(item.SerialNumber));
                 });

            }
        }

        //e-manual
        public Command<EquipmentList> ItemEBookTapped
        {
            get
            {
                return new Command<EquipmentList>(async (item) =>
                {
                    Logger.o.Info("EquipmentListViewModel.ItemEBookTapped");
                    if (item == null)
                        return;
                    if (Shell.Current.Navigation.NavigationStack.Count() > currentPageLevel)
                        return;
                    // A null or empty Model or SerialNumber is passed to the e-book page as "".
                    var model = "";
                    if (!String.IsNullOrEmpty(item.Model))
                        model = item.Model;
                    var equipmentNo = "";
                    if (!string.IsNullOrEmpty(item.SerialNumber))
                        equipmentNo = item.SerialNumber;
                    await Shell.Current.Navigation.PushAsync(new MachineEBookQueryResultPage(model, equipmentNo));
                });
            }
        }


        //service-manual
        public Command<EquipmentList> ItemServiceManualTapped
        {
            get
            {
                return new Command<EquipmentList>(async (item) =>
                {
                    Logger.o.Info("EquipmentListViewModel.ItemServiceManualTapped");
                    if (item == null)
                        return;
                    if (Shell.Current.Navigation.NavigationStack.Count() > currentPageLevel)
                        return;
                    var service = "";
                    // Model plus "-" and the first three characters of SerialNumber, e.g. "X1" and
                    // "ABC123" give "X1-ABC". With no serial the value is just Model, and with no
                    // Model it stays "". SerialNumber must be at least three characters here,
                    // since Substring(0, 3) throws otherwise.
                    if (!String.IsNullOrEmpty(item.Model))
                    {
                        if (!string.IsNullOrEmpty(item.SerialNumber))
                            service = item.Model + "-" + item.SerialNumber.Substring(0, 3);
                        else
                            service = item.Model;
                    }
                    var equipmentNo = "";
                    if (!string.IsNullOrEmpty(item.SerialNumber))
                        equipmentNo = item.SerialNumber;
                    await Shell.Current.Navigation.PushAsync(new ServiceManualQueryPage(service, equipmentNo));
                });
            }
        }

        //trajectory
        public Command<EquipmentList> ItemTrajectoryTapped
        {
            get
            {
                return new Command<EquipmentList>(async (item) =>
                {
                    Logger.o.Info("EquipmentListViewModel.ItemTrajectoryTapped");
                    if (item == null)
                        return;
                    if (Shell.Current.Navigation.NavigationStack.Count() > currentPageLevel)
                        return;
                    // Same stack guard and empty-string fallback as the other row commands.
                    var equipmentNo = "";
                    if (!string.IsNullOrEmpty(item.SerialNumber))
                        equipmentNo = item.SerialNumber;
                    await Shell.Current.Navigation.PushAsync(new DrivingTrajectoryPage(equipmentNo));
                });
            }
        }

        //single fault
        public Command<EquipmentList> ItemFaultSingleTapped
        {
            get
            {
                return new Command<EquipmentList>(async (item) =>
                {
                    Logger.o.Info("EquipmentListViewModel.ItemFaultSingleTapped");
                    if (item == null)
                        return;
                    if (Shell.Current.Navigation.NavigationStack.Count() > currentPageLevel)
                        return;
                    // Same stack guard and empty-string fallback as the other row commands.
                    var equipmentNo = "";
                    if (!string.IsNullOrEmpty(item.SerialNumber))
                        equipmentNo = item.SerialNumber;
                    await Shell.Current.Navigation.PushAsync(new SingleFaultListPage(equipmentNo));
                });
            }
        }

        public async void LoadItemBySerialNumber(string SerialNumber)
        {
            Logger.o.Info("EquipmentListViewModel.LoadItemBySerialNumber");
            try
            {
                // The lookup's result is discarded and any exception is swallowed, so a failed
                // lookup never escapes this async void method.
                await Utility.GetEquipmentDataStore().GetEquipmentBySerialNumber(SerialNumber);
            }
            catch (Exception)
            {
            }
        }

        public void RefreshListTips()
        {
            // Offline takes precedence. When online, no search criteria shows the no-binding tip,
            // and search criteria with an empty result shows the no-data tip.
            if (Utility.GetIsOfflineFlag())
            {
                IsOffline = true;
                ListTips = AppResources.EquipmentNoNetworkTips;
            }
            else if (!Utility.GetIsOfflineFlag() && !HasSearchCriteria)
            {
                IsOffline = false;
                ListTips = AppResources.EquipmentNoBindingTips;
            }
            else
            {
                IsOffline = false;
                ListTips = AppResources.EquipmentNoDataTips;
            }
        }

    }
}
