/*
 * Holds the filter choices for a fence or equipment list screen: dealer, model, country or
 * location, serial number, hour range, status and warranty dates. The constructor creates the
 * picker collections and starts InitializeAsync, which fills the model list from FenceDataStore.
 * Each picker command opens a multi-select popup over one collection and, once the popup's task
 * completes, turns the checked items into comma-joined Id and name strings. LocationName and
 * LocationCode can also be set from outside through two MessagingCenter messages sent by
 * MultiPickerViewModel. Every value sits in a bindable property for the view and other code to
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class FenceListFilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays null until the first picker tap, so that first tap always passes the interval
        /// check.
        /// </summary>
        private DateTime? lastTapTime = null;
        /// <summary>
        /// Set only by OnAppearing, from the size of the Shell navigation stack at that moment.
        /// </summary>
        private int currentPageLevel = 0;

        /// <summary>
        /// Created in the constructor and used here only by InitializeAsync to fetch equipment
        /// models.
        /// </summary>
        private readonly FenceDataStore fenceDataStore;

        public Command SelectDealerCommand { get; }
        public Command SelectEquipmentModelCommand { get; }
        public Command SelectCountryCommand { get; }

        /// <summary>
        /// Each item's IsChecked flag is what OnSelectDealerCommand reads after the picker closes.
        /// </summary>
        public FullyObservableCollection<MultPickerItem> DealerList { get; set; }

        private string dealerId;
        public string DealerId
        {
            get { return dealerId; }
            set
            {
                SetProperty(ref dealerId, value);
            }
        }

        private string dealerName;
        public string DealerName
        {
            get { return dealerName; }
            set
            {
                SetProperty(ref dealerName, value);
            }
        }

        /// <summary>
        /// Filled once by InitializeAsync, with every item unchecked to start.
        /// </summary>
        public FullyObservableCollection<MultPickerItem> EquipmentModelList { get; set; }

        /// <summary>
        /// Comma-joined Ids of the checked models, built in the same order as MachineModelName.
        /// </summary>
        private string machineModelId;
        public string MachineModelId
        {
            get { return machineModelId; }
            set
            {
                SetProperty(ref machineModelId, value);
            }
        }
        private string machineModelName;
        public string MachineModelName
        {
            get { return machineModelName; }
            set
            {
                SetProperty(ref machineModelName, value);
            }
        }

        /// <summary>
        /// Empty input is stored as null, so this property reads as "" only until it is first
        /// assigned.
        /// </summary>
        private string searchCriteria = "";
        public string SearchCriteria
        {
            get { return searchCriteria; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SetProperty(ref searchCriteria, null);
                }
                else
                {
                    SetProperty(ref searchCriteria, value);
                }
            }
        }

        private List<string> machineTypes;

        public List<string> MachineTypes
        {
            get { return machineTypes; }
            set
            {
                SetProperty(ref machineTypes, value);
            }
        }

        /// <summary>
        /// The getter ignores the backing field and always joins MachineTypes, for example
        /// ["A","B"] gives "A,B". Assigning this property only raises a change notification.
        /// </summary>
        private string machineType;

        public string MachineType
        {
            get
            {
                // The constructor sets MachineTypes to an empty list, so this returns "" until
                // items are added. The model picker writes MachineModelId, not MachineTypes, so it
                // never changes this value.
                return string.Join(",", MachineTypes.ToArray());
            }
            set
            {
                SetProperty(ref machineType, value);
            }
        }

        /// <summary>
        /// Starts as "" rather than null, unlike most other text filters here.
        /// </summary>
        private string serialNumber = "";
        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                SetProperty(ref serialNumber, value);
            }
        }

        /// <summary>
        /// Both bounds start at 0, and no code here checks that the minimum stays below the
        /// maximum.
        /// </summary>
        private int totalHoursMin;
        public int TotalHoursMin
        {
            get { return totalHoursMin; }
            set
            {
                SetProperty(ref totalHoursMin, value);
            }
        }
        private int totalHoursMax;
        public int TotalHoursMax
        {
            get { return totalHoursMax; }
            set
            {
                SetProperty(ref totalHoursMax, value);
            }
        }

        /// <summary>
        /// Starts as "All", as does EquipmentBoundStatus below.
        /// </summary>
        private string equipmentStatus = "All";
        public string EquipmentStatus
        {
            get { return equipmentStatus; }
            set
            {
                SetProperty(ref equipmentStatus, value);
            }
        }

        private string status = "";
        public string Status
        {
            get { return status; }
            set
            {
                SetProperty(ref status, value);
            }
        }

        private string equipmentBoundStatus = "All";
        public string EquipmentBoundStatus
        {
            get { return equipmentBoundStatus; }
            set
            {
                SetProperty(ref equipmentBoundStatus, value);
            }
        }

        /// <summary>
        /// Written by two paths: the "SetValue" message and OnSelectCountryCommand. Whichever runs
        /// last decides the value.
        /// </summary>
        private string locationName;
        public string LocationName
        {
            get { return locationName; }
            set
            {
                SetProperty(ref locationName, value);
            }
        }

        private string locationCode;
        public string LocationCode
        {
            get { return locationCode; }
            set
            {
                SetProperty(ref locationCode, value);
            }
        }

        private string warrantyStartDate;
        public string WarrantyStartDate
        {
            get { return warrantyStartDate; }
            set
            {
                SetProperty(ref warrantyStartDate, value);
            }
        }

        private string warrantyEndDate;
        public string WarrantyEndDate
        {
            get { return warrantyEndDate; }
            set
            {
                SetProperty(ref warrantyEndDate, value);
            }
        }

        /// <summary>
        /// Starts as "Y". No code here changes it.
        /// </summary>
        private string contains = "Y";
        public string Contains
        {
            get { return contains; }
            set
            {
                SetProperty(ref contains, value);
            }
        }
        /// <summary>
        /// This list is never filled in the code shown, so the country picker opens with whatever a
        /// caller has added.
        /// </summary>
        public FullyObservableCollection<MultPickerItem> CountryList { get; set; }

        /// <summary>
        /// The collections are created before InitializeAsync starts, because the load adds items
        /// to EquipmentModelList.
        /// </summary>
        public FenceListFilterViewModel()
        {
            Logger.o.Info("FenceListFilterViewModel");
            fenceDataStore = new FenceDataStore();
            DealerList = new FullyObservableCollection<MultPickerItem>();
            EquipmentModelList = new FullyObservableCollection<MultPickerItem>();
            MachineTypes = new List<string>();
            EquipmentModelList = new FullyObservableCollection<MultPickerItem>();
            CountryList = new FullyObservableCollection<MultPickerItem>();
            SelectDealerCommand = new Command(OnSelectDealerCommand);
            SelectEquipmentModelCommand = new Command(OnSelectEquipmentModelCommand);
            SelectCountryCommand = new Command(OnSelectCountryCommand);
            // The Initialization task keeps the load's outcome. An exception from
            // GetEquipmentModelList is stored in the task and shows only when a caller awaits it.
            Initialization = InitializeAsync();

            // These subscriptions keep the view model registered with MessagingCenter, and nothing
            // shown unsubscribes them.
            MessagingCenter.Subscribe<MultiPickerViewModel, string>(this, "SetValue", (sender, value) =>
            {
                LocationName = value;
            });

            MessagingCenter.Subscribe<MultiPickerViewModel, string>(this, "SetLocationCode", (sender, value) =>
            {
                LocationCode = value;
            });
        }
        /// <summary>
        /// Callers can await this to know when EquipmentModelList is filled.
        /// </summary>
        public Task Initialization { get; private set; }

        /// <summary>
        /// Loads the model list into EquipmentModelList with every item unchecked. A null list from
        /// the store leaves the picker empty.
        /// </summary>
        private async Task InitializeAsync()
        {
            Logger.o.Info("EquipmentFilterViewModel.InitializeAsync");
            // equipment model list
            IEnumerable<EquipmentModel> list = await fenceDataStore.GetEquipmentModelList();
            //model list
            if (list != null)
            {
                foreach (EquipmentModel item in list)
                {
                    // ReferredObject keeps the original EquipmentModel, while Id and Text are
                    // copied for display and for the joined filter strings.
                    MultPickerItem model = new MultPickerItem
                    {
                        IsChecked = false,
                        IsVisible = true,
                        Id = item.Id,
                        Text = item.EquipmentModelName,
                        ReferredObject = item
                    };
                    EquipmentModelList.Add(model);
                }
            }
        }

        /// <summary>
        /// The method is async void so Command can call it. The command does not wait for the
        /// popup, and an exception here cannot be awaited by the caller.
        /// </summary>
        private async void OnSelectDealerCommand(object obj)
        {
            Logger.o.Info("EquipmentFilterViewModel.OnSelectDealerCommand");
            // One tap timestamp is shared by all three picker commands, so a tap on any picker
            // within 500 ms of a tap on another picker is also ignored.
            if (lastTapTime != null && lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
            {
                return;
            }
            lastTapTime = DateTime.Now;
            // The selection is read only after this task completes, so the Id and name strings
            // reflect the popup's final check state.
            await PopupMultiPicker.DisplayAsync(DealerList);
            // The Ids and names are joined in the same order, so position n in DealerId matches
            // position n in DealerName. If nothing is checked, both become "".
            DealerId = String.Join(",", DealerList.Where(item => item.IsChecked == true).Select(item => item.Id));
            // For example, checked items with Ids "3" and "7" and texts "North" and "South" give
            // DealerId "3,7" and DealerName "North,South".
            DealerName = String.Join(",", DealerList.Where(item => item.IsChecked == true).Select(item => item.Text)); ;
        }

        private async void OnSelectEquipmentModelCommand(object obj)
        {
            Logger.o.Info("EquipmentFilterViewModel.OnSelectEquipmentModelCommand");
            if (lastTapTime != null && lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
            {
                return;
            }
            lastTapTime = DateTime.Now;
            // Uses the same pattern as the dealer picker, but over the list that InitializeAsync
            // filled.
            await PopupMultiPicker.DisplayAsync(EquipmentModelList);
            MachineModelId = String.Join(",", EquipmentModelList.Where(item => item.IsChecked == true).Select(item => item.Id));
            MachineModelName = String.Join(",", EquipmentModelList.Where(item => item.IsChecked == true).Select(item => item.Text));
        }

        private async void OnSelectCountryCommand(object obj)
        {
            Logger.o.Info("EquipmentFilterViewModel.OnSelectCountryCommand");
            if (lastTapTime != null && lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
            {
                return;
            }
            lastTapTime = DateTime.Now;
            // The country picker also gets a title, taken from AppResources.EquipmentCountry.
            await PopupCountryPicker.DisplayAsync(CountryList, AppResources.EquipmentCountry);
            // Clearing the code first raises a change notification even when the new joined value
            // is the same as the old one.
            LocationCode = "";
            LocationCode = String.Join(",", CountryList.Where(item => item.IsChecked == true).Select(item => item.Id));
            // LocationName is not cleared first, so assigning an unchanged name raises no
            // notification. The country picker's result also replaces any name set earlier by the
            // "SetValue" message.
            LocationName = String.Join(",", CountryList.Where(item => item.IsChecked == true).Select(item => item.Text));
        }

        /// <summary>
        /// Records how deep the navigation stack is while this page is showing.
        /// </summary>
        public void OnAppearing()
        {
            // The count includes every page pushed on the current Shell navigation stack, this one
            // among them.
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public void OnDisAppearing()
        {
        }

    }
}
