/*
 * View model for creating or editing a geofence and picking which equipment belongs to it. Each
 * constructor starts loading the equipment list into ListItems through the shared data store. The
 * fence-ID constructor also loads that fence's details into the bound properties at the same time.
 * Selection commands tick list items, with a cap of about 100. The submit paths send a create or
 * update request, treat the string "error" as failure and any other reply as the fence ID,
 * broadcast "RefreshList", and then change the Shell navigation stack. runningSemaphore lets only
 * one list load run at a time.
 */
using QuadaFen.Api.Dto;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class FenceCreateViewModel : BaseViewModel
    {
        /// <summary>
        /// Created with a count of 1 and only ever taken with Wait(0). A second load that starts
        /// while one is running returns at once instead of queuing.
        /// </summary>
        private readonly SemaphoreSlim runningSemaphore;
        private readonly FenceDataStore dataStore;

        /// <summary>
        /// Each entry stands for one equipment entry returned by the data store. Its Text holds the
        /// serial sent to SetFenceSn when the item is checked.
        /// </summary>
        public ObservableCollection<MultPickerItem> ListItems { get; set; }
        /// <summary>
        /// Supplies the filter arguments (Contains, SerialNumber, MachineModelId, MachineTypes) for
        /// every equipment list request.
        /// </summary>
        public readonly FenceCreateFilterViewModel filterViewModel;
        int count;
        /// <summary>
        /// 设备总数量
        /// </summary>
        public int Count
        {
            get => count;
            set
            {
                // HasValue is derived here, so setting Count to 0 also makes HasValue false, and
                // setting it to 5 makes it true.
                SetProperty(ref count, value);
                HasValue = value > 0;
            }
        }

        private bool isFullyLoaded;
        /// <summary>
        /// 是否已加载所有数据
        /// </summary>
        public bool IsFullyLoaded
        {
            get => isFullyLoaded;
            set => SetProperty(ref isFullyLoaded, value);
        }

        private bool hasValue;
        /// <summary>
        /// 设备列表是否有数据
        /// </summary>
        public bool HasValue
        {
            get => hasValue;
            set => SetProperty(ref hasValue, value);
        }


        private bool isLoadingNextPage;
        /// <summary>
        /// 是否正在加载下一页数据
        /// </summary>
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

        private string fenceID;

        public string FenceID
        {
            get => fenceID;
            set => SetProperty(ref fenceID, value);
        }


        private string fenceName;

        public string FenceName
        {
            get => fenceName;
            set => SetProperty(ref fenceName, value);
        }

        /// <summary>
        /// Defaults to "Circle" until LoadFenceDetail works out a type from the stored fence.
        /// </summary>
        private string fenceType = "Circle";

        public string FenceType
        {
            get => fenceType;
            set => SetProperty(ref fenceType, value);
        }

        /// <summary>
        /// Stored as a string, as are InRule and OutRule, because these values go straight into the
        /// Fence object sent to the data store.
        /// </summary>
        private string fenceStatus = "0";

        public string FenceStatus
        {
            get => fenceStatus;
            set => SetProperty(ref fenceStatus, value);
        }

        private string alertRules = "in";

        public string AlertRules
        {
            get => alertRules;
            set => SetProperty(ref alertRules, value);
        }

        /// <summary>
        /// Holds "1" or "0" while it is driven by EnterAlert. LoadFenceDetail may first copy in
        /// whatever value the server returned.
        /// </summary>
        private string inRule = "0";

        public string InRule
        {
            get => inRule;
            set => SetProperty(ref inRule, value);
        }

        private string outRule = "0";

        public string OutRule
        {
            get => outRule;
            set => SetProperty(ref outRule, value);
        }

        private string listTips = AppResources.EquipmentNoDataTips;
        public string ListTips
        {
            get => listTips;
            set => SetProperty(ref listTips, value);
        }

        /// <summary>
        /// Set to true by UpdateFence and OnSubmit each time a request is built. It is never reset
        /// to false after construction.
        /// </summary>
        public bool SubmittedFlag { get; set; }

        private bool isButtonEnabled = true;
        public bool IsButtonEnabled
        {
            get => isButtonEnabled;
            set => SetProperty(ref isButtonEnabled, value);
        }
        public bool ValidateSubmit()
        {
            return true;
        }


        private bool enterAlert;

        public bool EnterAlert
        {
            get => enterAlert;
            set
            {
                // SetProperty returns false when the value is unchanged, so InRule is only
                // rewritten when the checkbox state actually flips. An unchanged assignment leaves
                // a server-loaded InRule alone.
                if (SetProperty(ref enterAlert, value))
                {
                    InRule = value ? "1" : "0";
                }

            }
        }

        private bool exitAlert;

        public bool ExitAlert
        {
            get => exitAlert;
            set
            {
                // Same rule as EnterAlert, applied to OutRule.
                if (SetProperty(ref exitAlert, value))
                {
                    OutRule = value ? "1" : "0";
                }
            }
        }

        /// <summary>
        /// Chooses the branch in OnSubmitCommand. False means update; true with no FenceID means
        /// create.
        /// </summary>
        public bool MapModified { get => mapModified; set => SetProperty(ref mapModified, value); }

        /// <summary>
        /// Starts as an empty string rather than null. LoadFenceDetail treats only a null radius
        /// from the server as "not a circle".
        /// </summary>
        private string radius = "";

        public string Radius
        {
            get => radius;
            set => SetProperty(ref radius, value);
        }

        private string latLon;
        public string LatLon
        {
            get => latLon;
            set => SetProperty(ref latLon, value);
        }

        private bool mapModified;
        /// <summary>
        /// Captured once, when the view model is constructed, and formatted with the current
        /// culture's default format. Only OnSubmit sends it, so updates keep the server's original
        /// time.
        /// </summary>
        private string createTime = DateTime.Now.ToLocalTime().ToString();

        public string CreateTime { get => createTime; set => SetProperty(ref createTime, value); }

        /// <summary>
        /// Counts checked list items. OnToggleItemCommand recomputes it from ListItems, and
        /// OnSelectAllCommand increments it as it ticks items.
        /// </summary>
        private int checkNumber;
        public int CheckNumber
        {
            get => checkNumber;
            set => SetProperty(ref checkNumber, value);
        }

        public Command SubmitCommand { get; }

        public Command EditCommand { get; }

        public Command AddEquipmentCommand { get; }

        public Command AddEquipmentFromEditPageCommand { get; }

        public Command ToggleItemCommand { get; }

        public Command SelectAllCommand { get; }

        public Command UnSelectAllCommand { get; }

        /// <summary>
        /// The task of the initial equipment list load, exposed so a page can await it before
        /// relying on ListItems.
        /// </summary>
        public Task Initialization { get; private set; }

        /// <summary>
        /// Set only by the fence-ID constructor. It runs alongside Initialization, and both use the
        /// same data store.
        /// </summary>
        public Task LoadFence { get; private set; }

        protected async Task InitializeAsync()
        {
            Logger.o.Info("FenceCreateViewModel.InitializeAsync");
            // IsModified is cleared only after the load finishes, so the list being filled does
            // not count as a user edit.
            await ExecuteLoadItemsCommand();
            IsModified = false;
        }
        /// <summary>
        /// Used for a new fence: FenceID stays null, so a submit with MapModified true goes down
        /// the create branch.
        /// </summary>
        public FenceCreateViewModel()
        {
            runningSemaphore = new SemaphoreSlim(1);
            Logger.o.Info("FenceCreateViewModel()");
            SubmittedFlag = false;
            dataStore = Utility.GetFenceDataStore();
            filterViewModel = new FenceCreateFilterViewModel();
            ListItems = new ObservableCollection<MultPickerItem>();
            SubmitCommand = new Command(OnSubmitCommand);
            EditCommand = new Command(OnEditCommand);
            AddEquipmentCommand = new Command(OnAddEquipmentCommand);
            AddEquipmentFromEditPageCommand = new Command(OnAddEquipmentCommandFromEditPage);
            ToggleItemCommand = new Command<MultPickerItem>(OnToggleItemCommand);
            SelectAllCommand = new Command(OnSelectAllCommand);
            UnSelectAllCommand = new Command(OnUnSelectAllCommand);
            // Started without awaiting. The constructor returns while the list is still loading.
            Initialization = InitializeAsync();
            // The sender type is string, so this handler only runs for "NetworkStateChanged"
            // messages sent with a string sender. It swaps the empty-list tip between the offline
            // and no-data texts.
            MessagingCenter.Subscribe<string>(this, "NetworkStateChanged", (app) =>
            {
                RefreshListTips();
            });
        }
        /// <summary>
        /// Loads both the equipment list and the stored fence's fields. FenceID gets set when
        /// LoadFenceDetail completes, which makes the later update branches apply.
        /// </summary>
        public FenceCreateViewModel(string fenceID)
        {
            runningSemaphore = new SemaphoreSlim(1);
            Logger.o.Info("FenceCreateViewModel()");
            SubmittedFlag = false;
            dataStore = Utility.GetFenceDataStore();
            filterViewModel = new FenceCreateFilterViewModel();
            ListItems = new ObservableCollection<MultPickerItem>();
            SubmitCommand = new Command(OnSubmitCommand);
            EditCommand = new Command(OnEditCommand);
            AddEquipmentCommand = new Command(OnAddEquipmentCommand);
            AddEquipmentFromEditPageCommand = new Command(OnAddEquipmentCommandFromEditPage);
            ToggleItemCommand = new Command<MultPickerItem>(OnToggleItemCommand);
            SelectAllCommand = new Command(OnSelectAllCommand);
            UnSelectAllCommand = new Command(OnUnSelectAllCommand);
            Initialization = InitializeAsync();
            LoadFence = LoadFenceDetail(fenceID);
            MessagingCenter.Subscribe<string>(this, "NetworkStateChanged", (app) =>
            {
                RefreshListTips();
            });
        }
        /// <summary>
        /// Takes a filter view model passed in, so the list is fetched with that filter's criteria
        /// rather than empty defaults.
        /// </summary>
        public FenceCreateViewModel(FenceCreateFilterViewModel filterVM)
        {
            runningSemaphore = new SemaphoreSlim(1);
            Logger.o.Info("FenceCreateViewModel()");
            SubmittedFlag = false;
            dataStore = Utility.GetFenceDataStore();
            filterViewModel = filterVM;
            ListItems = new ObservableCollection<MultPickerItem>();
            SubmitCommand = new Command(OnSubmitCommand);
            EditCommand = new Command(OnEditCommand);
            AddEquipmentCommand = new Command(OnAddEquipmentCommand);
            AddEquipmentFromEditPageCommand = new Command(OnAddEquipmentCommandFromEditPage);
            ToggleItemCommand = new Command<MultPickerItem>(OnToggleItemCommand);
            SelectAllCommand = new Command(OnSelectAllCommand);
            UnSelectAllCommand = new Command(OnUnSelectAllCommand);
            Initialization = InitializeAsync();
            MessagingCenter.Subscribe<string>(this, "NetworkStateChanged", (app) =>
            {
                RefreshListTips();
            });
        }

        /// <summary>
        /// Saves the checked serials to the current FenceID, even when none are checked. It then
        /// asks the fence list to refresh and removes the topmost page from the stack directly,
        /// without a GoToAsync.
        /// </summary>
        private async void OnAddEquipmentCommand()
        {
            await PopupRefreshing.DisplayAsync();
            Logger.o.Info("FenceCreateViewModel.OnAddEquipmentCommand");
            var checkedItemSnList = ListItems.Where((item) => item.IsChecked).Select((item)=> item.Text).ToArray();
            await dataStore.SetFenceSn(FenceID, checkedItemSnList);
            await PopupRefreshing.Close();
            MessagingCenter.Send<string>("FenceListViewModel", "RefreshList");
            var navigationStack = Shell.Current.Navigation.NavigationStack;
            int count = navigationStack.Count;
            // Count-1 is the page on top, so this closes the page that raised the command.
            var lastPage = navigationStack[count-1];
            Shell.Current.Navigation.RemovePage(lastPage);
        }

        /// <summary>
        /// Does nothing when no items are checked, so the user stays on the page. Otherwise it
        /// saves, refreshes, and closes two pages.
        /// </summary>
        private async void OnAddEquipmentCommandFromEditPage()
        {
            Logger.o.Info("FenceCreateViewModel.OnAddEquipmentCommandFromEditPage");
            var checkedItemSnList = ListItems.Where((item) => item.IsChecked).Select((item) => item.Text).ToArray();
            if (checkedItemSnList.Length != 0)
            {
                await PopupRefreshing.DisplayAsync();
                await dataStore.SetFenceSn(FenceID, checkedItemSnList);
                await PopupRefreshing.Close();
                MessagingCenter.Send<string>("FenceListViewModel", "RefreshList");
                
                int pagesToRemove = 1;
                var navigationStack = Shell.Current.Navigation.NavigationStack;
                if (navigationStack.Count > pagesToRemove)
                {
                    // With pagesToRemove at 1, the page just under the top is removed and then
                    // ".." pops the top page. For a stack of 3 pages this leaves only the root.
                    for(int i = 0; i< pagesToRemove; i++)
                    {
                        var lastButTwoPage = navigationStack[navigationStack.Count - 2];
                        Shell.Current.Navigation.RemovePage(lastButTwoPage);
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
        }

        /// <summary>
        /// Clears every item first, then ticks items in list order. It stops with the first-100
        /// warning once CheckNumber has passed 100 and the next item is of type "AddEquipment".
        /// Items beyond that point stay unchecked.
        /// </summary>
        private async void OnSelectAllCommand()
        {
            CheckNumber = 0;
            foreach (MultPickerItem p in ListItems)
            {
                p.IsChecked = false;
            }
            foreach (MultPickerItem i in ListItems)
            {
                if(this.CheckNumber>100 && i.Type == "AddEquipment")
                {
                    await PopupAlert.Display(AppResources.Warning, AppResources.Fisrt100Devices, AppResources.Confirm, true);
                    return;
                }
                i.IsChecked = true;
                CheckNumber++;
            }
        }
        /// <summary>
        /// Leaves CheckNumber as it was. The next toggle recounts it from ListItems.
        /// </summary>
        private async void OnUnSelectAllCommand()
        {
            foreach (MultPickerItem p in ListItems)
            {
                p.IsChecked = false;
            }
        }
        /// <summary>
        /// Chooses the request and how many extra pages to drop. MapModified false leads to an
        /// update and 2 pages. MapModified true with a FenceID leads to an update and 3 pages.
        /// MapModified true with no FenceID leads to a create and 2 pages.
        /// </summary>
        private async void OnSubmitCommand()
        {
            await PopupRefreshing.DisplayAsync();
            IsBusy = true;
            // Toggle button state to prevent users pressing again.
            IsButtonEnabled = false;

            string submitResult = "error";
            int pagesToRemove = 2;
            if (MapModified == false)
            {
                submitResult = await UpdateFence();
                pagesToRemove = 2;
            }
            else if (FenceID != null)
                {
                    submitResult = await UpdateFence();
                    pagesToRemove = 3;
                }
                else
                {
                    submitResult = await OnSubmit();
                }
            
            if (ValidateSubmit())
            {
                if (submitResult != "error")
                {

                    await PopupRefreshing.Close();
                    // On a create, the returned string becomes the new fence's ID, so later
                    // requests from this view model target that fence.
                    FenceID = submitResult;
                    
                    await PopupAlert.Display(AppResources.Submittedsuccessfully, AppResources.Created, AppResources.Confirm, true);
                    MessagingCenter.Send<string>("FenceListViewModel", "RefreshList");
                    IsModified = false;
                    var navigationStack = Shell.Current.Navigation.NavigationStack;
                    // Pages are removed only when the stack is deeper than pagesToRemove + 1. Each
                    // pass removes the page under the top, then ".." pops the top. Example: 4
                    // pages with pagesToRemove 2 means 4 > 3, so the pages at index 2 and then
                    // index 1 go, and the pop leaves the root.
                    if (navigationStack.Count > pagesToRemove + 1)
                    {
                        for (int i = 0; i < pagesToRemove; i++)
                        {
                            var lastButTwoPage = navigationStack[navigationStack.Count - 2];
                            Shell.Current.Navigation.RemovePage(lastButTwoPage);
                        }
                    }
                    await Shell.Current.GoToAsync("..");
                }
            }
            else
            {
                await PopupRefreshing.Close();
                await PopupAlert.Display(AppResources.SubmitFailed, AppResources.FillAll, AppResources.Return, true);
            }

            // Reached on both success and an "error" reply. On error there is no navigation, and
            // the button is enabled again for a retry.
            IsBusy = false;
            IsButtonEnabled = true;
            await PopupRefreshing.Close();
        }

        /// <summary>
        /// Creates the fence before equipment can be attached. On success it stores the returned ID
        /// and trims the stack. It then pushes FenceAddEquipmentPage with this same instance, so
        /// that page saves serials against the new FenceID.
        /// </summary>
        public async Task<bool> SubMitForAddEquipment()
        {
            IsBusy = true;
            // Toggle button state to prevent users pressing again.
            IsButtonEnabled = false;

            string submitResult = await OnSubmit();
            if (ValidateSubmit())
            {
                if (submitResult != "error")
                {
                    IsModified = true;
                    FenceID = submitResult;
                    await PopupAlert.Display(AppResources.Submittedsuccessfully, AppResources.Created, AppResources.Confirm, true);
                    MessagingCenter.Send<string>("FenceListViewModel", "RefreshList");
                    var navigationStack = Shell.Current.Navigation.NavigationStack;
                    // Computed once before the loop. Each pass removes whatever page is on top at
                    // that moment. Example: a stack of 4 gives 2 removals.
                    int secondLastIndex = navigationStack.Count - 2;
                    Logger.o.Info("FenceCreateViewModel.SubMitForAddEquipment.NavigationCount"+ navigationStack.Count.ToString());
                    if (navigationStack.Count > secondLastIndex)
                    {
                        for (int i = 0; i < secondLastIndex; i++)
                        {
                            var lastPage = navigationStack[navigationStack.Count - 1];
                            Logger.o.Info(lastPage);
                            Shell.Current.Navigation.RemovePage(lastPage);
                        }
                    }

                    await Shell.Current.Navigation.PushAsync(new FenceAddEquipmentPage(this));
                }
            }
            else
            {
                await PopupAlert.Display(AppResources.SubmitFailed, AppResources.FillAll, AppResources.Return, true);
                return false;
            }

            IsBusy = false;
            IsButtonEnabled = true;
            return true;
        }

        /// <summary>
        /// Same flow as SubMitForAddEquipment, but it updates the existing fence through
        /// UpdateFence instead of creating one.
        /// </summary>
        public async Task<bool> UpdateForAddEquipment()
        {
            IsBusy = true;
            // Toggle button state to prevent users pressing again.
            IsButtonEnabled = false;

            string submitResult = await UpdateFence();
            if (ValidateSubmit())
            {
                if (submitResult != "error")
                {
                    IsModified = true;
                    FenceID = submitResult;
                    await PopupAlert.Display(AppResources.Submittedsuccessfully, AppResources.Created, AppResources.Confirm, true);
                    MessagingCenter.Send<string>("FenceListViewModel", "RefreshList");
                    var navigationStack = Shell.Current.Navigation.NavigationStack;
                    int secondLastIndex = navigationStack.Count - 2;
                    Logger.o.Info("FenceCreateViewModel.SubMitForAddEquipment.NavigationCount" + navigationStack.Count.ToString());
                    if (navigationStack.Count > secondLastIndex)
                    {
                        for (int i = 0; i < secondLastIndex; i++)
                        {
                            var lastPage = navigationStack[navigationStack.Count - 1];
                            Logger.o.Info(lastPage);
                            Shell.Current.Navigation.RemovePage(lastPage);
                        }
                    }

                    await Shell.Current.Navigation.PushAsync(new FenceAddEquipmentPage(this));
                }
            }
            else
            {
                await PopupAlert.Display(AppResources.SubmitFailed, AppResources.FillAll, AppResources.Return, true);
                return false;
            }

            IsBusy = false;
            IsButtonEnabled = true;
            return true;
        }

        /// <summary>
        /// Sends the current property values, including FenceID and excluding CreateTime. The
        /// returned string is compared with "error" by every caller.
        /// </summary>
        public async Task<string> UpdateFence()
        {
            Logger.o.Info("FenceCreateViewModel.UpdateFence");
            this.SubmittedFlag = true;

            var fence = new Fence()
            {
                FenceID = this.FenceID,
                FenceName = this.FenceName,
                FenceStatus = this.FenceStatus,
                FenceType = this.FenceType,
                InRule = this.InRule,
                OutRule = this.OutRule,
                LatLon = this.LatLon,
                Radius = this.Radius
            };
            return await dataStore.UpdateFence(fence);
        }

        private async void OnEditCommand()
        {
            await Shell.Current.GoToAsync("FenceEditPage");
        }

        /// <summary>
        /// Builds the fence without FenceID, because the data store's reply supplies the new ID.
        /// CreateTime is included here only.
        /// </summary>
        public async Task<string> OnSubmit()
        {
            Logger.o.Info("FenceCreateViewModel.OnSubmit");
            this.SubmittedFlag = true;

            var fence = new Fence()
            {
                FenceName = this.FenceName,
                FenceStatus = this.FenceStatus,
                FenceType = this.FenceType,
                InRule = this.InRule,
                OutRule = this.OutRule,
                CreateTime = this.CreateTime,
                LatLon = this.LatLon,
                Radius = this.Radius
            };
            return await dataStore.CreateFence(fence);

        }

        public void OnAppearing()
        {
            Logger.o.Info("FenceListViewModel.OnAppearing");
        }

        /// <summary>
        /// A new Command is built on every read of this property. The guard skips loading when
        /// ListItems already holds Count items or a load holds the semaphore.
        /// </summary>
        public Command LoadNextPageCommand
        {
            get
            {
                return new Command(async () =>
                {
                    Logger.o.Info("FenceListViewModel.LoadNextPageCommand");
                    // 取不到全部数据，并且执行加载命令信号量允许
                    if (ListItems.Count < Count)
                    {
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
                            // Runs even when GetPagedList throws. The exception is only logged,
                            // and the flags and semaphore are always restored.
                            IsBusy = false;
                            IsLoadingNextPage = false;
                            runningSemaphore.Release();
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Appends to ListItems when isNextPage is true; otherwise it clears the list first. Each
        /// equipment string becomes an item whose Id, Text and ReferredObject are all that same
        /// string.
        /// </summary>
        private async Task GetPagedList(bool isNextPage, bool isReload = false)
        {
            Logger.o.Info("FenceCreateViewModel.GetPagedList");

            if (!isNextPage)
                ListItems.Clear();

            var responseValue = await dataStore.GetEquipmentList(filterViewModel.Contains, filterViewModel.SerialNumber, filterViewModel.MachineModelId, filterViewModel.MachineTypes);
            if (responseValue != null)
            {
                var i = 0;
                foreach (var item in responseValue.Data)
                {
                    var listItem = new MultPickerItem()
                    {
                        Type = "AddEquipment",
                        IsVisible = true,
                        Id = item,
                        Text = item,
                        ReferredObject = item
                    };
                    ListItems.Add(listItem);
                    ++i;
                }
                // Count is taken from the list's own size, not from a server total. A null
                // response leaves Count unchanged.
                Count = ListItems.Count; 
            }
            // True only when at least one item is loaded and the list has reached Count. For
            // example, 5 loaded items give Count 5 and true, while an empty list gives false.
            IsFullyLoaded = ListItems != null && ListItems.Count >= 1 && (ListItems.Count >= Count);
            Logger.o.Info("IsFullyLoaded: " + IsFullyLoaded.ToString());
            Logger.o.Info("FaultListItems.Count: " + ListItems.Count.ToString()); ;
        }

        public async Task ExecuteLoadItemsCommand(bool isReload = false)
        {
            Logger.o.Info("FenceCreateViewModel.ExecuteLoadItemsCommand");
            // 确保信号量允许
            if (!runningSemaphore.Wait(0))
                return;

            IsBusy = true;
            IsFullyLoaded = false;

            try
            {
                // Cleared here as well as inside GetPagedList. The list is therefore empty before
                // the await, not only after the response arrives.
                ListItems.Clear();
                // 获取设备列表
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
                runningSemaphore.Release();
            }
        }

        /// <summary>
        /// Like LoadNextPageCommand, this returns a fresh Command on every property read.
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

        public void RefreshListTips()
        {
            // Also called on each "NetworkStateChanged" message, so the tip follows the current
            // offline flag.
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

        /// <summary>
        /// Reads only the first entry of the returned Data. LatLon is split on ';' with empty parts
        /// dropped, so "a;b;c;" yields 3 parts.
        /// </summary>
        private async Task LoadFenceDetail(string fenceID)
        {
            Logger.o.Info("FaultListViewModel.LoadFenceDetail");
            var fenceListDto = await dataStore.LoadFenceDetail(fenceID);
            FenceID = fenceListDto.Data[0].FenceID;
            FenceName = fenceListDto.Data[0].FenceName;
            var earthExtendsStringArray = fenceListDto.Data[0].LatLon.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            LatLon = fenceListDto.Data[0].LatLon;
            Radius = fenceListDto.Data[0].Radius;
            // A non-null radius means Circle, whatever the point count. If the radius is null, 3
            // points mean Triangle and 4 mean Quadrilateral. Any other count leaves FenceType at
            // its previous value, which is "Circle" on a new instance.
            if (fenceListDto.Data[0].Radius != null) 
            {
                FenceType = "Circle";
            }
            else if (earthExtendsStringArray.Length == 3) 
            {
                FenceType = "Triangle";
            }
            else if (earthExtendsStringArray.Length == 4)
            {
                FenceType = "Quadrilateral";
            }
            Logger.o.Info("FaultListViewModel.LoadFenceDetail: "+FenceType);
            FenceStatus = fenceListDto.Data[0].FenceStatus;
            InRule = fenceListDto.Data[0].InRule;
            OutRule = fenceListDto.Data[0].OutRule;
            // Any InRule other than "1" maps to false. If that flips EnterAlert from true, its
            // setter rewrites InRule to "0".
            if(InRule== "1")
            {
                EnterAlert = true;
            }else
            {
                EnterAlert = false;
            }
            if(OutRule == "1")
            {
                ExitAlert = true;
            }else
            {
                ExitAlert = false;
            }
        }

        /// <summary>
        /// The parameter hides the FenceID property, so the ID passed in is deleted, not the one
        /// this view model holds.
        /// </summary>
        public async Task<bool> DeleteFence(string FenceID)
        {
            Logger.o.Info("FenceCreateViewModel.DeleteFence");
            return await dataStore.DeleteFence(FenceID);
        }

        /// <summary>
        /// The toggle happens here rather than through binding, so CheckNumber is counted before
        /// the flip. With more than 100 already checked, ticking another item only shows a warning;
        /// unticking always goes through.
        /// </summary>
        private async void OnToggleItemCommand(MultPickerItem item)
        {
            Logger.o.Info("FenceCreateViewModel.OnToggleItemCommand");
            
            CheckNumber = ListItems.Count(i => i.IsChecked == true);
            Logger.o.Info("FenceCreateViewModel.OnToggleItemCommand.CheckNumber" + CheckNumber.ToString());

            if (CheckNumber  > 100 && item.IsChecked == false)
            {
                await PopupAlert.Display(AppResources.Warning, AppResources.NoMoreDevices, AppResources.Confirm, true);
            }
            else
            {
                item.IsChecked = !item.IsChecked;
            }
        }
    }
}
