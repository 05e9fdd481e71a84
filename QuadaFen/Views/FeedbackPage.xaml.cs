/*
 * Shows a feedback menu of four tappable frames, each opening a FeedbackDetailPage. Each tap
 * handler fetches a link string by key through ApiHelper, then pushes that page with the link and
 * a localized title. All handlers share one lastTapTime, so an accepted tap on any frame blocks
 * taps on every frame for the click interval. OnAppearing records the navigation stack depth, and
 * the handlers refuse to push while the stack is deeper than that.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuadaFen.ViewModels;
using QuadaFen.Api;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : ContentPage
    {
        private FeedbackViewModel feedbackViewModel;

        /// <summary>
        /// Navigation stack depth when this page last appeared; a deeper stack means a page has
        /// been pushed above this one.
        /// </summary>
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// Time of the last accepted tap, shared by all four handlers; null until the first tap, so
        /// the first tap is never debounced.
        /// </summary>
        private DateTime? lastTapTime;

        public FeedbackPage()
        {
            Util.Logger.o.Info("FeedbackPage");
            InitializeComponent();

            feedbackViewModel = new FeedbackViewModel();
            BindingContext = feedbackViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Re-read on every appearance, so after a detail page is popped the stored depth
            // matches the stack again and taps are accepted.
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
            OfflineNotice.UpdateNoticeBoard();
        }

        async void EBookFrame_Tapped(object sender, EventArgs e)
        {
            Util.Logger.o.Info("FeedbackPage.EBookFrame_Tapped");
            if (lastTapTime != null)
            {
                // If ClickIntervalMs were 500 and the last accepted tap was at 10:00:00.000, a tap
                // at 10:00:00.300 is dropped and one at 10:00:00.600 goes on.
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                {
                    return; // debounce functionality
                }
            }
            // Recorded before the depth check and the await, so a quick second tap is debounced
            // while the link is still being fetched and nothing has been pushed yet.
            lastTapTime = DateTime.Now;

            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return; // another page is already opened/loading
            }

            INavigation navigation = Shell.Current.Navigation;
            // The link is fetched again on every accepted tap, and the page is pushed only after
            // the fetch completes.
            string e_book_link = await ApiHelper.GetCallbackString("MenuEBook", true);
            await navigation.PushAsync(new FeedbackDetailPage(e_book_link,
                QuadaFen.Resources.AppResources.FeedbackEBook));
        }

        async void OperationManualFrame_Tapped(object sender, EventArgs e)
        {
            Util.Logger.o.Info("FeedbackPage.OperationManualFrame_Tapped");
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                {
                    return; // debounce functionality
                }
            }
            lastTapTime = DateTime.Now;

            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return; // another page is already opened/loading
            }

            INavigation navigation = Shell.Current.Navigation;
            // Same flow as the e-book handler; only the lookup key and the page title differ.
            string op_link = await ApiHelper.GetCallbackString("ServiceManualOMM", true);
            await navigation.PushAsync(new FeedbackDetailPage(op_link,
                QuadaFen.Resources.AppResources.FeedbackOperationManual));
        }

        async void ServiceManualFrame_Tapped(object sender, EventArgs e)
        {
            Util.Logger.o.Info("FeedbackPage.ServiceManualFrame_Tapped");
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                {
                    return; // debounce functionality
                }
            }
            lastTapTime = DateTime.Now;

            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return; // another page is already opened/loading
            }

            INavigation navigation = Shell.Current.Navigation;
            // Same flow as the e-book handler, with its own lookup key and title.
            string sm_link = await ApiHelper.GetCallbackString("MenuServiceManual", true);
            await navigation.PushAsync(new FeedbackDetailPage(sm_link,
                QuadaFen.Resources.AppResources.FeedbackServiceManual));
        }

        async void EquipmentFrame_Tapped(object sender, EventArgs e)
        {
            Util.Logger.o.Info("FeedbackPage.EquipmentFrame_Tapped");
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                {
                    return; // debounce functionality
                }
            }
            lastTapTime = DateTime.Now;

            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return; // another page is already opened/loading
            }

            INavigation navigation = Shell.Current.Navigation;
            // Same flow as the e-book handler, with its own lookup key and title.
            string equipment_link = await ApiHelper.GetCallbackString("EquipmentlMenu", true);
            await navigation.PushAsync(new FeedbackDetailPage(equipment_link,
                QuadaFen.Resources.AppResources.FeedbackEquipment));
        }
    }
}
