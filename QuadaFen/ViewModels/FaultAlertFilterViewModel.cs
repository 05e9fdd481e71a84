/*
 * Holds the filter values for the fault alert list: selected dealers and equipment models, machine
 * types, a serial number and a date range that defaults to the last 30 days ending today. The
 * constructor starts InitializeAsync, which fills UserList from the current user's dealers and
 * EquipmentModelList from the equipment models, wrapping each in an unchecked, visible
 * MultPickerItem. The two select commands open PopupMultiPicker on one of those lists and, once it
 * returns, turn the checked items into comma-joined id and name strings. Both commands share one
 * lastTapTime, so a tap on either blocks the other within the click interval.
 */
using QuadaFen.Models;
using QuadaFen.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using System.Linq;

namespace QuadaFen.ViewModels
{
    public class FaultAlertFilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared tap timestamp for both select commands; it is null until the first tap, so the
        /// first tap is never blocked.
        /// </summary>
        DateTime? lastTapTime;
        /// <summary>
        /// Navigation stack depth recorded by OnAppearing.
        /// </summary>
        int currentPageLevel;
        readonly EquipmentDataStore equipmentDataStore;
        public Command SelectDealerCommand { get; }
        public Command SelectEquipmentModelCommand { get; }

        #region Variables
        private string searchCriteria;
        public string SearchCriteria
        {
            get => this.searchCriteria;
            set
            {
                // Empty input is stored as null, so clearing the field and never setting it leave
                // the same value.
                if (!string.IsNullOrEmpty(value))
                    this.SetProperty(ref this.searchCriteria, value);
                else
                    this.SetProperty(ref this.searchCriteria, null);
            }
        }

        private string userTitle;
        public string UserTitle
        {
            // The getter overwrites the backing field with the resource string on every read, so a
            // value passed to the setter is never returned.
            get => this.userTitle = AppResources.EquipmentDealer;
            set => this.SetProperty(ref this.userTitle, value);
        }

        /// <summary>
        /// Filled once by InitializeAsync; the IsChecked flags of its items are the dealer
        /// selection that OnSelectDealerCommand reads back.
        /// </summary>
        public FullyObservableCollection<MultPickerItem> UserList { get; set; }

        private string userId;
        public string UserId
        {
            get => this.userId;
            set => this.SetProperty(ref this.userId, value);
        }

        private string userName;
        public string UserName
        {
            get => this.userName;
            set => this.SetProperty(ref this.userName, value);
        }
        /// <summary>
        /// Filled once by InitializeAsync; its IsChecked flags are the model selection read by
        /// OnSelectEquipmentModelCommand.
        /// </summary>
        public FullyObservableCollection<MultPickerItem> EquipmentModelList { get; set; }

        private string machineModelId;
        public string MachineModelId
        {
            get => this.machineModelId;
            set => this.SetProperty(ref this.machineModelId, value);
        }

        private string machineModelName;
        public string MachineModelName
        {
            get => this.machineModelName;
            set => this.SetProperty(ref this.machineModelName, value);
        }

        private List<string> machineTypes;
        public List<string> MachineTypes 
        {
            get => machineTypes;
            set => SetProperty(ref machineTypes, value);
        }

        private string machineType;
        public string MachineType
        {
            // Built from MachineTypes on each read, ignoring the backing field: ["A","B"] gives
            // "A,B" and an empty list gives "". MachineTypes must not be null when this is read.
            get => String.Join(",", this.MachineTypes.ToArray());
            set => this.SetProperty(ref this.machineType, value);
        }

        private string serialNumber;
        public string SerialNumber
        {
            get => this.serialNumber;
            set => this.SetProperty(ref this.serialNumber, value);
        }

        private string startDate;
        public string StartDate
        {
            get => this.startDate;
            set => this.SetProperty(ref this.startDate, value);
        }

        private string endDate;
        public string EndDate
        {
            get => endDate;
            set => SetProperty(ref endDate, value);
        }
        #endregion Variables

