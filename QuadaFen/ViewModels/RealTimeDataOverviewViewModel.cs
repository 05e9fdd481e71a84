/*
 * Loads equipment dashboard figures and exposes them as string properties for binding. The
 * constructor starts an unfiltered load and exposes it as Initialization. ReloadData later builds
 * a filtered request from the shared filter view model, shows a refresh popup around the fetch,
 * and overwrites the same properties. Both loads write the same fields after their await, so if
 * they overlap, whichever finishes last sets the shown values. OnAppearing records the navigation
 * stack depth for the page.
 */
using QuadaFen.Api.Dto;
using QuadaFen.Models;
using QuadaFen.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Globalization;
using QuadaFen.Resources;
using QuadaFen.Util;
using QuadaFen.Views;

namespace QuadaFen.ViewModels
{
    public class RealTimeDataOverviewViewModel : BaseViewModel
    {
        public string PageType { get; set; }

        private int currentPageLevel;

        /// <summary>
        /// Each figure starts as "0" until a load replaces it. Values are kept as the strings in
        /// the dashboard result, so any units or formatting come from that result rather than from
        /// this class.
        /// </summary>
        private string totalEquipment = "0";
        public string TotalEquipment
        {
            get => totalEquipment;
            set
            {
                SetProperty(ref totalEquipment, value);
            }
        }

        private string connectedEquipment = "0";
        public string ConnectedEquipment
        {
            get => connectedEquipment;
            set
            {
                SetProperty(ref connectedEquipment, value);
            }
        }

        private string averageFuelConsumption = "0";
        public string AverageFuelConsumption
        {
            get => averageFuelConsumption;
            set
            {
                SetProperty(ref averageFuelConsumption, value);
            }
        }

        private string averageWorkingHour = "0";
        public string AverageWorkingHour
        {
            get => averageWorkingHour;
            set
            {
                SetProperty(ref averageWorkingHour, value);
            }
        }

        private string workingRate = "0";
        public string WorkingRate
        {
            get => workingRate;
            set
            {
                SetProperty(ref workingRate, value);
            }
        }

        /// <summary>
        /// Starts as "0%", unlike WorkingRate's "0". Both are overwritten from the result on every
        /// load.
        /// </summary>
        private string workingRateDec = "0%";
        public string WorkingRateDec
        {
            get => workingRateDec;
            set
            {
                SetProperty(ref workingRateDec, value);
            }
        }

        /// <summary>
        /// DataTime and AssetsOnMap start empty rather than "0".
        /// </summary>
        private string dataTime = "";
        public string DataTime
        {
            get => dataTime;
            set
            {
                SetProperty(ref dataTime, value);
            }
        }

        private string assetsOnMap = "";
        public string AssetsOnMap
        {
            get => assetsOnMap;
            set
            {
                SetProperty(ref assetsOnMap, value);
            }
        }

        /// <summary>
        /// Obtained once in the constructor and used by both the initial and the filtered load.
        /// </summary>
        private readonly EquipmentDataStore DataStore;
        /// <summary>
        /// ReloadData reads this at call time, so whatever the filter holds when ReloadData is
        /// called is what gets sent.
        /// </summary>
        public readonly EquipmentV2FilterViewModel equipmentFilterViewModel;
        public RealTimeDataOverviewViewModel(EquipmentV2FilterViewModel filterVM)
        {
            Logger.o.Info("RealTimeDataOverviewViewModel()");
            
            
            equipmentFilterViewModel = filterVM;
            // Must be assigned before InitializeAsync starts, because that method calls DataStore
            // before its first await.
            DataStore = Utility.GetEquipmentDataStore();
            // Loading starts in the constructor; callers can await Initialization to know when the
            // unfiltered dashboard figures are in.
            Initialization = InitializeAsync();
        }

        /// <summary>
        /// Holds the task returned by InitializeAsync. An exception from the initial load is stored
        /// in this task and surfaces only when the task is awaited.
        /// </summary>
        public Task Initialization { get; private set; }

        /// <summary>
        /// Runs once from the constructor. At the first await, control can return, so construction
        /// may finish before the figures arrive.
        /// </summary>
        protected async Task InitializeAsync()
        {
            Logger.o.Info("RealTimeDataOverviewViewModel.Initialization()");

            
            // Initial load uses MapType 1 with empty lists, meaning no filters.
            EquipmentOverviewFilter request = new EquipmentOverviewFilter()
            {
                MapType = 1,
                Model = new List<string>(),
                EqptType = new List<string>(),
                Dealer = new List<string>(),
                EndCustomers = new List<string>()
            };
            // A null result would throw here; nothing catches it inside this method.
            var rs = await DataStore.GetEquipmentDashboard(request);
            // The initial load copies every field as returned. Unlike ReloadData, it applies no
            // fallback for a null fuel or working-hour value.
            TotalEquipment = rs.TotalEquipment;
            ConnectedEquipment = rs.ConnectedEquipment;
            AverageFuelConsumption = rs.AverageFuelConsumption;
            AverageWorkingHour = rs.AverageWorkingHour;
            WorkingRate = rs.WorkingRate;
            WorkingRateDec = rs.WorkingRateDec;
            AssetsOnMap = rs.AssetsOnMap;
            Logger.o.Info("RealTimeDataOverviewViewModel.WorkingRateDec: " + WorkingRateDec);
            DataTime = rs.DataTime;
        }

