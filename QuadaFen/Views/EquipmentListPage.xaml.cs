/*
 * Shows a paged equipment list and lets the user narrow it by search text, a filter dialog and
 * three connection-status buttons. The page owns one filter view model, which it shares with the
 * list view model, and each handler changes that shared filter and then asks the list view model
 * to reload. Scrolling to the end loads the next page. The create and filter buttons share one
 * tap-throttle timestamp, and map navigation is blocked while another page sits above this one.
 */
using System;
using QuadaFen.ViewModels;
using QuadaFen.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentListPage : ContentPage
    {
        /// <summary>
        /// Time of the last accepted tap. It is shared by the create button and the filter icon, so
        /// a tap on either one blocks the other until the click interval has passed.
        /// </summary>
        DateTime? lastTapTime;
        /// <summary>
        /// Holds the display key ("All", "Connected" or "NotConnected") that ChangeBackground
        /// reads. This differs from the value sent to the filter view model.
        /// </summary>
        public string EquipmentStatus;
        /// <summary>
        /// Navigation stack depth recorded in OnAppearing. Map_Tapped compares against it to tell
        /// whether a page has already been pushed.
        /// </summary>
        public int CurrentPageLevel { get; set; }

        private EquipmentFilterViewModel equipmentFilterViewModel;

        private EquipmentListViewModel equipmentListViewModel;

        public EquipmentListPage()
        {
            Logger.o.Info("EquipmentListPage");
            InitializeComponent();
            // The filter view model is built first and handed to the list view model, so both read
            // the same instance. That is why the handlers below change filter fields here and then
            // only call reload.
            equipmentFilterViewModel = new EquipmentFilterViewModel();
            equipmentListViewModel = new EquipmentListViewModel(equipmentFilterViewModel);
            BindingContext = equipmentListViewModel;

            // On a theme change, only Android reloads the list, and it passes false where every
            // other reload call passes true.
            MessagingCenter.Subscribe<QuadaFen.Services.ThemeService>(this, "ThemeChanged", (sender) =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    equipmentListViewModel.ExecuteLoadItemsCommand(false);
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            equipmentListViewModel.OnAppearing();

            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void ListView_ItemAppearing(System.Object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            // Fires only when the last item appears. For example, with 20 items, index 18 gives 20
            // > 20, which is false, while index 19 gives 21 > 20, which is true.
            if (e.ItemIndex + 2 > equipmentListViewModel.EquipmentListItems.Count) //预加载数量 
            {
                //加载下一页
                equipmentListViewModel.LoadNextPageCommand.Execute(null);
            }
        }

        private async void CreateBindRequestButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // A tap within ClickIntervalMs of the last accepted tap is dropped. For example, if
            // the interval were 500 ms, a tap 300 ms later returns here and does not move the
            // window.
            if (lastTapTime != null
                && lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
            {
                return;
            }
            lastTapTime = DateTime.Now;
            await Shell.Current.GoToAsync("CreateBindRequestPage");
        }

        async void SearchBar_TextChanged(System.Object sender, System.EventArgs e)
        {
            // Typing alone never searches. The list reloads here only when the box is emptied
            // after a criteria value has been set; otherwise the search waits for the search
            // button.
            if (equipmentFilterViewModel.SearchCriteria != null
                && string.IsNullOrEmpty(searchBar.Text)) //have search criteria and clear the search box
            {
                equipmentFilterViewModel.SearchCriteria = searchBar.Text;
                equipmentListViewModel.HasSearchCriteria = !string.IsNullOrEmpty(searchBar.Text);
                await equipmentListViewModel.ExecuteLoadItemsCommand(true);
            }
        }

        async void SearchBar_ButtonPressed(System.Object sender, System.EventArgs e)
        {
            // Copies the text into the shared filter before reloading, so the list view model
            // reads the new criteria.
            equipmentFilterViewModel.SearchCriteria = searchBar.Text;
            equipmentListViewModel.HasSearchCriteria = !string.IsNullOrEmpty(searchBar.Text);
            await equipmentListViewModel.ExecuteLoadItemsCommand(true);
        }

        private async void FilterIcon_Clicked(System.Object sender, System.EventArgs e)
        {
            if (lastTapTime != null
                && lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
            {
                return;
            }
            lastTapTime = DateTime.Now;
            // The filter is applied only when the dialog returns true; any other result leaves the
            // list and icon unchanged.
            if (await EquipmentFilterPage.DisplayAsync(equipmentFilterViewModel))
            {
                Logger.o.Info("EquipmentListPageFilter.DealerID: " + equipmentFilterViewModel.DealerId
                    + " MachineModelId: " + equipmentFilterViewModel.MachineModelId
                    + " type: " + equipmentFilterViewModel.MachineType
                    + " totalhourmax: " + equipmentFilterViewModel.TotalHoursMax.ToString()
                    + " total hour min: " + equipmentFilterViewModel.TotalHoursMin.ToString()
                    + " eqstatus: " + equipmentFilterViewModel.EquipmentStatus
                    + " location: " + equipmentFilterViewModel.LocationCode);
                // When every filter field is at its empty value, the icon goes back to its
                // unfiltered image, and HasSearchCriteria then depends only on whether the search
                // box has text.
                if (string.IsNullOrEmpty(equipmentFilterViewModel.DealerId)
                    && string.IsNullOrEmpty(equipmentFilterViewModel.MachineModelId)
                    && string.IsNullOrEmpty(equipmentFilterViewModel.MachineType)
                    && equipmentFilterViewModel.TotalHoursMax == 0
                    && equipmentFilterViewModel.TotalHoursMin == 0
                    && equipmentFilterViewModel.Status == ""
                    && string.IsNullOrEmpty(equipmentFilterViewModel.LocationCode))
                {                    
                    equipmentFilterViewModel.IsFiltered = false;
                    FilterIcon.IconImageSource = "toolbar_filter0";
                    equipmentListViewModel.HasSearchCriteria = !string.IsNullOrEmpty(searchBar.Text);
                }
                else
                {                    
                    // Any single filter field set counts as filtered and forces HasSearchCriteria
                    // to true, even with an empty search box.
                    equipmentFilterViewModel.IsFiltered = true;
                    FilterIcon.IconImageSource = "toolbar_filter1";
                    equipmentListViewModel.HasSearchCriteria = true;
                }
                await equipmentListViewModel.ExecuteLoadItemsCommand(true);
            }
        }

        /// <summary>
        /// Highlights the status button that matches EquipmentStatus and resets the other two to
        /// their unselected colours. Any value other than "All" or "Connected", including null,
        /// highlights NotConnected.
        /// </summary>
        private void ChangeBackground()
        {
            // The lane background is reapplied on every call, whichever button is chosen.
            Lane.BackgroundColor = (Color)Application.Current.Resources["OrderTakenStatusBackgroundColor"];

            if (EquipmentStatus == "All")
            {
                All.BackgroundColor = (Color)Application.Current.Resources["OrderTakenStatusColor"];
                All.TextColor = (Color)Application.Current.Resources["SecondButtonTextSelectedColor"];

                Connected.BackgroundColor = (Color)Application.Current.Resources["ButtonBackgroundColor"];
                Connected.TextColor = (Color)Application.Current.Resources["SecondButtonUnselectColor"];

                NotConnected.BackgroundColor = (Color)Application.Current.Resources["ButtonBackgroundColor"];
                NotConnected.TextColor = (Color)Application.Current.Resources["SecondButtonUnselectColor"];
            }
            else if (EquipmentStatus == "Connected")
            {
                Connected.BackgroundColor = (Color)Application.Current.Resources["OrderTakenStatusColor"];
                Connected.TextColor = (Color)Application.Current.Resources["SecondButtonTextSelectedColor"];

                All.BackgroundColor = (Color)Application.Current.Resources["ButtonBackgroundColor"];
                All.TextColor = (Color)Application.Current.Resources["SecondButtonUnselectColor"];

                NotConnected.BackgroundColor = (Color)Application.Current.Resources["ButtonBackgroundColor"];
                NotConnected.TextColor = (Color)Application.Current.Resources["SecondButtonUnselectColor"];
            }
            else
            {
                NotConnected.BackgroundColor = (Color)Application.Current.Resources["OrderTakenStatusColor"];
                NotConnected.TextColor = (Color)Application.Current.Resources["SecondButtonTextSelectedColor"];

                All.BackgroundColor = (Color)Application.Current.Resources["ButtonBackgroundColor"];
                All.TextColor = (Color)Application.Current.Resources["SecondButtonUnselectColor"];

                Connected.BackgroundColor = (Color)Application.Current.Resources["ButtonBackgroundColor"];
                Connected.TextColor = (Color)Application.Current.Resources["SecondButtonUnselectColor"];
            }
        }

        private async void All_Clicked(System.Object sender, System.EventArgs e)
        {
            EquipmentStatus = "All";
            // The filter view model gets "All", "Y" or "N", while the page field keeps the longer
            // key that the highlight logic uses.
            equipmentFilterViewModel.EquipmentStatus = "All";
            ChangeBackground();
            await equipmentListViewModel.ExecuteLoadItemsCommand(true);
        }

        private async void Connected_Clicked(System.Object sender, System.EventArgs e)
        {
            EquipmentStatus = "Connected";
            // "Y" is the filter value paired with the Connected button.
            equipmentFilterViewModel.EquipmentStatus = "Y";
            ChangeBackground();
            await equipmentListViewModel.ExecuteLoadItemsCommand(true);
        }

        private async void NotConnected_Clicked(System.Object sender, System.EventArgs e)
        {
            EquipmentStatus = "NotConnected";
            // "N" is the filter value paired with the NotConnected button.
            equipmentFilterViewModel.EquipmentStatus = "N";
            ChangeBackground();
            await equipmentListViewModel.ExecuteLoadItemsCommand(true);
        }

        private async void Map_Tapped(object sender, EventArgs e)
        {
            Logger.o.Info("EquipmentListPage Map_Tapped");
            // If the stack is deeper than the recorded level, a page is already pushed. For
            // example, a level of 2 becomes 3 after the overview opens, so further taps return
            // until the user comes back.
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return;
            }
            await Shell.Current.GoToAsync("EquipmentOverviewPage");
        }

    }
}
