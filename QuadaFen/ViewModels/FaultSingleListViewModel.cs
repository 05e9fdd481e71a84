/*
 * Shows a paged list of fault records for one serial number. Pages come from the fault data store,
 * using the sort, grade, code and date choices held by the FaultSingleFilterViewModel passed in.
 * ExecuteLoadItemsCommand and LoadNextPageCommand both go through GetPagedList, and a shared
 * one-slot semaphore makes a second load return at once while another is running. Count holds the
 * server's total and ListItems the rows loaded so far; IsFullyLoaded is derived from the two. A
 * Shell query value for NewSerialNumber switches the filter to that serial and reloads, while a
 * network-state message only refreshes the empty-list tip.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuadaFen.Api;
using QuadaFen.Models;
using QuadaFen.Util;
using QuadaFen.Views;
using QuadaFen.Services;
using QuadaFen.Resources;
using Xamarin.Forms;
using QuadaFen.Api.Dto;

namespace QuadaFen.ViewModels
{
    [QueryProperty(nameof(NewSerialNumber), nameof(NewSerialNumber))]
    public class FaultSingleListViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken with Wait(0), which does not block: if a first-page or next-page load already
        /// holds it, a new request is dropped rather than queued.
        /// </summary>
        private readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Navigation stack depth captured in OnAppearing; ItemTapped compares against it so that
        /// only one detail page is pushed from this level.
        /// </summary>
        private int currentPageLevel;
        private readonly FaultDataStore DataStore;
        private string sortBy = "";
        private string faultGrade = "";
        private string faultCode = "";
        /// <summary>
        /// Text shown for an empty list; RefreshListTips switches it between the no-data and
        /// no-network texts.
        /// </summary>
        private string listTips = AppResources.EquipmentNoDataTips;
        private FaultSingleFilterViewModel faultFilterViewModel;

        public ObservableCollection<FaultListSingle> ListItems { get; set; }
        private string serialNumber;
        public string SerialNumber
        {
            get { return serialNumber; }
            set { SetProperty(ref serialNumber, value); }
        }

        private string newSerialNumber;

        /// <summary>
        /// Filled by Shell from the navigation query parameter of the same name. Setting it starts
        /// LoadNotification without awaiting it, and GetPagedList uses this value instead of the
        /// filter's serial number whenever it is non-empty.
        /// </summary>
        public string NewSerialNumber
        {
            get => newSerialNumber;
            set
            {
                newSerialNumber = value;
                LoadNotification(value);
            }
        }

        private int count;

        /// <summary>
        /// Total number of faults the server reports for the current query, not the number of rows
        /// loaded. Setting it also sets HasValue, so 0 makes HasValue false and any positive total
        /// makes it true.
        /// </summary>
        public int Count
        {
            get { return count; }
            set
            {
                SetProperty(ref count, value);
                HasValue = value > 0;
            }
        }

        private bool isFullyLoaded;

        /// <summary>
        /// True once the loaded rows reach Count; it is set at the end of GetPagedList.
        /// </summary>
        public bool IsFullyLoaded
        {
            get { return isFullyLoaded; }
            set { SetProperty(ref isFullyLoaded, value); }
        }

        private bool hasValue;

        public bool HasValue
        {
            get { return hasValue; }
            set { SetProperty(ref hasValue, value); }
        }

        private bool isLoadingNextPage;

        public bool IsLoadingNextPage
        {
            get => isLoadingNextPage;
            set => SetProperty(ref isLoadingNextPage, value);
        }

        private bool isOffline;

        public bool IsOffline
        {
            get => isOffline;
            set => SetProperty(ref isOffline, value);
        }

        public string SortBy
        {
            get { return sortBy; }
            set { SetProperty(ref sortBy, value); }
        }

        public string FaultGrade
        {
            get { return faultGrade; }
            set { SetProperty(ref faultGrade, value); }
        }

        public string FaultCode
        {
            get { return faultCode; }
            set { SetProperty(ref faultCode, value); }
        }

        public string ListTips
        {
            get
            {
                return listTips;
            }

            set
            {
                SetProperty(ref listTips, value);
            }
        }

        /// <summary>
        /// Same setup as the other constructor, but it does not start InitializeAsync, so nothing
        /// loads until ExecuteLoadItemsCommand is called or NewSerialNumber is set.
        /// </summary>
        public FaultSingleListViewModel(FaultSingleFilterViewModel filterVM, bool push)
        {
            Logger.o.Info("FaultListViewModel()");
            faultFilterViewModel = filterVM;
            ListItems = new ObservableCollection<FaultListSingle>();
            DataStore = Utility.GetFaultDataStore();

            Title = " " + faultFilterViewModel.SerialNumber + " " + AppResources.FaultList;

            // Each network-state message only re-evaluates the offline flag and tip text; the list
            // itself is not reloaded.
            MessagingCenter.Subscribe<string>(this, "NetworkStateChanged", (app) =>
            {
                RefreshListTips();
            });
        }

        public FaultSingleListViewModel(FaultSingleFilterViewModel filterVM)
        {
            Logger.o.Info("FaultListViewModel()");
            faultFilterViewModel = filterVM;
            ListItems = new ObservableCollection<FaultListSingle>();
            DataStore = Utility.GetFaultDataStore();
            // Starts the first load; callers can await Initialization to know when it has
            // finished.
            Initialization = InitializeAsync();
            Title = " " + faultFilterViewModel.SerialNumber + " " + AppResources.FaultList;

            MessagingCenter.Subscribe<string>(this, "NetworkStateChanged", (app) =>
            {
                RefreshListTips();
            });
        }

        public Task Initialization { get; private set; }

        protected async Task InitializeAsync()
        {
            Logger.o.Info("FaultSingleListViewModel()");
            await ExecuteLoadItemsCommand();
        }


        /// <summary>
        /// Called when the page appears, to record how deep the Shell navigation stack is at this
        /// page.
        /// </summary>
        public void OnAppearing()
        {
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public void OnDisAppearing()
        {
        }

        /// <summary>
        /// Points the shared filter at the new serial number, updates the title and reloads.
        /// InitializeAsync reaches the semaphore synchronously, before its first await. The
        /// following ExecuteLoadItemsCommand therefore normally finds the semaphore held and
        /// returns at once, unless the first load has already finished.
        /// </summary>
        public async void LoadNotification(string NewSerialNumber)
        {
            faultFilterViewModel.SerialNumber = NewSerialNumber;
            Logger.o.Info("FaultListViewModel().faultFilterViewModel.SerialNumber: " + NewSerialNumber);
            Logger.o.Info("FaultListViewModel().NewSerialNumber: " + NewSerialNumber);

            Title = " " + faultFilterViewModel.SerialNumber + " " + AppResources.FaultList;
            Initialization = InitializeAsync();
            await ExecuteLoadItemsCommand();
        }

        /// <summary>
        /// 加载列表
        /// </summary>
        public async Task ExecuteLoadItemsCommand(bool isReload = false)
        {
            Logger.o.Info("FaultListViewModel.ExecuteLoadItemsCommand");

            // Wait(0) returns false immediately when another load holds the semaphore, so this
            // call is skipped rather than delayed.
            if (!runningSemaphore.Wait(0))
            {
                return;
            }

            IsBusy = true;
            IsFullyLoaded = false;

            try
            {
                // Clearing here makes the request offset start from zero; GetPagedList clears
                // again for a first page.
                ListItems.Clear();

                await GetPagedList(false, isReload);
            }
            catch (Exception ex)
            {
                Logger.o.Error(ex);
            }
            finally
            {
                // Runs on success and on failure, so the flags are reset and the semaphore
                // released every time; if it were not released, every later load would be skipped.
                IsBusy = false;
                IsLoadingNextPage = false;
                runningSemaphore.Release();
            }
        }

        public Command ReloadItemsCommand => new Command(async () =>
        {
            await ExecuteLoadItemsCommand(true);
        });

        public Command LoadNextPageCommand
        {
            get
            {
                return new Command(async () =>
                {
                    Logger.o.Info("EquipmentListViewModel.LoadNextPageCommand");

                    // Asks for more only while fewer rows are loaded than the server's total, e.g.
                    // 40 loaded of 45.
                    if (ListItems.Count < Count)
                    {
                        if (!runningSemaphore.Wait(0))
                        {
                            return;
                        }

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

        /// <param name="isNextPage">加载下一页标志</param>
        /// <param name="isReload">重新加载标志</param>
        private async Task GetPagedList(bool isNextPage, bool isReload = false)
        {
            Logger.o.Info("FaultSingleListViewModel.GetPagedList");

            // A first page replaces the list; a next page appends to it.
            if (!isNextPage)
            {
                ListItems.Clear();
            }

            string sortingVal = "";

            // Maps the English or Chinese sort label chosen in the filter to the value sent to the
            // store; any other label leaves it empty.
            switch (faultFilterViewModel.SelectedSortBy)
            {
                case "Time":
                case "Sort By Time":
                case "时间排序":
                    sortingVal = "Sort by Time";
                    break;
                case "Grade":
                case "等级排序":
                case "Sort By Grade":
                    sortingVal = "Sort by Grade";
                    break;
            }

            string faultGradeVal = "";

            // Accepts English or Chinese grade labels and sends the Chinese value in both cases,
            // e.g. "Medium" and "中" both become "中". Anything else, including no selection, sends
            // an empty string.
            switch (faultFilterViewModel.SelectedFaultGrade)
            {
                case "High":
                case "高":
                    faultGradeVal = "高";
                    break;
                case "Medium":
                case "中":
                    faultGradeVal = "中";
                    break;
                case "Low":
                case "低":
                    faultGradeVal = "低";
                    break;
                default:
                    faultGradeVal = "";
                    break;
            }

            FaultListSingleDto faultListDto;

            List<string> serialNumbers = new List<string> { faultFilterViewModel.SerialNumber };

            // A serial number from the navigation query takes precedence over the filter's serial
            // number.
            if (!string.IsNullOrEmpty(NewSerialNumber))
            {
                serialNumbers = new List<string> { NewSerialNumber };
            }

            Logger.o.Info("FaultSingleListViewModel.GetPagedList: " + faultFilterViewModel.SerialNumber);

            // The second argument is the number of rows already loaded. It is 0 for a first page,
            // because the list was just cleared, then one page size, then two page sizes, as next
            // pages are appended.
            faultListDto = await DataStore.GetFaultsBySerialNumber(Consts.UIConfig.ListPageSize, ListItems.Count, serialNumbers,
                    sortingVal, faultGradeVal, faultFilterViewModel.FaultCode, faultFilterViewModel.StartDate,
                    faultFilterViewModel.EndDate);

            // Count is updated when the page has data; an empty first page resets it to zero, while
            // an empty next page keeps the previous total.
            if (faultListDto.Data != null && faultListDto.Amount > 0)
            {
                int index = 0;
                foreach (var item in faultListDto.Data)
                {
                    // Overwritten for every row, so SerialNumber ends up as the serial of the last
                    // row added.
                    SerialNumber = item.SerialNumber;
                    // Only the first row of a first page starts expanded; rows from next pages
                    // start collapsed.
                    FaultListSingle resultItem = new FaultListSingle()
                    {
                        IsUnfold = index == 0 && isNextPage == false ? true : false,
                        SerialNumber = item.SerialNumber,
                        FaultGrade = item.FaultGrade,
                        ReportTime = item.ReportTime,
                        ReportLocation = item.ReportLocation,
                        FaultCode = item.FaultCode,
                        FaultDescription = item.FaultDescription,
                        MaintenanceGuide = item.MaintenanceGuide,
                    };
                    ListItems.Add(resultItem);
                    index++;
                }

                Count = faultListDto.Amount;
            }
            else if (!isNextPage)
            {
                Count = 0;
            }

            // An empty list gives false. Otherwise the flag is true once the loaded rows reach the
            // total: with Count 45, 45 loaded rows give true and 40 give false.
            if (ListItems == null || ListItems.Count < 1)
            {
                IsFullyLoaded = false;
            }
            else if (ListItems.Count >= Count)
            {
                IsFullyLoaded = true;
            }
            else
            {
                IsFullyLoaded = false;
            }


            Logger.o.Info("IsFullyLoaded: " + IsFullyLoaded.ToString());

            Logger.o.Info("FaultListItems.Count: " + ListItems.Count.ToString());
        }


        public Command<FaultListSingle> HeadlineTapped
        {
            get
            {
                return new Command<FaultListSingle>((FaultListSingle item) =>
                 {
                     Logger.o.Info("FaultSingleListViewModel.HeadlineTapped");
                     if (item == null)
                         return;

                     // Removing and reinserting the same object at the same index raises
                     // collection-change events, so a bound list redraws the row with its toggled
                     // state.
                     int index = ListItems.IndexOf(item);
                     ListItems.RemoveAt(index);
                     item.IsUnfold = !item.IsUnfold;
                     ListItems.Insert(index, item);
                 });
            }
        }

        /// <summary>
        /// item tapped command
        /// </summary>
        public Command<EquipmentList> ItemTapped
        {
            get
            {
                return new Command<EquipmentList>(async (EquipmentList item) =>
                {
                    Logger.o.Info("EquipmentListViewModel.ItemTapped");
                    if (item == null)
                        return;
                    // If a page has already been pushed above this one, e.g. by a quick double
                    // tap, the tap is ignored.
                    if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
                        return;

                    await Shell.Current.Navigation.PushAsync(new EquipmentDetailTabbedPage(item.SerialNumber));
                });
            }
        }

        /// <summary>
        /// Reads the app's offline flag and sets IsOffline and the tip text to match.
        /// </summary>
        public void RefreshListTips()
        {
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
    }
}
