/*
 * Holds the equipment filter selections and turns the user's multi-picker choices into
 * comma-joined strings that EquipmentListViewModel reads when it queries equipment. The
 * constructor starts InitializeAsync, which fills the dealer, model and country picker lists one
 * after another from EquipmentDataStore. It also subscribes to MultiPickerViewModel messages that
 * can set the location fields. Each select command shows a popup over one of these lists, waits
 * for it to close, then rebuilds the Id and Text strings from the items left checked. All three
 * commands share one tap timestamp, so a tap on one also holds off the others.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using QuadaFen.Models;
using QuadaFen.Services;
using QuadaFen.Resources;
using QuadaFen.Views;
using QuadaFen.Util;

namespace QuadaFen.ViewModels
{
    public class EquipmentFilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Time of the last accepted picker tap, shared by all three select commands. Null until
        /// the first tap, so the first tap always proceeds.
        /// </summary>
        private DateTime? lastTapTime;

        int currentPageLevel;

        private readonly EquipmentDataStore equipmentDataStore;
        public Command SelectDealerCommand { get; }
        public Command SelectEquipmentModelCommand { get; }
        public Command SelectCountryCommand { get; }

        public FullyObservableCollection<MultPickerItem> DealerList { get; set; }

        string dealerId;
        public string DealerId
        {
            get => dealerId;
            set => SetProperty(ref dealerId, value);
        }

        string dealerName;
        public string DealerName
        {
            get => dealerName;
            set => SetProperty(ref dealerName, value);
        }

        string secondHand = "";
        public string SecondHand
        {
            get => secondHand;
            set => SetProperty(ref secondHand, value);
        }

        string purchasingDate = "2000/1/1";
        public string PurchasingDate
        {
            get => purchasingDate;
            set => SetProperty(ref purchasingDate, value);
        }

        /// <summary>
        /// Evaluated once when the view model is built, as today's date in the current culture's
        /// short date format. It does not advance if the app stays open past midnight.
        /// </summary>
        string purchasingDateTo = DateTime.Today.ToShortDateString();
        public string PurchasingDateTo
        {
            get => purchasingDateTo;
            set => SetProperty(ref purchasingDateTo, value);
        }

        public FullyObservableCollection<MultPickerItem> EquipmentModelList { get; set; }

        string machineModelId;
        public string MachineModelId
        {
            get => machineModelId;
            set => SetProperty(ref machineModelId, value);
        }

        string machineModelName;
        public string MachineModelName
        {
            get => machineModelName;
            set => SetProperty(ref machineModelName, value);
        }

        string searchCriteria;
        /// <summary>
        /// Empty input is stored as null, so the equipment query receives null rather than "" once
        /// the search text is cleared.
        /// </summary>
        public string SearchCriteria { get { return searchCriteria; } set { if (string.IsNullOrEmpty(value)) { SetProperty(ref searchCriteria, null); } else { SetProperty(ref searchCriteria, value); } } }

        List<string> machineTypes;
        public List<string> MachineTypes { get => machineTypes; set => SetProperty(ref machineTypes, value); }

        string machineType;
        public string MachineType
        {
            // Read as the comma-join of MachineTypes, e.g. a list holding "A" and "B" yields "A,B"
            // and an empty list yields "". This joined string is what the equipment query
            // receives.
            get => string.Join(",", MachineTypes.ToArray());
            set => SetProperty(ref machineType, value);
        }

        bool isFiltered;
        public bool IsFiltered
        {
            get => isFiltered;
            set => SetProperty(ref isFiltered, value);
        }

        int totalHoursMin;
        public int TotalHoursMin
        {
            get => totalHoursMin;
            set => SetProperty(ref totalHoursMin, value);
        }

        int totalHoursMax;
        public int TotalHoursMax
        {
            get => totalHoursMax;
            set => SetProperty(ref totalHoursMax, value);
        }

        string equipmentStatus = "All";
        public string EquipmentStatus
        {
            get => equipmentStatus;
            set => SetProperty(ref equipmentStatus, value);
        }

        string status = "";
        public string Status
        {
            get => status;
            set => SetProperty(ref status, value);
        }

        string locationName;
        public string LocationName
        {
            get => locationName;
            set => SetProperty(ref locationName, value);
        }

        string locationCode;
        public string LocationCode
        {
            get => locationCode;
            set => SetProperty(ref locationCode, value);
        }

        public FullyObservableCollection<MultPickerItem> CountryList { get; set; }
        public EquipmentFilterViewModel()
        {
            Logger.o.Info("EquipmentFilterViewModel");
            
            equipmentDataStore = new EquipmentDataStore();

            DealerList = new FullyObservableCollection<MultPickerItem>();

            EquipmentModelList = new FullyObservableCollection<MultPickerItem>();

            MachineTypes = new List<string>();

            CountryList = new FullyObservableCollection<MultPickerItem>();

            SelectDealerCommand = new Command(OnSelectDealerCommand);
            SelectEquipmentModelCommand = new Command(OnSelectEquipmentModelCommand);
            SelectCountryCommand = new Command(OnSelectCountryCommand);
            // The task is kept rather than awaited so a caller can await the picker lists being
            // filled. An exception from the data store is captured in this task instead of
            // escaping the constructor.
            Initialization = InitializeAsync();

            // Both these messages and OnSelectCountryCommand can set LocationName and
            // LocationCode, so whichever runs last decides the values. The subscriptions are keyed
            // to this instance.
            MessagingCenter.Subscribe<MultiPickerViewModel, string>(this, "SetValue", (sender, value) =>
            {
                LocationName = value;
            });
            MessagingCenter.Subscribe<MultiPickerViewModel, string>(this, "SetLocationCode", (sender, value) =>
            {
                LocationCode = value;
            });
        }

        public Task Initialization { get; private set; }

        async Task InitializeAsync()
        {
            Logger.o.Info("EquipmentFilterViewModel.InitializeAsync");
            // Lists load in sequence: dealers, then models, then nations. A null response leaves
            // that list empty and moves on to the next one. Each item starts unchecked and
            // visible, and ReferredObject keeps the source entity beside its Id and display text.
            IEnumerable<Dealer> response = await equipmentDataStore.GetCurrentUserDealerList();
            if (response != null)
            {
                foreach (var item in response)
                {
                    var model = new MultPickerItem() { IsChecked = false, IsVisible = true, Id = item.Id, Text = item.DealerName, ReferredObject = item };
                    DealerList.Add(model);
                }
            }

            IEnumerable<EquipmentModel> equipmentModelResponse = await equipmentDataStore.GetEquipmentModelList();
            if (equipmentModelResponse != null)
            {
                foreach (var item in equipmentModelResponse)
                {
                    var model = new MultPickerItem() { IsChecked = false, IsVisible = true, Id = item.Id, Text = item.EquipmentModelName, ReferredObject = item };
                    EquipmentModelList.Add(model);
                }
            }

            IEnumerable<Nation> nationListResponse = await equipmentDataStore.GetNationList(1);
            if (nationListResponse != null)
            {
                foreach (var item in nationListResponse)
                {
                    var model = new MultPickerItem() { IsChecked = false, IsVisible = true, Id = item.Id, Text = item.NationName, ReferredObject = item };
                    CountryList.Add(model);
                }
            }
        }

        async void OnSelectDealerCommand(object obj)
        {
            Logger.o.Info("EquipmentFilterViewModel.OnSelectDealerCommand");
            // Debounce example: with an accepted tap at 10:00:00.000 and a 500 ms interval, a tap
            // at 10:00:00.300 returns here, while one at 10:00:00.600 proceeds and becomes the new
            // timestamp.
            if (lastTapTime.HasValue && lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                return;
            lastTapTime = DateTime.Now;

            // After the popup closes, the checked items of DealerList are joined in list order.
            // For example, Ids 3 and 7 checked give DealerId "3,7" and the matching names in
            // DealerName, and no selection gives "" for both.
            await PopupMultiPicker.DisplayAsync(DealerList);

            DealerId = String.Join(",", DealerList.Where(a => a.IsChecked).Select(a => a.Id));
            DealerName = String.Join(",", DealerList.Where(a => a.IsChecked).Select(a => a.Text));
        }

        async void OnSelectEquipmentModelCommand(object obj)
        {
            Logger.o.Info("EquipmentFilterViewModel.OnSelectEquipmentModelCommand");
            if (lastTapTime.HasValue && lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                return;
            lastTapTime = DateTime.Now;

            await PopupMultiPicker.DisplayAsync(EquipmentModelList);

            // Same joining as for dealers; Ids and names come from one pass order, so the two
            // strings line up item by item.
            MachineModelId = String.Join(",", EquipmentModelList.Where(a => a.IsChecked).Select(a => a.Id));
            MachineModelName = String.Join(",", EquipmentModelList.Where(a => a.IsChecked).Select(a => a.Text));
        }

        public void OnAppearing()
        {
            // Records how deep the navigation stack is while this page is showing.
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count();
        }

        public void OnDisAppearing()
        {
        }


        async void OnSelectCountryCommand(object obj)
        {
            Logger.o.Info("EquipmentFilterViewModel.OnSelectCountryCommand");
            if (lastTapTime.HasValue && lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                return;
            lastTapTime = DateTime.Now;

            await PopupCountryPicker.DisplayAsync(CountryList, AppResources.EquipmentCountry);

            // LocationCode passes through "" before taking the joined Ids, so it is assigned twice
            // on every country selection. LocationName is joined in the same order, so names match
            // codes position by position.
            LocationCode = "";
            LocationCode = String.Join(",", CountryList.Where(a => a.IsChecked).Select(a => a.Id));
            LocationName = String.Join(",", CountryList.Where(a => a.IsChecked).Select(a => a.Text));
        }
    }
}
