/*
 * Backs an equipment filter screen. It loads dealers, equipment models and nations from
 * EquipmentDataStore into three picker collections. The user ticks entries in popup pickers, and
 * the ticked entries become comma-separated id and name strings on bindable properties. The
 * constructor starts loading without waiting and exposes the running task as Initialization, so
 * code that reads the lists should await it first. The three select commands share one tap
 * timestamp, so a tap on any picker blocks taps on all of them for the configured interval.
 * Location values can also arrive through MessagingCenter from MultiPickerViewModel, which
 * overwrites whatever the country picker set.
 */
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class EquipmentOverviewFilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Time of the last accepted picker tap, shared by all three select commands; it is null
        /// until the first tap, so the first tap always goes through.
        /// </summary>
        private DateTime? lastTapTime = null;
        /// <summary>
        /// Number of pages on the Shell navigation stack, captured in OnAppearing.
        /// </summary>
        private int currentPageLevel;

        public Command SelectDealerCommand { get; }
        public Command SelectEquipmentModelCommand { get; }
        public Command SelectCountryCommand { get; }

        private readonly EquipmentDataStore equipmentDataStore;
        public FullyObservableCollection<MultPickerItem> DealerList { get; set; }

        private string dealerId;
        public string DealerId { get { return dealerId; } set { SetProperty(ref dealerId, value); } }

        private string dealerName;
        public string DealerName { get { return dealerName; } set { SetProperty(ref dealerName, value); } }

        public FullyObservableCollection<MultPickerItem> EquipmentModelList { get; set; }

        private string machineModelId;
        public string MachineModelId { get { return machineModelId; } set { SetProperty(ref machineModelId, value); } }

        private string machineModelName;
        public string MachineModelName { get { return machineModelName; } set { SetProperty(ref machineModelName, value); } }

        private List<string> machineTypes;
        public List<string> MachineTypes { get { return machineTypes; } set { SetProperty(ref machineTypes, value); } }

        private string machineType;
        /// <summary>
        /// Reads are rebuilt from MachineTypes each time, not from the backing field: a list
        /// holding "A" and "B" reads as "A,B", and an empty list reads as "". To change what this
        /// returns, change MachineTypes.
        /// </summary>
        public string MachineType { get { return string.Join(",", MachineTypes.ToArray()); } set { SetProperty(ref machineType, value); } }

        private int totalHoursMin;
        public int TotalHoursMin { get { return totalHoursMin; } set { SetProperty(ref totalHoursMin, value); } }

        private int totalHoursMax;
        public int TotalHoursMax { get { return totalHoursMax; } set { SetProperty(ref totalHoursMax, value); } }


        /// <summary>
        /// Filter defaults: both status filters start as "All" and Status starts as an empty
        /// string, so an untouched filter carries these values.
        /// </summary>
        private string equipmentStatus = "All";
        public string EquipmentStatus { get { return equipmentStatus; } set { SetProperty(ref equipmentStatus, value); } }

        private string status = "";
        public string Status { get { return status; } set { SetProperty (ref status, value); } }

        private string equipmentBoundStatus = "All";
        public string EquipmentBoundStatus { get { return equipmentBoundStatus; } set { SetProperty(ref equipmentBoundStatus, value); } }

        private string locationName;
        public string LocationName { get { return locationName; } set { SetProperty(ref locationName, value); } }


        private string locationCode;
        public string LocationCode { get { return locationCode; } set { SetProperty(ref locationCode, value); } }

        private string warrantyStartDate;
        public string WarrantyStartDate { get { return warrantyStartDate; } set { SetProperty(ref warrantyStartDate, value); } }

        private string warrantyEndDate;
        public string WarrantyEndDate { get { return warrantyEndDate; } set { SetProperty(ref warrantyEndDate, value); } }

        public FullyObservableCollection<MultPickerItem> CountryList { get; set; }


        public EquipmentOverviewFilterViewModel()
        {
            Logger.o.Info("EquipmentFilterViewModel");
            equipmentDataStore = new EquipmentDataStore();

            // Must exist before anything reads MachineType, whose getter joins this list.
            MachineTypes = new List<string>();
            DealerList = new FullyObservableCollection<MultPickerItem>();

            EquipmentModelList = new FullyObservableCollection<MultPickerItem>();
            CountryList = new FullyObservableCollection<MultPickerItem>();

            SelectDealerCommand = new Command(OnSelectDealerCommand);
            SelectEquipmentModelCommand = new Command(OnSelectEquipmentModelCommand);
            SelectCountryCommand = new Command(OnSelectCountryCommand);

            // Constructors cannot await, so loading runs in the background and the task is kept in
            // Initialization for callers to await.
            Initialization = InitializeAsync();

            // A MultiPickerViewModel can push a location name here; whichever arrives last, this
            // message or the country picker result, is the value kept.
            MessagingCenter.Subscribe<MultiPickerViewModel, string>(this, "SetValue", (sender, value) =>
            {
                LocationName = value;
            });

            // Same pattern for the location code, kept separately from the name, so the two can be
            // updated by different messages.
            MessagingCenter.Subscribe<MultiPickerViewModel, string>(this, "SetLocationCode", (sender, value) =>
            {
                LocationCode = value;
            });
        }

        public Task Initialization { get; private set; }

        /// <summary>
        /// Fills the lists in a fixed order, each awaited before the next: dealers, then models,
        /// then nations. A null result from the store leaves that list empty instead of failing.
        /// Every item starts unchecked and visible and keeps its source record in ReferredObject.
        /// </summary>
        async Task InitializeAsync()
        {
            Logger.o.Info("EquipmentOverviewFilterViewModel.InitializeAsync");

            // Dealer List
            var list = await equipmentDataStore.GetCurrentUserDealerList();

            if (list != null)
            {
                foreach (var dealer in list)
                {
                    var item = new MultPickerItem
                    {
                        IsChecked = false,
                        IsVisible = true,
                        Id = dealer.Id,
                        Text = dealer.DealerName,
                        ReferredObject = dealer
                    };

                    DealerList.Add(item);
                }
            }

            var modelList = await equipmentDataStore.GetEquipmentModelList();

            if (modelList != null)
            {
                foreach (var model in modelList)
                {
                    var item = new MultPickerItem
                    {
                        IsChecked = false,
                        IsVisible = true,
                        Id = model.Id,
                        Text = model.EquipmentModelName,
                        ReferredObject = model
                    };

                    EquipmentModelList.Add(item);
                }
            }

            var i = await equipmentDataStore.GetNationList(1);

            if (i != null)
            {
                foreach (var item in i)
                {
                    var pickerItem = new MultPickerItem
                    {
                        IsChecked = false,
                        IsVisible = true,
                        Id = item.Id,
                        Text = item.NationName,
                        ReferredObject = item
                    };

                    CountryList.Add(pickerItem);
                }
            }
        }

        private async void OnSelectDealerCommand(object obj)
        {
            Logger.o.Info("EquipmentFilterViewModel.OnSelectDealerCommand");

            if (lastTapTime != null)
            {
                // Debounce: with an interval of 500 ms and a previous tap at time t, a tap at
                // t+300 ms returns here, while one at t+600 ms goes on.
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }

            // Stamped before the popup opens, so the interval counts from the tap, not from the
            // popup closing.
            lastTapTime = DateTime.Now;

            // The same item objects are passed on every call, so their IsChecked values persist
            // and reopening the picker shows earlier picks.
            await PopupMultiPicker.DisplayAsync(DealerList);

            // Ticked items are joined in list order: ticking the items with Ids 3 and 7 gives
            // "3,7", and ticking none gives an empty string, not null. The name string below
            // follows the same order.
            DealerId = string.Join(",", DealerList.Where(a => a.IsChecked).Select(a => a.Id));
            DealerName = string.Join(",", DealerList.Where(a => a.IsChecked).Select(a => a.Text));
        }

        private async void OnSelectEquipmentModelCommand(object obj)
        {
            Logger.o.Info("EquipmentFilterViewModel.OnSelectEquipmentModelCommand");

            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }

            lastTapTime = DateTime.Now;

            await PopupMultiPicker.DisplayAsync(EquipmentModelList);

            // Same joining rule for models, so the nth id in MachineModelId belongs to the nth
            // name in MachineModelName.
            MachineModelId = string.Join(",", EquipmentModelList.Where(a => a.IsChecked).Select(a => a.Id));
            MachineModelName = string.Join(",", EquipmentModelList.Where(a => a.IsChecked).Select(a => a.Text));
        }

        private async void OnSelectCountryCommand(object obj)
        {
            Logger.o.Info("EquipmentFilterViewModel.OnSelectCountryCommand");

            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }

            lastTapTime = DateTime.Now;

            // The country picker gets a localized title from AppResources as well as the list.
            await PopupCountryPicker.DisplayAsync(CountryList, AppResources.EquipmentCountry);

            // Cleared first, then set to the ticked countries' ids; LocationName then gets their
            // names in the same order, so the nth code matches the nth name.
            LocationCode = "";

            LocationCode = string.Join(",", CountryList.Where(a => a.IsChecked).Select(a => a.Id));
            LocationName = string.Join(",", CountryList.Where(a => a.IsChecked).Select(a => a.Text));
        }

        public void OnAppearing()
        {
            // Records the stack depth at the moment the page appears.
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public void OnDisAppearing()
        {
        }
    }
}