        public FaultAlertFilterViewModel()
        {
            serialNumber = "";
            // Start is 29 days before today and end is today, so the default range covers 30
            // calendar days inclusive; both are kept as culture-formatted strings with a midnight
            // time.
            this.startDate = DateTime.Today.AddDays(-29).ToString();
            this.endDate = DateTime.Today.ToString();

            Logger.o.Info("FaultAlertFilterViewModel");
            this.equipmentDataStore = new EquipmentDataStore();
            // The collections must exist before InitializeAsync runs, because it adds to them.
            this.MachineTypes = new List<string>();
            this.UserList = new FullyObservableCollection<MultPickerItem>();
            this.EquipmentModelList = new FullyObservableCollection<MultPickerItem>();

            this.SelectDealerCommand = new Command(this.OnSelectDealerCommand);
            this.SelectEquipmentModelCommand = new Command(this.OnSelectEquipmentModelCommand);
            // The constructor does not wait for loading; callers await Initialization, and an
            // exception thrown while loading only surfaces there.
            this.Initialization = this.InitializeAsync();
        }

        public Task Initialization { get; private set; }

        private async Task InitializeAsync()
        {
            Logger.o.Info("FaultAlertFilterViewModel.InitializeAsync");

            var dealerList = await this.equipmentDataStore.GetCurrentUserDealerList();
            // A null dealer list skips the dealers but still goes on to load the models.
            if (dealerList != null)
            {
                foreach (Dealer dealer in dealerList)
                {
                    var tmp = new MultPickerItem
                    {
                        IsChecked = false,
                        IsVisible = true,
                        Id = dealer.Id,
                        Text = dealer.DealerName,
                        ReferredObject = dealer,
                    };

                    UserList.Add(tmp);
                }
            }

            var items = await this.equipmentDataStore.GetEquipmentModelList();
            // A null model list ends initialization; dealers already added stay in UserList.
            if (items == null)
                return;

            foreach (EquipmentModel model in items)
            {
                var tmp = new MultPickerItem
                {
                    IsChecked = false,
                    IsVisible = true,
                    Id = model.Id,
                    Text = model.EquipmentModelName,
                    ReferredObject = model,
                };

                EquipmentModelList.Add(tmp);
            }
        }

        private async void OnSelectEquipmentModelCommand(object obj)
        {
            Logger.o.Info("EquipmentFilterViewModel.OnSelectEquipmentModelCommand");

            // Ignores the tap if either select command was tapped less than ClickIntervalMs ago.
            if (this.lastTapTime != null)
            {
                if (this.lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            // The time is stored before the popup opens, so a second quick tap while it is opening
            // is dropped.
            this.lastTapTime = DateTime.Now;

            await PopupMultiPicker.DisplayAsync(this.EquipmentModelList);

            // The selection is read from the same items after the popup returns: checked items
            // with Ids 3 and 7 and texts "X" and "Y" give "3,7" and "X,Y"; nothing checked gives
            // empty strings.
            this.MachineModelId = String.Join(",", this.EquipmentModelList.Where(a => a.IsChecked).Select(a => a.Id));
            this.MachineModelName = String.Join(",", this.EquipmentModelList.Where(a => a.IsChecked).Select(a => a.Text));
        }

        private async void OnSelectDealerCommand(object obj)
        {
            Logger.o.Info("EquipmentFilterViewModel.OnSelectDealerCommand");

            if (this.lastTapTime != null)
            {
                if (this.lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            this.lastTapTime = DateTime.Now;

            // Same debounce and join as the equipment model command, applied to the dealer list.
            await PopupMultiPicker.DisplayAsync(this.UserList);

            this.UserId = String.Join(",", this.UserList.Where(a => a.IsChecked).Select(a => a.Id));
            this.UserName = String.Join(",", this.UserList.Where(a => a.IsChecked).Select(a => a.Text));
        }

        public void OnAppearing()
        {
            this.currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public void OnDisAppearing()
        {
        }
    }
}
