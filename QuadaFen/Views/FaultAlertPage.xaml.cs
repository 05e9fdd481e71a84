/*
 * Hosts the fault alert screen as a tabbed page whose list tab and statistics tab are built from
 * one shared filter view model. A tap on the filter icon, throttled by a minimum interval, opens
 * the filter popup. When the popup is confirmed, the page updates the icon, serializes the chosen
 * filter into searchString as JSON, sets the searching flag through MessagingCenter, and reloads
 * the list behind a refreshing popup.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Extensions;
using QuadaFen.Controls;
using QuadaFen.Resources;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using QuadaFen.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaultAlertPage : STabbedPage
    {

        /// <summary>
        /// Time of the last accepted filter tap; it stays null until the first tap, so the first
        /// tap is never throttled.
        /// </summary>
        DateTime? lastTapTime;

        private FaultAlertFilterViewModel filterViewModel;

        private FaultListViewModel faultListViewModel;

        /// <summary>
        /// Replaced with fresh JSON each time the filter popup is confirmed; it starts empty.
        /// </summary>
        public string searchString = "";

        /// <summary>
        /// Changed only by the "SetValue" message subscribed in the constructor.
        /// </summary>
        bool isSearching;

        public FaultAlertPage()
        {
            Logger.o.Info("FaultAlertPage constructor");
            InitializeComponent();

            filterViewModel = new FaultAlertFilterViewModel();
            // The filter view model must exist first, because the list view model takes it and the
            // statistics tab gets the same instance.
            faultListViewModel = new FaultListViewModel(filterViewModel);

            this.Children.Add(new FaultListPage(faultListViewModel));
            this.Children.Add(new FaultStatisticPage(filterViewModel));

            // Any FaultAlertPage that sends "SetValue" with a bool updates this page's flag,
            // including the send this page makes before a reload.
            MessagingCenter.Subscribe<FaultAlertPage, bool>(this, "SetValue", (sender, value) => {
                isSearching = value;
            });

            Logger.o.Info("RuntimeInformation.FrameworkDescription：" + RuntimeInformation.FrameworkDescription);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the status bar matches the page background each time
            // the page returns to view.
            QuadaFen.Services.ThemeService.OSThemeService.SetStatusBarBackgroundColor((Color)App.Current.Resources["PageBackgroundColor"]);
        }

        private async void FilterIcon_Clicked(object sender, EventArgs e)
        {
                
            if (lastTapTime != null)
            {
                // lastTapTime is updated only for accepted taps, so a burst of rapid taps is
                // measured from the first one.
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                {
                    return;
                }
            }
            lastTapTime = DateTime.Now;

                if (true == await FaultAlertFilterPage.DisplayAsync(this.filterViewModel))
                {
                    Logger.o.Info("FaultAlertFilterPage: " + filterViewModel.UserName + "id:" + filterViewModel.MachineModelId + "type:" + filterViewModel.MachineType);
                    // The plain icon is shown only when all four filter fields are null or empty;
                    // otherwise the active icon is shown.
                    if (string.IsNullOrEmpty(filterViewModel.SerialNumber) && string.IsNullOrEmpty(filterViewModel.UserName) && string.IsNullOrEmpty(filterViewModel.MachineModelName)&& string.IsNullOrEmpty(filterViewModel.MachineType))
                    {
                        FilterIcon.IconImageSource = "toolbar_filter0";
                    }
                    else
                    {
                        FilterIcon.IconImageSource = "toolbar_filter1";
                    }
                    var locationId = new List<string>();
                    List<string> userId;
                    // Comma-separated ids become a list, so "u1,u2" gives ["u1","u2"]. A null or
                    // empty value gives an empty list, which serializes as [] rather than null.
                    if (filterViewModel.UserId != null && filterViewModel.UserId.Length > 0)
                    {
                        userId = filterViewModel.UserId.Split(',').ToList();
                    }
                    else
                    {
                        userId = new List<string>();
                    }
                    List<string> machineModelIds = new List<string>();
        Logger.o.Info(filterViewModel.MachineModelName);
                    if (filterViewModel.MachineModelName != null && filterViewModel.MachineModelName.Length > 0)
                    {
                        machineModelIds = filterViewModel.MachineModelName.Split(',').ToList();
                    }
                    string maxExpiredTime = null;
                    if (filterViewModel.SerialNumber != null)
                    {
                        maxExpiredTime = filterViewModel.SerialNumber;
                    }
                    // LocationIds is always an empty list here.
                    searchString = JsonConvert.SerializeObject(new { SerialNumber = maxExpiredTime, MachineModelNames = machineModelIds, MachineTypes = filterViewModel.MachineTypes, UserIds = userId, LocationIds = locationId });
                
                // The refreshing popup stays up from before the flag is set until the reload
                // finishes.
                await PopupRefreshing.DisplayAsync();
                MessagingCenter.Send<FaultAlertPage, bool>(this, "SetValue", true);
                await faultListViewModel.ExecuteLoadItemsCommand(true);
                await PopupRefreshing.Close();
            }
        }
    }
}
