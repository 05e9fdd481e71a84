/*
 * Drives a notification search page: a search bar, three filter panels (notification type, publish
 * date, expire date) and a paged list of results held in a single view model. Header taps open one
 * filter panel at a time, tracked by FilterCategory, and option taps write filter codes and date
 * ranges into the view model. A confirm tap closes the panel and reloads the list, and scrolling
 * to the last row asks for the next page. Tapping a row navigates by Shell route, passing the
 * row's ClassId as the item id.
 */
using System;
using QuadaFen.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchNotificationDetailPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and used as the BindingContext, so every handler below
        /// changes the same state that the XAML bindings show.
        /// </summary>
        SearchNotificationDetailViewModel _viewModel;

        public SearchNotificationDetailPage()
        {
            InitializeComponent();
            // The template is built before the binding context is set; root = this gives each
            // generated row a reference back to this page.
            SearchListView.ItemTemplate = new DataTemplate(new NoticeItemTemplate { root = this }.LoadDataTemplate);
            // Starts with all filter panels closed, type "All", both date types "01", and both
            // date ranges running from one year before today with no upper bound.
            this.BindingContext =  _viewModel = new SearchNotificationDetailViewModel();
            _viewModel.IsNotificationTypeVisible = false;
            _viewModel.IsPublishDateVisible = false;
            _viewModel.IsExpireDateVisible = false;
            _viewModel.NotificationType = "All";
            _viewModel.PublishDateType = "01";
            _viewModel.ExpireDateType = "01";
            _viewModel.IsOtherPublishDateVisible = true;
            _viewModel.IsOtherExpireDateVisible = true;
            DateTime Today = DateTime.Now.Date;
            _viewModel.PublishDateFrom = Today.AddYears(-1).Date;                    
            _viewModel.PublishDateTo = null;
            _viewModel.ExpireDateFrom = Today.AddYears(-1).Date;
            _viewModel.ExpireDateTo = null;
            _viewModel.IsNotificationTypeConfirmed = false;
            _viewModel.IsPublishDateCofirmed = false;
            _viewModel.IsExpireDateCofirmed = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model's own OnAppearing runs after the base call, every time the page is
            // shown again.
            _viewModel.OnAppearing();
        }

        async void SearchBar_ButtonPressed(object sender, EventArgs e)
        {
            // Copies the text again before reloading, so the query matches what is in the box even
            // if no TextChanged event fired.
            _viewModel.SearchCriteria = SearchBar.Text;
            await _viewModel.OnReloadItemsCommand();
        }

        void SearchBar_TextChanged(object sender, EventArgs e)
        {
            // Only keeps the criteria in step with the box; nothing reloads until the search
            // button or a filter confirm.
            _viewModel.SearchCriteria = SearchBar.Text;
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            // Pops this page off the current Shell navigation stack.
            await Xamarin.Forms.Shell.Current.Navigation.PopAsync();
        }

        async void Content_Clicked(object sender, EventArgs e)
        {
            // When the stack already holds more pages than CurrentPageLevel, a page has been
            // pushed above this one, so a repeated tap does not push a second detail page.
            if (Xamarin.Forms.Shell.Current.Navigation.NavigationStack.Count > _viewModel.CurrentPageLevel)
                return;

            // The tapped row's ClassId carries the item id; the sender must be a StackLayout or
            // the cast throws.
            var ItemId = ((StackLayout)sender).ClassId;
            // The query key comes from nameof, so renaming the detail view model's ItemId property
            // keeps the route in step.
            await Xamarin.Forms.Shell.Current.GoToAsync($"NotificationDetailPage?{nameof(NoticeDetailViewModel.ItemId)}={ItemId}");
        }

        async void Confirm_Clicked(object sender, EventArgs e)
        {
            var label = (Label)sender;

            // Clears the open-panel marker first, so whichever panel was open is treated as closed
            // after confirming.
            _viewModel.FilterCategory = "0";
            
            // A confirmed filter gets a bold header and its Confirmed flag set; an unknown ClassId
            // skips these branches but still reloads below.
            if (label.ClassId == "NotificationTypeConfirm")
            {
                NotificationType.FontAttributes = FontAttributes.Bold;
                _viewModel.IsNotificationTypeVisible = false;
                _viewModel.IsNotificationTypeConfirmed = true;
            }
            else if (label.ClassId == "PublishDateConfirm")
            {
                PublishDate.FontAttributes = FontAttributes.Bold;
                _viewModel.IsPublishDateVisible = false;
                _viewModel.IsPublishDateCofirmed = true;
            }
            else if (label.ClassId == "ExpireDateConfirm")
            {
                ExpireDate.FontAttributes = FontAttributes.Bold;
                _viewModel.IsExpireDateVisible = false;
                _viewModel.IsExpireDateCofirmed = true;
            }

            await _viewModel.OnReloadItemsCommand();
        }

        async void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Fires only for the last row: with 20 items, index 18 gives 20 > 20 (false) and index
            // 19 gives 21 > 20, so the next page loads.
            if (e.ItemIndex+2 > _viewModel.Items.Count)
            {
                await _viewModel.OnLoadNextPageCommand();
            }
        }

        void FilterCategory_Clicked(object sender, EventArgs e)
        {
            var label = (Label)sender;

            // All panels are hidden before the branches, so at most one panel is visible when the
            // handler returns.
            _viewModel.IsNotificationTypeVisible = false;
            _viewModel.IsPublishDateVisible = false;
            _viewModel.IsExpireDateVisible = false;

            if (label.ClassId == "NotificationType")
            {

                // Tapping the header of the panel already open closes it: FilterCategory goes back
                // to "0" and its panel stays hidden.
                if (_viewModel.FilterCategory == "1")
                {
                    _viewModel.FilterCategory = "0";
                    return;
                }

                // Codes "1", "2" and "3" mark the type, publish-date and expire-date panels as
                // open; "0" means none is open.
                _viewModel.FilterCategory = "1";
                _viewModel.IsNotificationTypeVisible = true;
                return;
            }

            if (label.ClassId == "PublishDate")
            {

                if (_viewModel.FilterCategory == "2")
                {
                    _viewModel.FilterCategory = "0";
                    return;
                }

                _viewModel.FilterCategory = "2";
                _viewModel.IsPublishDateVisible = true;
                return;
            }

            if (label.ClassId == "ExpireDate")
            {

                if (_viewModel.FilterCategory == "3")
                {
                    _viewModel.FilterCategory = "0";
                    return;
                }

                _viewModel.FilterCategory = "3";
                _viewModel.IsExpireDateVisible = true;
                return;
            }

            // A ClassId matching no header leaves every panel closed.
            _viewModel.FilterCategory = "0";
        }

        /// <summary>
        /// Repeats the header toggle for the image buttons next to each header.
        /// </summary>
        void FilterCategoryImage_Clicked(object sender, EventArgs e)
        {
            var imgButton = (ImageButton)sender;

            _viewModel.IsNotificationTypeVisible = false;
            _viewModel.IsPublishDateVisible = false;
            _viewModel.IsExpireDateVisible = false;

            // Uses Contains rather than equality, so any ClassId holding the header name matches;
            // the checks run in order, so the first match wins.
            if (imgButton.ClassId.Contains("NotificationType"))
            {

                if (_viewModel.FilterCategory == "1")
                {
                    _viewModel.FilterCategory = "0";
                    return;
                }

                _viewModel.FilterCategory = "1";
                _viewModel.IsNotificationTypeVisible = true;
                return;
            }


            if (imgButton.ClassId.Contains("PublishDate"))
            {

                if (_viewModel.FilterCategory == "2")
                {
                    _viewModel.FilterCategory = "0";
                    return;
                }
                _viewModel.FilterCategory = "2";
                _viewModel.IsPublishDateVisible = true;
                return;
            }

            if (imgButton.ClassId.Contains("ExpireDate"))
            {

                if (_viewModel.FilterCategory == "3")
                {
                    _viewModel.FilterCategory = "0";
                    return;
                }

                _viewModel.FilterCategory = "3";
                _viewModel.IsExpireDateVisible = true;
                return;
            }

            _viewModel.FilterCategory = "0";
        }

        void NotificationType_Clicked(System.Object sender, System.EventArgs e)
        {
            // Each option frame's ClassId picks the NotificationType code stored in the view
            // model; nothing reloads until the confirm label is tapped.
            var frame = (Frame)sender;

            if (frame.ClassId == "NotificationTypeAll")
            {
                _viewModel.NotificationType = "All";
                return;
            }

            if (frame.ClassId == "SystemNotification")
            {
                _viewModel.NotificationType = "01";
                return;
            }

            if (frame.ClassId == "ProductNotification")
            {
                _viewModel.NotificationType = "03";
                return;
            }
            // An unknown option falls back to "All".
            _viewModel.NotificationType = "All";
        }

        void PublishDate_Clicked(System.Object sender, System.EventArgs e)
        {
            var frame = (Frame)sender;

            // The custom date inputs are hidden by default and shown again only by the "All"
            // option or the fallback.
            _viewModel.IsOtherPublishDateVisible = false;

            // Taking the date part once keeps From and To on the same day boundary.
            DateTime Today = DateTime.Now.Date;

            if (frame.ClassId == "PublishDateAll")
            {
                _viewModel.PublishDateType = "01";
                _viewModel.PublishDateFrom = Today.AddYears(-1).Date;
                // Unlike the constructor, which leaves PublishDateTo null, this option sets the
                // upper bound to today.
                _viewModel.PublishDateTo = Today;
                _viewModel.IsOtherPublishDateVisible = true;
                return;
            }

            if (frame.ClassId == "PublishLatestMonth")
            {
                _viewModel.PublishDateType = "02";
                // AddMonths clamps to the last valid day, so the 31st becomes the 30th when the
                // month before has only 30 days.
                DateTime last = Today.AddMonths(-1).Date;
                _viewModel.PublishDateFrom = last;
                _viewModel.PublishDateTo = Today;
                return;
            }

            if (frame.ClassId == "PublishLatestYear")
            {
                _viewModel.PublishDateType = "03";
                DateTime last = Today.AddYears(-1).Date;
                _viewModel.PublishDateFrom = last;
                _viewModel.PublishDateTo = Today;
                return;
            }

            // An unknown option resets the type to "01" and shows the custom inputs but leaves the
            // dates as they were.
            _viewModel.PublishDateType = "01";
            _viewModel.IsOtherPublishDateVisible = true;
            return;
        }

        void ExpireDate_Clicked(System.Object sender, System.EventArgs e)
        {
            var frame = (Frame)sender;

            // Mirrors PublishDate_Clicked for the expire-date range: every option except "All" and
            // the fallback hides the custom inputs.
            _viewModel.IsOtherExpireDateVisible = false;

            DateTime Today = DateTime.Now.Date;

            if (frame.ClassId == "ExpireDateAll")
            {
                _viewModel.ExpireDateType = "01";
                _viewModel.ExpireDateFrom = Today.AddYears(-1).Date;
                _viewModel.ExpireDateTo = DateTime.Now.Date;
                _viewModel.IsOtherExpireDateVisible = true;
                return;
            }

            if (frame.ClassId == "ExpireLatestMonth")
            {
                _viewModel.ExpireDateType = "02";
                DateTime last = Today.AddMonths(-1).Date;
                _viewModel.ExpireDateFrom = last;
                _viewModel.ExpireDateTo = Today;
                return;
            }

            if (frame.ClassId == "ExpireLatestYear")
            {
                _viewModel.ExpireDateType = "03";
                DateTime last = Today.AddYears(-1).Date;
                _viewModel.ExpireDateFrom = last;
                _viewModel.ExpireDateTo = Today;
                return;
            }

            // As with publish dates, an unknown option resets only the type and the custom-input
            // visibility and leaves ExpireDateFrom and ExpireDateTo unchanged.
            _viewModel.ExpireDateType = "01";
            _viewModel.IsOtherExpireDateVisible = true;
            return;
        }
    }
}