        public void OnAppearing()
        {
            // Stack depth at appearance, kept for comparison on later navigation.
            this.currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public void OnDisAppearing()
        {
        }        

        /// <summary>
        /// 按filter重新加载数据
        /// </summary>
        public async Task ReloadData(bool isReload = false)
        {
            Logger.o.Info("RealTimeDataOverviewViewModel.ReloadData");

            // The refresh popup is closed once the request finishes, whether or not it
            // succeeds.
            await PopupRefreshing.DisplayAsync();
            // The try begins only after the popup is shown, so an exception from DisplayAsync
            // itself skips the Close in finally.
            try
            {

            List<string> ModalList = new List<string>();
            if (equipmentFilterViewModel.MachineModelName != null && equipmentFilterViewModel.MachineModelName.Length > 0)
            {
                // Model names arrive comma-joined; an empty or null string gives an empty list
                // instead of one empty entry.
                ModalList = new List<string>(equipmentFilterViewModel.MachineModelName.Split(','));
            }
            // Always sent empty; the filter view model supplies no end customers.
            List<string> endCusList = new List<string>();
            List<string> dealerList;
            // Dealer ids follow the same rule as model names: "A,B" gives two entries, and null or
            // empty gives an empty list. Split keeps whitespace, so "A, B" gives "A" and " B".
            if (equipmentFilterViewModel.DealerId != null && equipmentFilterViewModel.DealerId.Length > 0)
            {
                dealerList = equipmentFilterViewModel.DealerId.Split(',').ToList();
            }
            else
            {
                dealerList = new List<string>();
            }
            // Both dates stay null when the filter has none, and are sent that way in the request.
            string warrantyStartDate = null;
            string warrantyEndDate = null;
            // Filter dates are parsed with the current culture's short date plus long time
            // pattern; a string in any other format makes ParseExact throw.
            string dateSeg = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
            if (!string.IsNullOrEmpty(equipmentFilterViewModel.WarrantyStartDate))
            {
                // The request carries only the date, as yyyy-MM-dd.
                warrantyStartDate = DateTime.ParseExact(equipmentFilterViewModel.WarrantyStartDate, dateSeg, null).ToString("yyyy-MM-dd");
            }
            if (!string.IsNullOrEmpty(equipmentFilterViewModel.WarrantyEndDate))
            {
                warrantyEndDate = DateTime.ParseExact(equipmentFilterViewModel.WarrantyEndDate, dateSeg, null).ToString("yyyy-MM-dd");
            }

            string totalHoursMin = null;
            string totalHoursMax = null;
            // Zero for both bounds means no hours filter; if either is set, both are sent, so min
            // 0 and max 500 goes as "0" and "500".
            if (equipmentFilterViewModel.TotalHoursMin != 0 || equipmentFilterViewModel.TotalHoursMax != 0)
            {
                totalHoursMin = equipmentFilterViewModel.TotalHoursMin.ToString();
                totalHoursMax = equipmentFilterViewModel.TotalHoursMax.ToString();
            }

            string serialNumber = null;
            // A null serial number is sent as null. An empty string passes through unchanged,
            // since only null is checked.
            if (equipmentFilterViewModel.SerialNumber != null)
            {
                serialNumber = equipmentFilterViewModel.SerialNumber;
            }

            // Uses the same MapType as the initial load. The single location code fills both
            // location fields, and Contains, MachineTypes and Status are taken straight from the
            // filter view model.
            EquipmentOverviewFilter request = new EquipmentOverviewFilter()
            {
                MapType = 1,
                Model = ModalList,
                Contains = equipmentFilterViewModel.Contains,
                SerialNumbers = serialNumber,
                EqptType = equipmentFilterViewModel.MachineTypes,
                Dealer = dealerList,
                EndCustomers = endCusList,
                TotalHoursMin = totalHoursMin,
                TotalHoursMax = totalHoursMax,
                EquipmentStatus = equipmentFilterViewModel.Status,
                WarrantyDateFrom = warrantyStartDate,
                WarrantyDateTo = warrantyEndDate,
                LocationCountryorRegion = equipmentFilterViewModel.LocationCode,
                LocationProvinceCityCounty = equipmentFilterViewModel.LocationCode
            };
            // As in the initial load, a null result would throw at the next line. The finally
            // still closes the popup, and the exception reaches the caller of ReloadData.
            var rs = await DataStore.GetEquipmentDashboard(request);
            TotalEquipment = rs.TotalEquipment;
            ConnectedEquipment = rs.ConnectedEquipment;
            // Only these two fields get a fallback when null; the others are copied as returned.
            AverageFuelConsumption = rs.AverageFuelConsumption == null ? "0.0L/h" : rs.AverageFuelConsumption;
            AverageWorkingHour = rs.AverageWorkingHour == null ? "0.0h" : rs.AverageWorkingHour;
            WorkingRate = rs.WorkingRate;
            WorkingRateDec = rs.WorkingRateDec;
            // AssetsOnMap, WorkingRate and WorkingRateDec may become null here if the result holds
            // null, since they get no fallback.
            AssetsOnMap = rs.AssetsOnMap;
            Logger.o.Info("RealTimeDataOverviewViewModel.WorkingRateDec: " + WorkingRateDec);
            DataTime = rs.DataTime;


            }
            finally
            {
                // Runs on success and on any exception from building the request or fetching,
                // including a ParseExact failure on a badly formatted date.
                await PopupRefreshing.Close();
            }

            
        }

    }
}
