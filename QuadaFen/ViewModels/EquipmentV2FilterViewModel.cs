/*
 * Drives a second equipment filter screen with the same picker flow as the overview filter, plus
 * free-text search, serial number and a Contains flag. Construction creates the three picker
 * collections, starts an unawaited load that fills them from EquipmentDataStore, and stores that
 * task in Initialization. Each select command opens a popup over its collection, then writes the
 * ticked ids and names as comma-separated strings. One timestamp debounces all three commands
 * together. MessagingCenter messages from MultiPickerViewModel can overwrite the location name and
 * code at any time.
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
    public class EquipmentV2FilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared by all three select commands; null until the first accepted tap.
        /// </summary>
        private DateTime? lastTapTime = null;
        /// <summary>
        /// Shell navigation stack depth recorded when the page appears.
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



        private string searchCriteria;
        /// <summary>
        /// Empty and null input are both stored as null, so code that reads SearchCriteria only has
        /// to test for null, never for "".
        /// </summary>
        public string SearchCriteria { get { return searchCriteria; } set { if (string.IsNullOrEmpty(value)) SetProperty(ref searchCriteria, null); else SetProperty(ref searchCriteria, value); } }

        /// <summary>
        /// Starts as an empty string, unlike SearchCriteria, so reads never return null unless null
        /// is assigned.
        /// </summary>
        private string serialNumber = "";

        private List<string> machineTypes;
        public List<string> MachineTypes { get { return machineTypes; } set { SetProperty(ref machineTypes, value); } }

        private string machineType;
        /// <summary>
        /// Computed from MachineTypes on every read, for example "A,B" for two entries or "" for
        /// none; assigning this property does not change what the getter returns.
        /// </summary>
        public string MachineType { get { return string.Join(",", MachineTypes.ToArray()); } set { SetProperty(ref machineType, value); } }

        public string SerialNumber { get { return serialNumber; } set { SetProperty(ref serialNumber, value); } }

        private int totalHoursMin;
        public int TotalHoursMin { get { return totalHoursMin; } set { SetProperty(ref totalHoursMin, value); } }

        private int totalHoursMax;
        public int TotalHoursMax { get { return totalHoursMax; } set { SetProperty(ref totalHoursMax, value); } }


        /// <summary>
        /// Both status filters default to "All"; Status defaults to an empty string.
        /// </summary>
        private string equipmentStatus = "All";
        public string EquipmentStatus { get { return equipmentStatus; } set { SetProperty(ref equipmentStatus, value); } }

        private string status = "";
        public string Status { get { return status; } set { SetProperty(ref status, value); } }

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
        /// <summary>
        /// Defaults to "Y" when no value is chosen.
        /// </summary>
        private string contains = "Y";
        public string Contains { get { return contains; } set { SetProperty(ref contains, value); } }

        public FullyObservableCollection<MultPickerItem> CountryList { get; set; }


        public EquipmentV2FilterViewModel()
        {
            Logger.o.Info("EquipmentV2FilterViewModel");
            equipmentDataStore = new EquipmentDataStore();

            DealerList = new FullyObservableCollection<MultPickerItem>();

            EquipmentModelList = new FullyObservableCollection<MultPickerItem>();

            // Must be set before MachineType is read, since its getter joins this list.
            MachineTypes = new List<string>();

            EquipmentModelList = new FullyObservableCollection<MultPickerItem>();
            CountryList = new FullyObservableCollection<MultPickerItem>();

            SelectDealerCommand = new Command(OnSelectDealerCommand);
            SelectEquipmentModelCommand = new Command(OnSelectEquipmentModelCommand);
            SelectCountryCommand = new Command(OnSelectCountryCommand);

            // Loading runs in the background because constructors cannot await; callers that need
            // filled lists await Initialization.
            Initialization = InitializeAsync();

            // Location name pushed by a MultiPickerViewModel replaces the current one; the latest
            // of this message and the country picker result wins.
            MessagingCenter.Subscribe<MultiPickerViewModel, string>(this, "SetValue", (sender, value) =>
            {
                LocationName = value;
            });

            // Location code arrives through its own message, so the name and code are updated
            // independently.
            MessagingCenter.Subscribe<MultiPickerViewModel, string>(this, "SetLocationCode", (sender, value) =>
            {
                LocationCode = value;
            });
        }

        public Task Initialization { get; private set; }

        /// <summary>
        /// Loads dealers, then models, then nations, awaiting each before starting the next. A null
        /// list from the store is skipped, leaving that collection empty. New items are unchecked
        /// and visible and carry their source record in ReferredObject.
        /// </summary>
        async Task InitializeAsync()
        {
            Logger.o.Info("EquipmentFilterViewModel.InitializeAsync");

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
                // Rejects the tap while the shared interval is running: if the interval were 500
                // ms, a tap 300 ms after the last accepted one returns here, while a tap 600 ms
                // after it proceeds.
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }

            // The time is taken at the tap, before the popup is shown, so the interval does not
            // wait for the popup to close.
            lastTapTime = DateTime.Now;

            // The picker edits IsChecked on the shared items, which keep their state between
            // openings.
            await PopupMultiPicker.DisplayAsync(DealerList);

            // Joins the ticked items in list order: Ids 3 and 7 ticked give "3,7", and nothing
            // ticked gives "". DealerName uses the same order.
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

            // Model ids and names are joined in the same list order, so their positions line up.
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

            // The country picker gets a localized title from AppResources along with the list.
            await PopupCountryPicker.DisplayAsync(CountryList, AppResources.EquipmentCountry);

            // Cleared, then set to the ticked country ids; LocationName takes their names in the
            // same order, so codes and names line up by position.
            LocationCode = "";

            LocationCode = string.Join(",", CountryList.Where(a => a.IsChecked).Select(a => a.Id));
            LocationName = string.Join(",", CountryList.Where(a => a.IsChecked).Select(a => a.Text));
        }

        public void OnAppearing()
        {
            // Captures how many pages are on the Shell navigation stack when the page appears.
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public void OnDisAppearing()
        {
        }
    }
}
