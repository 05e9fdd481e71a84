/*
 * Shows a paged list of fault alerts, each a serial number with its fault count, filtered by the
 * values in the FaultAlertFilterViewModel passed to the constructor. ExecuteLoadItemsCommand
 * clears the list and loads the first page; LoadNextPageCommand appends further pages while fewer
 * items are shown than the total the server reports. Both go through GetPagedList, which uses the
 * number of items already shown as the offset. Both are guarded by a one-slot semaphore that is
 * tried without waiting, so a load started while another runs is dropped rather than queued. A
 * "NetworkStateChanged" message switches the empty-list tip between offline and no-data text.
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
    public class FaultListViewModel : BaseViewModel
    {
        /// <summary>
        /// Stack depth recorded by OnAppearing; ItemTapped ignores taps once the stack is deeper,
        /// so a detail page is not pushed twice.
        /// </summary>
        int currentPageLevel;
        private readonly FaultDataStore DataStore;
        /// <summary>
        /// Read on every page request, so filter changes take effect at the next load.
        /// </summary>
        public FaultAlertFilterViewModel filterViewModel;

        #region Variables
        public ObservableCollection<FaultAlert> ListItems { get; set; }

        private string serialNumber;
        public string SerialNumber
        {
            get => this.serialNumber;
            set => this.SetProperty(ref this.serialNumber, value);
        }

        private int count;
        public int Count
        {
            get { return count; }
            set 
            {
                SetProperty(ref count, value);
                // HasValue follows Count and is true only for a positive total.
                this.HasValue = value > 0;
            }
        }

        private bool isFullyLoaded;
        public bool IsFullyLoaded
        {
            get => this.isFullyLoaded;
            set => this.SetProperty(ref this.isFullyLoaded, value);
        }

        private bool hasValue;
        public bool HasValue
        {
            get => this.hasValue;
            set => this.SetProperty(ref this.hasValue, value);
        }

        /// <summary>
        /// One slot shared by first-page and next-page loads; Wait(0) returns false at once instead
        /// of blocking.
        /// </summary>
        readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);

        private bool isLoadingNextPage;
        public bool IsLoadingNextPage
        {
            get => this.isLoadingNextPage;
            set => this.SetProperty(ref this.isLoadingNextPage, value);
        }

        private bool isOffline;
        public bool IsOffline
        {
            get => this.isOffline;
            set => this.SetProperty(ref this.isOffline, value);
        }

        private string listTips = AppResources.EquipmentNoDataTips;
        public string ListTips
        {
            get => this.listTips;
            set => this.SetProperty(ref this.listTips, value);
        }

        #endregion Variables

        public FaultListViewModel(FaultAlertFilterViewModel filterVM)
        {
            Logger.o.Info("FaultListViewModel()");

            this.filterViewModel = filterVM;

            this.ListItems = new ObservableCollection<FaultAlert>();
            this.DataStore = Utility.GetFaultDataStore();

            // The first page load starts here without being awaited; Initialization exposes it.
            this.Initialization = this.InitializeAsync();

            // Registered with this instance as the subscriber; every network state message reruns
            // RefreshListTips.
            MessagingCenter.Subscribe<string>(this, "NetworkStateChanged", (app) =>
            {
                this.RefreshListTips();
            });
        }

        public Task Initialization { get; private set; }

        protected async Task InitializeAsync()
        {
            Logger.o.Info("FaultListViewModel()");

            await this.ExecuteLoadItemsCommand();
        }

        public void OnAppearing()
        {
            this.currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public void OnDisAppearing()
        {
        }

        public async Task ExecuteLoadItemsCommand(bool isReload = false)
        {
            Logger.o.Info("FaultListViewModel.ExecuteLoadItemsCommand");

            // If a load already holds the semaphore, this call returns at once and the list is
            // left as it is.
            if (!this.runningSemaphore.Wait(0)) return;
            
            this.IsBusy = true;
            // Reset so the end-of-list state is not shown while the list is being rebuilt.
            this.IsFullyLoaded = false;

            try
            {
                this.ListItems.Clear();

                await this.GetPagedList(false, isReload);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the finally block still clears the busy flags
                // and releases the semaphore.
                Logger.o.Error(ex);
            }
            finally
            {
                this.IsBusy = false;
                this.IsLoadingNextPage = false;
                this.runningSemaphore.Release();
            }
        }

        /// <summary>
        /// A new Command is created on every read of this property.
        /// </summary>
        public Command ReloadItemsCommand => new Command(async () => await this.ExecuteLoadItemsCommand(true));

        public Command LoadNextPageCommand
        {
            get => new Command(async () =>
            {
                Logger.o.Info("EquipmentListViewModel.LoadNextPageCommand");

                // Loads more only while fewer items are shown than the total: 20 shown of 45 loads
                // the next page, 45 of 45 does nothing. Count is 0 before any load, so nothing
                // happens then.
                if (this.ListItems.Count < this.Count)
                {
                    if (!this.runningSemaphore.Wait(0)) return;
                    this.IsLoadingNextPage = true;
                    try
                    {
                        await this.GetPagedList(true);
                    }
                    catch (Exception ex)
                    {
                        Logger.o.Error(ex);
                    }
                    finally
                    {
                        this.IsBusy = false;
                        this.IsLoadingNextPage = false;
                        this.runningSemaphore.Release();
                    }
                }
            });
        }

        private async Task GetPagedList(bool isNextPage, bool isReload = false)
        {
            Logger.o.Info("FaultListViewModel.GetPagedList");

            if(!isNextPage)
                this.ListItems.Clear();

            // The current item count is the offset: with 40 items shown, the next request starts
            // at item 40. Every filter value is read from filterViewModel at this moment.
            var asyncItems = await this.DataStore.GetFaultsByParameters(Consts.UIConfig.ListPageSize, this.ListItems.Count, this.filterViewModel.SerialNumber, this.filterViewModel.MachineModelId, this.filterViewModel.MachineTypes, this.filterViewModel.UserId, this.filterViewModel.StartDate, this.filterViewModel.EndDate);
            // When Data is null, both the list and Count are left unchanged.
            if(asyncItems.Data != null)
            {
                var i = 0;
                foreach (FaultAlerts alert in asyncItems.Data)
                {
                    // After the loop this holds the serial number of the page's last alert.
                    this.SerialNumber = alert.SerialNumber;

                    var faultAlert = new FaultAlert
                    {
                        SerialNumber = alert.SerialNumber,
                        FaultTimes = alert.FaultTimes,
                    };

                    this.ListItems.Add(faultAlert);
                    i++;
                }

                // Amount is the total number of matching alerts, not the size of this page; the
                // next-page guard compares against it.
                this.Count = asyncItems.Amount;
            }

            // Fully loaded means at least one item and no fewer than the total: 45 of 45 gives
            // true, while an empty list gives false even when the total is 0.
            this.IsFullyLoaded = this.ListItems != null ?  
                this.ListItems.Count >= 1 && !(this.ListItems.Count < this.Count) : false;

            Logger.o.Info("IsFullyLoaded: " + this.IsFullyLoaded.ToString() );
            Logger.o.Info("FaultListItems.Count: " + this.ListItems.Count.ToString() );
        }

        public Command<FaultAlert> HeadlineTapped
        {
            get => new Command<FaultAlert>(async (FaultAlert item) =>
            {
                Logger.o.Info("FaultListViewModel.HeadlineTapped");

                if (item == null)
                    return;

                // Removing and reinserting the same item raises remove and add notifications, so a
                // bound list recreates that row. The item must be in ListItems, since an index of
                // -1 makes RemoveAt throw.
                var index = ListItems.IndexOf(item);
                ListItems.RemoveAt(index);
                ListItems.Insert(index, item);

                await PopupFault.DisplayAsync(item.SerialNumber);
            });
        }

        public Command<EquipmentList> ItemTapped
        {
            get => new Command<EquipmentList>(async (EquipmentList item) =>
            {
                Logger.o.Info("EquipmentListViewModel.ItemTapped");

                if (item == null)
                    return;

                // A deeper stack than when the page appeared means a page was already pushed, so
                // further taps are ignored.
                if (Shell.Current.Navigation.NavigationStack.Count > this.currentPageLevel)
                    return;

                await Shell.Current.Navigation.PushAsync(new EquipmentDetailTabbedPage(item.SerialNumber));
            });
        }

        public void RefreshListTips()
        {
            // The offline flag picks both IsOffline and which tip is shown for an empty list.
            if (Utility.GetIsOfflineFlag())
            {
                this.IsOffline = true;
                this.ListTips = AppResources.EquipmentNoNetworkTips;
            }
            else
            {
                this.IsOffline = false;
                this.ListTips = AppResources.EquipmentNoDataTips;
            }
        }
    }
}
