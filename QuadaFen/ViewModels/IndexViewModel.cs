/*
 * Backs the home screen: it loads the user header, the bind-request counters and a first page of
 * equipment into an observable list, and drives a top bar that shows either a push-permission
 * reminder or the newest unread notice. The constructor either enters update mode through
 * VersionUpdate or starts the first load. It then subscribes to MessagingCenter messages that
 * reload the data, re-check update state or refresh the top bar. Reload is a try-lock around the
 * data fetch, followed by the reminder checks that feed RefreshTopBar. The tap commands push pages
 * only while the navigation stack is no deeper than the level that OnAppearing recorded, and
 * dismissals are saved in the PushReminder and NoticeReminder preferences.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JiguangPush;
using QuadaFen.Api.Dto;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using static QuadaFen.Services.ThemeService;
using QuadaFen.Util;
using QuadaFen.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class IndexViewModel : BaseViewModel
    {
        /// <summary>
        /// With an initial count of 1 and Wait(0) in Reload, this works as a try-lock: a Reload
        /// that starts while another holds it returns at once instead of queueing.
        /// </summary>
        private readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Holds the composed "label: title" text of the pending notice, kept apart from
        /// TopBarTitle so the bar can switch back to it after the push reminder is dismissed or
        /// acted on.
        /// </summary>
        private string topBarNoticeText = "";
        public string PageType { get; set; }
        /// <summary>
        /// The navigation stack depth recorded in OnAppearing. Tap commands return when the stack
        /// is deeper than this. For example, with a level of 1 and a stack count of 2, a page is
        /// already pushed, so a second tap pushes nothing.
        /// </summary>
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// Set only when no app update is pending, either here or in VersionUpdate. While the
        /// update screen is shown it stays null and no list is loaded.
        /// </summary>
        public Task Initialization { get; private set; }
        public Command RefreshCommand { get; }
        /// <summary>
        /// Time of the last accepted top-bar tap, null before the first one; used to debounce
        /// TapTopBarCommand.
        /// </summary>
        private DateTime? lastTapTime;
        /// <summary>
        /// Set by Reload when push permission is missing and the user has not turned the reminder
        /// off. It outranks the notice reminder in RefreshTopBar and in both top-bar commands.
        /// </summary>
        private bool hasPushReminder;
        /// <summary>
        /// Set by Reload only when the first notice is unexpired, unread and not the one whose id
        /// was saved on dismissal.
        /// </summary>
        private bool hasNoticeReminder;
        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }
        private string dealer;
        public string Dealer
        {
            get => dealer;
            set => SetProperty(ref dealer, value);
        }
        private string cwsId;
        public string CwsId
        {
            get => cwsId;
            set => SetProperty(ref cwsId, value);
        }
        private string userName;
        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }
        /// <summary>
        /// Turned off by VersionUpdate while an update is pending, so the account settings cannot
        /// be edited.
        /// </summary>
        private bool isEditable = true;
        public bool IsEditable
        {
            get => isEditable;
            set => SetProperty(ref isEditable, value);
        }
        private bool isUpdateVisible;
        public bool IsUpdateVisible
        {
            get => isUpdateVisible;
            set => SetProperty(ref isUpdateVisible, value);
        }
        private bool isIOS;
        public bool IsIOS
        {
            get => isIOS;
            set => SetProperty(ref isIOS, value);
        }
        private bool isAndroid;
        public bool IsAndroid
        {
            get => isAndroid;
            set => SetProperty(ref isAndroid, value);
        }
        private string appUrl;
        public string AppUrl
        {
            get => appUrl;
            set => SetProperty(ref appUrl, value);
        }

        private bool isOffline;
        public bool IsOffline
        {
            get => isOffline;
            set => SetProperty(ref isOffline, value);
        }

        /// <summary>
        /// Empty-list hint. RefreshListTips swaps it for the no-network text while the offline flag
        /// is set.
        /// </summary>
        private string listTips = AppResources.EquipmentNoBindingTips;

        public string ListTips
        {
            get => listTips;
            set => SetProperty(ref listTips, value);
        }

        private bool isTopBarVisible;
        public bool IsTopBarVisible
        {
            get => isTopBarVisible;
            set => SetProperty(ref isTopBarVisible, value);
        }
        /// <summary>
        /// Backs TopBarTitle, which may hold the push-reminder text rather than a notice title.
        /// </summary>
        private string noticeTitle;
        public string TopBarTitle
        {
            get => noticeTitle;
            set => SetProperty(ref noticeTitle, value);
        }

        /// <summary>
        /// Only written when a notice reminder is found, so it keeps its previous value otherwise.
        /// Used as the route parameter on tap and saved under NoticeReminder on dismissal.
        /// </summary>
        private string noticeId;
        public string NoticeId
        {
            get => noticeId;
            set => SetProperty(ref noticeId, value);
        }
        private readonly EquipmentDataStore equipmentDataStore;
        public ObservableCollection<EquipmentList> EquipmentListItems { get; set; }

        /// <summary>
        /// Total equipment count reported by the server, not the number of rows shown, which the
        /// homepage page size limits; 0 when the role is missing or the result is empty.
        /// </summary>
        private int approvedAmount;

        public int ApprovedAmount
        {
            get { return approvedAmount; }
            set => SetProperty(ref approvedAmount, value);
        }
        private int rejectAmount;

        public int RejectAmount
        {
            get { return rejectAmount; }
            set => SetProperty(ref rejectAmount, value);
        }
        private int waitApproveAmount;

        public int WaitApproveAmount
        {
            get { return waitApproveAmount; }
            set => SetProperty(ref waitApproveAmount, value);
        }

        private readonly NoticesDataStore DataStore = new NoticesDataStore();

        /// <summary>
        /// Runs the setup once: header info, commands, update-or-load choice, then message
        /// subscriptions that stay live for the instance's lifetime.
        /// </summary>
        public IndexViewModel()
        {
            Logger.o.Info("IndexViewModel constructor");
            ThemeService.OSThemeService.SetStatusBarBackgroundColor(((Color)Application.Current.Resources["PageBackgroundColor"]));

            equipmentDataStore = Utility.GetEquipmentDataStore();
            EquipmentListItems = new ObservableCollection<EquipmentList>();
            // Pull-to-refresh goes through ExecuteLoadItemsCommand, so permissions are refreshed
            // before each manual reload.
            RefreshCommand = new Command(async () => await ExecuteLoadItemsCommand());
            IsEditable = true;
            IsUpdateVisible = false;
            CurrentPageLevel = 0;
            UpdateUserInfo();
            // When an update is available nothing is loaded here. Loading starts later, once an
            // AppVersionUpdated message leads VersionUpdate to find no pending update.
            if (AuthService.I.IsAppUpdateAvailable)
            {
                VersionUpdate();
            }
            else
            {
                Initialization = InitializeAsync();
            }

            // On a user switch the header is rebuilt and the data reloaded, without the permission
            // refresh that ExecuteLoadItemsCommand does first.
            MessagingCenter.Subscribe<Application, bool>(this, "UserChanged", async (app, hasUpdate) =>
            {
                UpdateUserInfo();
                await Reload(false);
            });

            MessagingCenter.Subscribe<Application>(this, "AppVersionUpdated", (app) =>
            {
                // Comparing with IsUpdateVisible makes repeated messages with an unchanged state
                // do nothing, so InitializeAsync is not restarted by each one.
                if (AuthService.I.IsAppUpdateAvailable != IsUpdateVisible)
                {
                    VersionUpdate();
                }
            });
            MessagingCenter.Subscribe<Application>(this, "NetworkStateChanged", (app) =>
            {
                // The offline flag changes both the top bar, which hides when offline, and the
                // empty-list hint.
                RefreshTopBar();
                RefreshListTips();
            });

            MessagingCenter.Subscribe<string>(this, "RefreshList", async sender =>
            {
                // Only these three sender strings trigger a reload; any other "RefreshList" sender
                // is ignored.
                if (sender.Equals("OfflineNotice") || sender.Equals("ApiHelper") || sender.Equals("EquipmentListViewModel")) await Reload(false);
            });
        }

        protected async Task InitializeAsync()
        {
            Logger.o.Info("IndexViewModel InitializeAsync");
            await ExecuteLoadItemsCommand();
        }

        /// <summary>
        /// Sets IsRefreshing to false before loading, so a bound refresh indicator stops at once
        /// rather than when the data arrives. The permission update comes before Reload because
        /// Reload's role checks read those permissions.
        /// </summary>
        public async Task ExecuteLoadItemsCommand()
        {
            IsRefreshing = false;
            await AuthService.UpdatePermissionsAsync();

            await Reload(false);
        }

        /// <summary>
        /// isQuickUpdate only decides whether IsBusy is raised; every call in this class passes
        /// false.
        /// </summary>
        public async Task Reload(bool isQuickUpdate)
        {
            Logger.o.Info("IndexViewModel.Reload");
            if (!runningSemaphore.Wait(0))
                return;
            if (!isQuickUpdate)
                IsBusy = true;
            try
            {
                //待批准提醒
                if ((Utility.HasEquipmentBindRequestListRole()))
                {
                    // Fetches the first page of bind requests with no filters only to read the
                    // reject and waiting-approval counters, not the rows.
                    BindRequestListDto resultDb = await equipmentDataStore.GetBindRequestsByParameters(Consts.UIConfig.ListPageSize, 0, null, null, null);
                    // A null result, null data or an Amount of 0 zeroes both counters, so stale
                    // values never outlive an empty response.
                    if (resultDb != null && resultDb.Data != null && resultDb.Amount > 0)
                    {
                        RejectAmount = resultDb.RejectAmount;
                        WaitApproveAmount = resultDb.WaitApproveAmount;
                    }
                    else
                    {
                        RejectAmount = 0;
                        WaitApproveAmount = 0;
                    }
                }
                else
                {
                    RejectAmount = 0;
                    WaitApproveAmount = 0;
                }

                // Cleared before the role check, so a user without the equipment role sees an
                // empty list rather than a previous user's items.
                EquipmentListItems.Clear();
                if ((Utility.HasEquipmentManageRole()))
                {
                    var result = await equipmentDataStore.GetEquipmentsByParameters(Consts.UIConfig.HomepageListPageSize, 0, null, null, null, null, null, null,
                        0, 0, null);

                    if (result != null && result.Data != null && result.Amount > 0)
                    {
                        foreach (var item in result.Data)
                        {
                            var hot = new EquipmentList();
                            hot.IsUnfold = true;
                            hot.New = item.New;
                            hot.SerialNumber = item.SerialNumber;
                            hot.Model = item.Model;
                            hot.NameNote = item.NameNote;
                            hot.EquipmentType = item.EquipmentType;
                            hot.Dealer = item.Dealer;
                            hot.Status = item.Status;
                            // "F" formats fixed-point with the culture's default decimals, for
                            // example 1234.5 becomes "1234.50" under a culture with two decimals.
                            // A null value shows as "-".
                            hot.TotalHours = item.TotalHours.HasValue
                                ? $"{item.TotalHours:F}"
                                : "-";
                            hot.Location = item.Location;
                            hot.LocationTime = item.LocationTime;
                            //Check if User Login's permission
                            hot.HasEBookViewRole = Utility.HasEBookViewRole();
                            hot.HasServiceManualViewRole = Utility.HasServiceManualViewRole();
                            EquipmentListItems.Add(hot);
                        }

                        ApprovedAmount = result.Amount;
                    }
                    else
                    {
                        ApprovedAmount = 0;
                    }
                }
                else
                {
                    ApprovedAmount = 0;
                }
            }
            catch (Exception e)
            {
                Logger.o.Error(e);
            }
            finally
            {
                IsBusy = false;
                // Released on every path after a successful Wait(0). The push and notice checks
                // below run after this release.
                runningSemaphore.Release();
            }

            var isGranted = await JPush.Service.HasPermission();
            hasPushReminder = false;
            // The preference defaults to true, so the reminder shows whenever permission is
            // missing until DismissTopBarCommand stores false.
            if (!isGranted && Preferences.Get("PushReminder", true))
            {
                hasPushReminder = true;
            }

            // Reset before the lookup, so a notice shown earlier disappears when the first notice
            // no longer qualifies or the list is empty.
            hasNoticeReminder = false;
            // Requests a single notice of any type with no date filters; only that first entry is
            // examined.
            NoticesDataStore.PageNoticeList noticesPageGrid = await DataStore.GetItemsByConditionsAsync(noticesTitle: null, noticestype: "All", createDateFrom: null, createDateTo: null, validFrom: null, validTo: null,
                skipCount: 0, requestedAmount: 1);

            if (noticesPageGrid.NoticeList != null && noticesPageGrid.amount > 0)
            {
                var recentNotice = noticesPageGrid.NoticeList.First();
                if (recentNotice.IsExpired == false)
                {
                    // The saved id defaults to "", so before any dismissal only the unread check
                    // decides.
                    if (recentNotice.IsNotRead == true && recentNotice.Id != Preferences.Get("NoticeReminder", ""))
                    {
                        hasNoticeReminder = true;
                        // NotificationType "01" takes the SystemNotice label and any other value
                        // the ProductSupport label; the bar text becomes that label, ": " and the
                        // notice title.
                        topBarNoticeText = recentNotice.NotificationType == "01" ? AppResources.SystemNotice : AppResources.ProductSupport;
                        topBarNoticeText = topBarNoticeText

                                           + ": " + recentNotice.NotificationTitle;
                        NoticeId = recentNotice.Id;
                    }
                }
            }

            // Applies the flags just computed; an offline flag still hides the bar regardless of
            // them.
            RefreshTopBar();
        }

        public Command<EquipmentList> HeadlineTapped
        {
            get
            {
                // The item must be in EquipmentListItems. Removing and reinserting it at the same
                // index raises collection-change events, so the list redraws that row with the
                // flipped IsUnfold.
                return new Command<EquipmentList>((item) =>
                      {
                          Logger.o.Info("IndexViewModel.HeadlineTapped");
                          if (item == null)
                              return;
                          var idx = EquipmentListItems.IndexOf(item);
                          EquipmentListItems.RemoveAt(idx);
                          item.IsUnfold = !item.IsUnfold;
                          EquipmentListItems.Insert(idx, item);
                      }
                );
            }
        }
        public Command<EquipmentList> ItemTapped
        {
            get
            {
                return new Command<EquipmentList>(async (item) =>
                {
                    Logger.o.Info("IndexViewModel.ItemTapped");

                    if (item == null)
                        return;
                    // Blocks a second push when a page was already pushed above this one, for
                    // example by a fast double tap.
                    if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
                        return;
                    await Shell.Current.Navigation.PushAsync(new EquipmentDetailTabbedPage(item.SerialNumber));
                });
            }
        }

        public Command<EquipmentList> ItemServiceManualTapped
        {
            get
            {
                return new Command<EquipmentList>(async (item) =>
                {
                    Logger.o.Info("IndexViewModel.ItemServiceManualTapped");

                    if (item == null)
                        return;
                    if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
                        return;
                    // Builds "model-XXX" from the model and the first three serial characters, so
                    // serial "ABC12345" with model "320" gives "320-ABC". A serial must then have
                    // at least three characters. An empty model gives an empty search model
                    // whatever the serial.
                    string searchModel = "";
                    if (!String.IsNullOrEmpty(item.Model))
                    {
                        if (!String.IsNullOrEmpty(item.SerialNumber))
                        {
                            searchModel = item.Model + '-' + item.SerialNumber.Substring(0, 3);
                        }
                        else
                        {
                            searchModel = item.Model;
                        }
                    }

                    string searchSerialNumber = "";
                    if (!String.IsNullOrEmpty(item.SerialNumber))
                    {
                        searchSerialNumber = item.SerialNumber;
                    }

                    await Shell.Current.Navigation.PushAsync(new ServiceManualQueryPage(searchModel, searchSerialNumber));
                });
            }
        }

        public Command<EquipmentList> ItemEBookTapped
        {
            get
            {
                return new Command<EquipmentList>(async (item) =>
                {
                    Logger.o.Info("IndexViewModel.ItemEBookTapped");

                    if (item == null)
                        return;
                    if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
                        return;

                    // Unlike the service manual search, the e-book search passes the model and
                    // serial unchanged, with empty strings for null values.
                    string searchModel = "";
                    if (!String.IsNullOrEmpty(item.Model))
                    {
                        searchModel = item.Model;
                    }

                    string searchSerialNumber = "";
                    if (!String.IsNullOrEmpty(item.SerialNumber))
                    {
                        searchSerialNumber = item.SerialNumber;
                    }

                    await Shell.Current.Navigation.PushAsync(new MachineEBookQueryResultPage(searchModel, searchSerialNumber));
                });
            }
        }

        public Command<EquipmentList> ItemTrajectoryTapped
        {
            get
            {
                return new Command<EquipmentList>(async (item) =>
                {
                    Logger.o.Info("EquipmentListViewModel.ItemTrajectoryTapped");

                    if (item == null)
                        return;
                    if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
                        return;

                    // Null or empty serials are passed as "" rather than null.
                    string searchSerialNumber = "";
                    if (!String.IsNullOrEmpty(item.SerialNumber))
                    {
                        searchSerialNumber = item.SerialNumber;
                    }

                    await Shell.Current.Navigation.PushAsync(new DrivingTrajectoryPage(searchSerialNumber));
                });
            }
        }

        public Command<EquipmentList> ItemFaultSingleTapped
        {
            get
            {
                return new Command<EquipmentList>(async (item) =>
                {
                    Logger.o.Info("EquipmentListViewModel.ItemFaultSingleTapped");

                    if (item == null)
                        return;
                    if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
                        return;

                    string searchSerialNumber = "";
                    if (!String.IsNullOrEmpty(item.SerialNumber))
                    {
                        searchSerialNumber = item.SerialNumber;
                    }

                    await Shell.Current.Navigation.PushAsync(new SingleFaultListPage(searchSerialNumber));
                });
            }
        }

        public Command DismissTopBarCommand
        {
            get
            {
                // With a push reminder pending, dismissal turns that reminder off permanently and
                // falls back to the notice text if one exists. Otherwise it hides the bar and
                // saves NoticeId, so the next Reload skips that notice.
                return new Command(() =>
                {
                    if (hasPushReminder)
                    {
                        Preferences.Set("PushReminder", false);
                        hasPushReminder = false;
                        if (hasNoticeReminder)
                        {
                            TopBarTitle = topBarNoticeText;
                        }
                        else
                        {
                            IsTopBarVisible = false;
                        }
                    }
                    else
                    {
                        IsTopBarVisible = false;
                        hasNoticeReminder = false;
                        Preferences.Set("NoticeReminder", NoticeId);
                    }
                });
            }
        }

        public Command TapTopBarCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (lastTapTime.HasValue)
                    {
                        // A tap within ClickIntervalMs of the last accepted tap is ignored.
                        // lastTapTime is updated before the navigation check, so a tap blocked by
                        // that check still restarts the interval.
                        if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                            return;
                    }

                    lastTapTime = DateTime.Now;
                    if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
                        return;

                    if (hasPushReminder)
                    {
                        // Opens the app's system settings. hasPushReminder is not cleared here;
                        // the next Reload recomputes it from the actual permission.
                        AppInfo.ShowSettingsUI();
                        if (hasNoticeReminder)
                        {
                            TopBarTitle = topBarNoticeText;
                        }
                        else
                        {
                            IsTopBarVisible = false;
                        }
                    }
                    else
                    {
                        // Navigates by route with the notice id as a query value.
                        // hasNoticeReminder stays true and no id is saved, so a later
                        // RefreshTopBar shows the notice again unless a Reload finds it read.
                        await Shell.Current.GoToAsync("NotificationDetailPage?ItemId=" + NoticeId);
                        IsTopBarVisible = false;
                    }
                });
            }
        }

        public void RefreshTopBar()
        {
            // Order of precedence: offline hides the bar, then the push reminder, then the notice,
            // otherwise hidden.
            if (Utility.GetIsOfflineFlag())
            {
                IsTopBarVisible = false;
            }
            else if (hasPushReminder)
            {
                IsTopBarVisible = true;
                TopBarTitle = AppResources.PushNotificationReminder;
            }
            else if (hasNoticeReminder)
            {
                IsTopBarVisible = true;
                TopBarTitle = topBarNoticeText;
            }
            else
            {
                IsTopBarVisible = false;
            }
        }

        public void RefreshListTips()
        {
            // Reads the same offline flag as RefreshTopBar, and the NetworkStateChanged handler
            // calls both.
            if (Utility.GetIsOfflineFlag())
            {
                IsOffline = true;
                ListTips = AppResources.EquipmentNoNetworkTips;
            }
            else
            {
                IsOffline = false;
                ListTips = AppResources.EquipmentNoBindingTips;
            }
        }

        private void VersionUpdate()
        {
            Logger.o.Info("IndexViewModel.VersionUpdate");
            // Switches between update mode, which shows the download link and locks editing, and
            // normal mode, which starts the first load.
            if (AuthService.I.IsAppUpdateAvailable)
            {
                IsEditable = false;    //更新时以更新页面为主，账号设置页面不给编辑
                IsUpdateVisible = true;
                AppUrl = AuthService.I.AppUpdateUrl;
                // Any platform other than "iOS" is treated as Android for choosing the update UI.
                if (Device.RuntimePlatform == "iOS")
                {
                    IsIOS = true;
                    IsAndroid = false;
                }
                else
                {
                    IsIOS = false;
                    IsAndroid = true;
                }
            }
            else
            {
                IsEditable = true;
                IsUpdateVisible = false;
                Initialization = InitializeAsync();
            }
        }
        private void UpdateUserInfo()
        {
            Logger.o.Info("IndexViewModel UpdateUserInfo");
            // Needs a non-null UserProfile. Dealer and user name come from the English or Chinese
            // fields depending on Utility.IsEN.
            var info = AuthService.I.UserProfile;
            CwsId = info.CWSID;
            Dealer = Utility.IsEN() ? info.DealerName_EN : info.DealerName_CN;
            UserName = Utility.IsEN() ? info.UserName_EN : info.UserName_CN;
        }

        public void OnAppearing()
        {
            // Records the depth each time the page appears, so the tap guards compare against the
            // current top of the stack. Re-running RefreshTopBar brings back a notice that was
            // hidden on tap but not dismissed.
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
            RefreshTopBar();
        }
    }
}
