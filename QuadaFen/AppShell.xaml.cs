/*
 * Registers route names for the app's pages and counts open popups through the popup service's
 * pushed and popping events. On each Shell navigation that count is checked first: while a popup
 * is open, a ".." back step is cancelled, and if the top popup is a PopupToast its background-tap
 * handler runs instead. Otherwise, when a page has set the static PageClosing callback, a pop is
 * cancelled and the callback is given a TaskCompletionSource to answer. The pop is redone only if
 * the answer is false, and PageClosing is cleared first so that the redone pop passes straight
 * through.
 */
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuadaFen
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// The page answers through the TaskCompletionSource: true keeps it open and false lets the
        /// pop go ahead.
        /// </summary>
        public delegate void PageClosingDelegate(TaskCompletionSource<bool> shouldCancelWaiter);
        /// <summary>
        /// Static, so there is one callback for the whole app. OnNavigating resets it to null once
        /// a pop is allowed, so a page must set it again to guard its next pop.
        /// </summary>
        public static PageClosingDelegate PageClosing { get; set; }

        /// <summary>
        /// Rises on Pushed and falls on Popping. OnNavigating reads it to decide whether a back
        /// step should close a popup instead of a page.
        /// </summary>
        private int popupCount = 0;

        public AppShell()
        {
            Logger.o.Info("AppShell");

            InitializeComponent();

            // Each registration lets GoToAsync reach the page by its type name, for example
            // GoToAsync(nameof(FenceMapPage)).
            Routing.RegisterRoute(nameof(NotificationDetailPage), typeof(NotificationDetailPage));
            Routing.RegisterRoute(nameof(NotificationsListPage), typeof(NotificationsListPage));
            Routing.RegisterRoute(nameof(NotificationsPage), typeof(NotificationsPage));
            Routing.RegisterRoute(nameof(SearchNotificationDetailPage), typeof(SearchNotificationDetailPage));

            Routing.RegisterRoute(nameof(EBookPage), typeof(EBookPage));
            Routing.RegisterRoute(nameof(EShopPage), typeof(EShopPage));
            Routing.RegisterRoute(nameof(MachineEBookQueryPage), typeof(MachineEBookQueryPage));
            Routing.RegisterRoute(nameof(PartsEBookQueryPage), typeof(PartsEBookQueryPage));
            Routing.RegisterRoute(nameof(PeriodMaintenancePartsQueryPage), typeof(PeriodMaintenancePartsQueryPage));
            Routing.RegisterRoute(nameof(ServiceManualQueryPage), typeof(ServiceManualQueryPage));

            Routing.RegisterRoute(nameof(EquipmentListPage), typeof(EquipmentListPage));
            Routing.RegisterRoute(nameof(EquipmentDetailTabbedPage), typeof(EquipmentDetailTabbedPage));
            Routing.RegisterRoute(nameof(BasicInfoPage), typeof(BasicInfoPage));
            Routing.RegisterRoute(nameof(ConfigurationInfoPage), typeof(ConfigurationInfoPage));
            Routing.RegisterRoute(nameof(RealTimeDataPage), typeof(RealTimeDataPage));
            Routing.RegisterRoute(nameof(UsageDataPage), typeof(UsageDataPage));
            Routing.RegisterRoute(nameof(UpdateEquipmentDetailPage), typeof(UpdateEquipmentDetailPage));
            Routing.RegisterRoute(nameof(EquipmentFilterPage), typeof(EquipmentFilterPage));
            Routing.RegisterRoute(nameof(BindRequestTabbedPage), typeof(BindRequestTabbedPage));
            Routing.RegisterRoute(nameof(BindRequestListPage), typeof(BindRequestListPage));
            Routing.RegisterRoute(nameof(BindRequestDetailPage), typeof(BindRequestDetailPage));
            Routing.RegisterRoute(nameof(CreateBindRequestPage), typeof(CreateBindRequestPage));
            Routing.RegisterRoute(nameof(ServiceManualMediaIOSPlayerPage), typeof(ServiceManualMediaIOSPlayerPage));
            Routing.RegisterRoute(nameof(ServiceManualMediaAndroidPlayerPage), typeof(ServiceManualMediaAndroidPlayerPage));
            Routing.RegisterRoute(nameof(MachineEBookQueryResultPage), typeof(MachineEBookQueryResultPage));

            Routing.RegisterRoute(nameof(TermsOfUsePage), typeof(TermsOfUsePage));
            Routing.RegisterRoute(nameof(DealerPickerPage), typeof(DealerPickerPage));
            Routing.RegisterRoute(nameof(FeedbackPage), typeof(FeedbackPage));
            Routing.RegisterRoute(nameof(FeedbackDetailPage), typeof(FeedbackDetailPage));
            Routing.RegisterRoute(nameof(EquipmentOverviewPage), typeof(EquipmentOverviewPage));
            Routing.RegisterRoute(nameof(DrivingTrajectoryPage), typeof(DrivingTrajectoryPage));
            Routing.RegisterRoute(nameof(EquipmentReportPage), typeof(EquipmentReportPage));
            Routing.RegisterRoute(nameof(StatsReportPage), typeof(StatsReportPage));
            Routing.RegisterRoute(nameof(FaultAlertPage), typeof(FaultAlertPage));
            Routing.RegisterRoute(nameof(SingleFaultListPage), typeof(SingleFaultListPage));
            Routing.RegisterRoute(nameof(FaultListPage), typeof(FaultListPage));
            Routing.RegisterRoute(nameof(FenceListPage), typeof(FenceListPage));
            Routing.RegisterRoute(nameof(FenceCreatePage), typeof(FenceCreatePage));
            Routing.RegisterRoute(nameof(FenceCreateMapPage), typeof(FenceCreateMapPage));
            Routing.RegisterRoute(nameof(FenceCreateFinalPage), typeof(FenceCreateFinalPage));
            Routing.RegisterRoute(nameof(FenceAddEquipmentPage), typeof(FenceAddEquipmentPage));
            Routing.RegisterRoute(nameof(FenceEditAddEquipmentPage), typeof(FenceEditAddEquipmentPage));
            Routing.RegisterRoute(nameof(FenceEditPage), typeof(FenceEditPage));
            Routing.RegisterRoute(nameof(FenceMapPage), typeof(FenceMapPage));

            // Both handlers are attached to the singleton popup service and never detached.
            PopupNavigation.Instance.Popping += OnPopupClosing;
            PopupNavigation.Instance.Pushed += OnPopupOpened;
        }

        private void OnPopupOpened(Object sender, PopupNavigationEventArgs e)
        {
            popupCount++;
        }
        private void OnPopupClosing(Object sender, PopupNavigationEventArgs e)
        {
            // Popping fires when closing starts, so the count drops before the popup is gone.
            popupCount--;
        }

        /// <summary>
        /// This is async void because it overrides a void method. Shell reads args without
        /// awaiting, so Cancel must run before the first await, which is why it comes first in both
        /// branches.
        /// </summary>
        protected override async void OnNavigating(ShellNavigatingEventArgs args)
        {
            // Only a relative ".." step is taken over, so named routes still navigate while a
            // popup is open. When CanCancel is false, navigation proceeds normally.
            if (popupCount > 0 && args.Target.Location.OriginalString == ".." && args.CanCancel)
            {
                args.Cancel();
                // The last item of PopupStack is the top popup. For other popup types the
                // navigation stays cancelled and nothing closes.
                if ((PopupNavigation.Instance.PopupStack[PopupNavigation.Instance.PopupStack.Count - 1]) is PopupToast toast)
                {
                    toast.Background_Tapped(this, new EventArgs());
                }
            }
            else if (PageClosing != null)
            {
                if (args.Source == ShellNavigationSource.Pop || args.Source == ShellNavigationSource.PopToRoot)
                {
                    if (args.CanCancel)
                    {
                        // Shell cannot wait for the answer, so the pop is cancelled first and, if
                        // the page allows it, redone below as the same kind of pop; a single step back
                        // to the root goes through GoToAsync(".."), which keeps the root's query.
                        args.Cancel();
                        var tcs = new TaskCompletionSource<bool>();
                        // The callback may set the result at once or later, for example after a
                        // confirm dialog. Navigation waits until then.
                        PageClosing(tcs);
                        bool shouldCancel = await TaskWaiter(tcs);

                        if (!shouldCancel)
                        {
                            // Cleared before navigating again, so the OnNavigating call for the
                            // redone pop skips this branch instead of asking the page twice.
                            PageClosing = null;
                            try
                            {
                                // With three pages on the stack (root, list, detail), the count is
                                // 3, so the stack pops to root. With two pages, one ".." step
                                // reaches the root anyway.
                                if (args.Source == ShellNavigationSource.PopToRoot && Navigation.NavigationStack.Count > 2)
                                    await Navigation.PopToRootAsync();
                                else
                                    await GoToAsync("..");
                            }
                            catch (Exception e)
                            {
                                // A failure in the redone navigation is only logged, and the
                                // current page stays shown.
                                Logger.o.Error(e);
                            }

                        }
                    }
                }
            }
            // Runs on every path. On the guarded pop it runs only after the page has answered and
            // any redo has finished, by which time args is already cancelled.
            base.OnNavigating(args);

        }

        /// <summary>
        /// Awaits the page's result with no timeout, so OnNavigating stays suspended until the page
        /// sets a result.
        /// </summary>
        private async Task<bool> TaskWaiter(TaskCompletionSource<bool> taskCompletionSource)
        {
            return await taskCompletionSource.Task;

        }
    }
}
