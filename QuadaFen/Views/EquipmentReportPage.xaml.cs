/*
 * Hosts two tabs, a real-time overview and a stats report, which share one filter view model, and
 * turns the filter the user picks into a JSON search string. The constructor builds that filter
 * model, passes it into the overview's view model and the stats page, and subscribes to a
 * "SetValue" message that sets isSearching. Tapping the filter icon opens the filter page. When it
 * returns true, the icon image shows whether any filter is set, and the filter values are
 * converted and serialized into searchString. The overview data is then reloaded and "SetValue" is
 * sent with true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using QuadaFen.Controls;
using static QuadaFen.Services.ThemeService;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentReportPage : STabbedPage
    {

        /// <summary>
        /// Starts empty and is replaced each time a filter is applied in FilterIcon_Clicked.
        /// </summary>
        public string searchString = "";
        /// <summary>
        /// Null until the first accepted tap on the filter icon; used to ignore repeated taps.
        /// </summary>
        private DateTime? lastTapTime = null;
        private EquipmentV2FilterViewModel filterViewModel;

        private RealTimeDataOverviewViewModel realTimeDataOverviewViewModel;
        private bool isSearching = false;

        public EquipmentReportPage()
        {

            Logger.o.Info("EquipmentDetailTabbedPage constructor");

            InitializeComponent();
           
            filterViewModel = new EquipmentV2FilterViewModel();

            // The overview view model and the stats page receive the same filter instance, so
            // values set in the filter page are visible to both.
            realTimeDataOverviewViewModel = new RealTimeDataOverviewViewModel(filterViewModel);
            
            Children.Add(new RealTimeDataOverviewPage(realTimeDataOverviewViewModel));
            Children.Add(new StatsReportPage(filterViewModel));

            // Handles messages from any EquipmentReportPage, including this one, which sends true
            // after applying a filter.
            MessagingCenter.Subscribe<EquipmentReportPage, bool>(this, "SetValue", (sender, value) =>
            {
                isSearching = value;
            });
            Logger.o.Info("RuntimeInformation.FrameworkDescription："+RuntimeInformation.FrameworkDescription);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            OSThemeService.SetStatusBarBackgroundColor((Color) Application.Current.Resources["PageBackgroundColor"]);
        }



        private async void FilterIcon_Clicked(object sender, EventArgs e)
        {
            // Taps arriving within ClickIntervalMs of the last accepted tap are dropped; ignored
            // taps do not move lastTapTime, so the window is measured from the last accepted tap.
            if (lastTapTime != null)
            {
                if (((DateTime)lastTapTime).AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }

            lastTapTime = DateTime.Now;

            // A true result means the filter should be applied; otherwise nothing changes.
            bool close = await EquipmentV2FilterPage.DisplayAsync(filterViewModel);
            if (close)
            {
                Logger.o.Info("EquipmentV2FilterPage: " + filterViewModel.DealerName + "id:" + filterViewModel.MachineModelId + "type:" + filterViewModel.MachineType + "totalhourmax:" + filterViewModel.TotalHoursMax.ToString() + 
                    "total hour min:" + filterViewModel.TotalHoursMin.ToString() + "eqstatus:" + filterViewModel.EquipmentStatus + "location:" + filterViewModel.LocationCode +
                    "warrantyDate: " + filterViewModel.WarrantyStartDate + " EndDate: " + filterViewModel.WarrantyEndDate); ;


                // The icon shows toolbar_filter0 only when every listed field is empty or zero,
                // and toolbar_filter1 otherwise.
                if (string.IsNullOrEmpty(filterViewModel.SerialNumber) && 
                    string.IsNullOrEmpty(filterViewModel.DealerName) &&
                    string.IsNullOrEmpty(filterViewModel.MachineModelName) &&
                    string.IsNullOrEmpty(filterViewModel.MachineType) &&
                    filterViewModel.TotalHoursMax == 0 &&
                    filterViewModel.TotalHoursMin == 0 &&
                    filterViewModel.Status == "" &&
                    string.IsNullOrEmpty(filterViewModel.LocationName) &&
                    string.IsNullOrEmpty(filterViewModel.WarrantyStartDate) &&
                    string.IsNullOrEmpty(filterViewModel.WarrantyEndDate))
                {
                    FilterIcon.IconImageSource = "toolbar_filter0";
                }
                else
                {
                    FilterIcon.IconImageSource = "toolbar_filter1";
                }

                List<string> placeholder = new List<string>();

                List<string> maker;
                // DealerId holds a comma-separated list that is sent as Regions, e.g. "3,7"
                // becomes ["3","7"]; null or empty gives an empty list.
                if (filterViewModel.DealerId != null && filterViewModel.DealerId.Length > 0)
                {
                     maker = filterViewModel.DealerId.Split(',').ToList();
                }
                else
                {
                     maker = new List<string>();
                }

                List<string> modelNames = new List<string>();
                Logger.o.Info(filterViewModel.MachineModelName);


                // MachineModelName is split the same way; null or empty leaves modelNames empty.
                if (filterViewModel.MachineModelName != null && filterViewModel.MachineModelName.Length > 0)
                {
                    modelNames = filterViewModel.MachineModelName.Split(',').ToList();

                }

                Logger.o.Info("Parsing Date Start");

                string warrantyStartDate = null;
                string warrantyEndDate = null;

                // Filter dates are parsed with the current culture's short date plus long time
                // pattern; ParseExact throws FormatException if a stored string does not match it.
                string format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

                if (!string.IsNullOrEmpty(filterViewModel.WarrantyStartDate))
                {
                    // A null format provider means the current culture; the output is reduced to
                    // yyyy-MM-dd.
                    warrantyStartDate = DateTime.ParseExact(filterViewModel.WarrantyStartDate, format,null).ToString("yyyy-MM-dd");

                }

                if (!string.IsNullOrEmpty(filterViewModel.WarrantyEndDate))
                {
                    warrantyEndDate = DateTime.ParseExact(filterViewModel.WarrantyEndDate, format,null).ToString("yyyy-MM-dd");

                }
                Logger.o.Info("Parsing Date End");


                string minToal = null;
                string maxTotal = null;

                // Both hour bounds are sent when either is nonzero, e.g. min 0 and max 500 give
                // "0" and "500"; when both are zero, both stay null.
                if (filterViewModel.TotalHoursMin != 0 || filterViewModel.TotalHoursMax != 0)
                {
                    minToal = filterViewModel.TotalHoursMin.ToString();
                    maxTotal = filterViewModel.TotalHoursMax.ToString();
                }

                string SelectBySn = null;
                // A null serial number stays null, while an empty string is passed through
                // unchanged.
                if (filterViewModel.SerialNumber != null)
                {
                    SelectBySn = filterViewModel.SerialNumber;

                }
             
                // Property names of the anonymous object become the JSON keys exactly as written;
                // EquipmentType is fixed at 1 and ountrys is always an empty list.
                searchString = JsonConvert.SerializeObject(new
                {
                    EquipmentType = 1,
                    Contatins = filterViewModel.Contains,
                    serialNumberBegin = SelectBySn,
                    ModelNames = modelNames,
                    MachineTypes = filterViewModel.MachineTypes,
                    Regions = maker,
                    ountrys = placeholder,
                    TotalHourMin = minToal,
                    TotalHourMax = maxTotal,
                    EquipmentStatus = filterViewModel.Status,
                    WarrantyStartDate = warrantyStartDate,
                    WarrantyEndDate = warrantyEndDate,
                    SelectLocationCodes = filterViewModel.LocationCode, 
                    SelectLocationNames = filterViewModel.LocationName,
                });
                // The overview reload finishes before the "SetValue" message marks the page as
                // searching.
                await realTimeDataOverviewViewModel.ReloadData(false);
                MessagingCenter.Send(this, "SetValue", true);
                
            }
        }
    }
}
