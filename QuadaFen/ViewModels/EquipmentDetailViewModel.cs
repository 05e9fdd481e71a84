/*
 * Backs an equipment detail screen. It loads one machine's record by serial number from the
 * equipment data store and copies it into bindable properties. It also fills the nation and
 * industry pickers and preselects the record's current choices. A load runs when SerialNumber is
 * set, during construction, and when a "RefreshList" message tagged for this view model arrives; a
 * one-slot semaphore makes an overlapping load return at once instead of waiting. Save sends back
 * only the editable fields and is enabled only while the base class reports IsModified. Unbind
 * confirms, calls the store, goes back and asks the list to refresh, while Update opens a separate
 * edit page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

using QuadaFen.Models;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Resources;
using QuadaFen.Views;

namespace QuadaFen.ViewModels
{
    /// <summary>
    /// Shell navigation with a SerialNumber query parameter assigns the SerialNumber property, and
    /// its setter starts a load, so routing here fills the page without a separate call.
    /// </summary>
    [QueryProperty(nameof(SerialNumber), nameof(SerialNumber))]
    public class EquipmentDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Guards LoadEquipmentBySerialNumber with a zero-timeout wait, so a load requested while
        /// one is running is dropped, not queued. The SerialNumber assignment inside the load
        /// relies on this, because it re-enters the setter.
        /// </summary>
        private readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);
        private readonly EquipmentDataStore equipmentDataStore;
        /// <summary>
        /// Time of the last accepted Update tap; null until the first one, so the first tap always
        /// goes through.
        /// </summary>
        private DateTime? lastTapTime;
        /// <summary>
        /// Cleared while Unbind or Save is in progress and set back to true when they finish,
        /// whatever the outcome.
        /// </summary>
        private bool isButtonEnabled = true;
        private bool isSecondhandEnabled;
        private Nation selectedNation;
        private Industry selectedIndustry;
        private string dealerName;
        private string serialNumber;
        private string model;
        private string nameNote;
        private string equipmentType;
        private string orderType;
        private DateTime? purchasingDate;
        private List<String> _operator;
        private string country;
        private string nationCode;
        private string postalCode;
        private string address;
        private string contact;
        private string industry;
        private string industryCode;
        private bool secondHand;
        private string previousDealer;
        private string lastEditedBy;
        private DateTime? lastEditedTime;
        private string reportTime;
        private string batteryVoltage;
        private string engineSpeed;
        private string engineCoolantTemperature;
        private string engineOilPressure;
        private string totalHour;
        private string totalFuel;
        private string pLType;
        private string todayTotalWorkingHour;
        private string todayTotalFuelConsumption;
        private string todayFuelperHour;
        private string location;
        private string locationTime;
        private string warrantyDate;
        private int eq_ID;
        private string status;
        private string statusDes;
        private string countryCode;
        /// <summary>
        /// Set to -1 when Eq_ID is 0, in place of a reading.
        /// </summary>
        private Int64 fuelPercent;
        public Command SaveCommand { get; }
        public Command UnbindCommand { get; }
        public Command UpdateCommand { get; }

        public bool IsButtonEnabled
        {
            get => isButtonEnabled;
            set
            {
                SetProperty(ref isButtonEnabled, value);
            }
        }

        /// <summary>
        /// True only when the loaded record has no previous dealer; set by the load.
        /// </summary>
        public bool IsSecondhandEnabled
        {
            get => isSecondhandEnabled;
            set
            {
                SetProperty(ref isSecondhandEnabled, value);
            }
        }

        /// <summary>
        /// Filled by the load with copies of the store's nations; SelectedNation points at one of
        /// these copies.
        /// </summary>
        public ObservableCollection<Nation> NationList { get; set; }
        public Nation SelectedNation
        {
            get => selectedNation;
            set
            {
                SetProperty(ref selectedNation, value);
            }
        }

        public ObservableCollection<Industry> IndustryList { get; set; }
        public Industry SelectedIndustry
        {
            get => selectedIndustry;
            set
            {
                SetProperty(ref selectedIndustry, value);
            }
        }

        public string DealerName
        {
            get => dealerName;
            set
            {
                SetProperty(ref dealerName, value);
            }
        }

        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                SetProperty(ref serialNumber, value);
                // The returned task is not awaited, so the setter returns before any data arrives;
                // if a load is already running, this call returns without doing anything.
                LoadEquipmentBySerialNumber(value);
            }
        }

        public string Model
        {
            get => model;
            set
            {
                SetProperty(ref model, value);
            }
        }

        public string NameNote
        {
            get => nameNote;
            set
            {
                SetProperty(ref nameNote, value);
            }
        }

        public string EquipmentType
        {
            get => equipmentType;
            set
            {
                SetProperty(ref equipmentType, value);
            }
        }

        public string OrderType
        {
            get => orderType;
            set
            {
                SetProperty(ref orderType, value);
            }
        }

        public DateTime? PurchasingDate
        {
            get => purchasingDate;
            set
            {
                SetProperty(ref purchasingDate, value);
            }
        }

        public List<String> Operator
        {
            get => _operator;
            set
            {
                SetProperty(ref _operator, value);
            }
        }

        public string Country
        {
            get => country;
            set
            {
                SetProperty(ref country, value);
            }
        }

        public string NationCode
        {
            get => nationCode;
            set
            {
                SetProperty(ref nationCode, value);
            }
        }

        public string PostalCode
        {
            get => postalCode;
            set
            {
                SetProperty(ref postalCode, value);
            }
        }

        public string Address
        {
            get => address;
            set
            {
                SetProperty(ref address, value);
            }
        }

        public string Contact
        {
            get => contact;
            set
            {
                SetProperty(ref contact, value);
            }
        }

        public string Industry
        {
            get => industry;
            set
            {
                SetProperty(ref industry, value);
            }
        }

        public string IndustryCode
        {
            get => industryCode;
            set
            {
                SetProperty(ref industryCode, value);
            }
        }

        public bool SecondHand
        {
            get => secondHand;
            set
            {
                SetProperty(ref secondHand, value);
            }
        }

        public string PreviousDealer
        {
            get => previousDealer;
            set
            {
                SetProperty(ref previousDealer, value);
            }
        }


        public string LastEditedBy
        {
            get => lastEditedBy;
            set
            {
                SetProperty(ref lastEditedBy, value);
            }
        }

        public DateTime? LastEditedTime
        {
            get => lastEditedTime;
            set
            {
                SetProperty(ref lastEditedTime, value);
            }
        }

        public string ReportTime
        {
            get => reportTime;
            set
            {
                SetProperty(ref reportTime, value);
            }
        }

        public string BatteryVoltage
        {
            get => batteryVoltage;
            set
            {
                SetProperty(ref batteryVoltage, value);
            }
        }

        public string EngineSpeed
        {
            get => engineSpeed;
            set
            {
                SetProperty(ref engineSpeed, value);
            }
        }

        public string EngineCoolantTemperature
        {
            get => engineCoolantTemperature;
            set
            {
                SetProperty(ref engineCoolantTemperature, value);
            }
        }

        public string EngineOilPressure
        {
            get => engineOilPressure;
            set
            {
                SetProperty(ref engineOilPressure, value);
            }
        }

        public string TotalHour
        {
            get => totalHour;
            set
            {
                SetProperty(ref totalHour, value);
            }
        }

        public string TotalFuel
        {
            get => totalFuel;
            set
            {
                SetProperty(ref totalFuel, value);
            }
        }

        public string PLType
        {
            get => pLType;
            set
            {
                SetProperty(ref pLType, value);
            }
        }

        public string TodayTotalWorkingHour
        {
            get => todayTotalWorkingHour;
            set
            {
                SetProperty(ref todayTotalWorkingHour, value);
            }
        }

        public string TodayTotalFuelConsumption
        {
            get => todayTotalFuelConsumption;
            set
            {
                SetProperty(ref todayTotalFuelConsumption, value);
            }
        }

        public string TodayFuelperHour
        {
            get => todayFuelperHour;
            set
            {
                SetProperty(ref todayFuelperHour, value);
            }
        }

        public string Location
        {
            get => location;
            set
            {
                SetProperty(ref location, value);
            }
        }

        public string LocationTime
        {
            get => locationTime;
            set
            {
                SetProperty(ref locationTime, value);
            }
        }

        public string WarrantyDate
        {
            get => warrantyDate;
            set
            {
                SetProperty(ref warrantyDate, value);
            }
        }

        public int Eq_ID
        {
            get => eq_ID;
            set
            {
                SetProperty(ref eq_ID, value);
            }
        }


        public string Status
        {
            get => status;
            set
            {
                SetProperty(ref status, value);
            }
        }

        public string StatusDes
        {
            get => statusDes;
            set
            {
                SetProperty(ref statusDes, value);
            }
        }

        public string CountryCode
        {
            get => countryCode;
            set
            {
                SetProperty(ref countryCode, value);
            }
        }

        public Int64 FuelPercent
        {
            get => fuelPercent;
            set
            {
                SetProperty(ref fuelPercent, value);
            }
        }

        /// <summary>
        /// Kept as one instance that each load clears and refills, so bindings to it stay attached
        /// across reloads.
        /// </summary>
        public ObservableCollection<EquipmentConfiguration> EquipmentConfigurationList { get; set; }

        private bool configHasValue;
        /// <summary>
        /// True when the last load found at least one configuration entry; false when the record's
        /// list was null or empty.
        /// </summary>
        public bool ConfigHasValue
        {
            get => configHasValue;
            set
            {
                SetProperty(ref configHasValue, value);
            }
        }

        /// <summary>
        /// Creates the collections, starts the initial load, builds the three commands and
        /// subscribes to refresh messages.
        /// </summary>
        public EquipmentDetailViewModel(string serialNumber)
        {
            Logger.o.Info("EquipmentDetailViewModel() SerialNumber=" + serialNumber);
            this.SerialNumber = serialNumber;
            equipmentDataStore = Utility.GetEquipmentDataStore();
            EquipmentConfigurationList = new ObservableCollection<EquipmentConfiguration>();
            NationList = new ObservableCollection<Nation>();
            IndustryList = new ObservableCollection<Industry>();

            // The task is started here and not awaited; callers that need the loaded data can
            // await Initialization.
            Initialization = InitializeAsync();

            UnbindCommand = new Command(UnbindCommandFunction);
            UpdateCommand = new Command(UpdateCommandFunction);
            // CanExecute comes from ValidateCommit, that is, IsModified; the handler below
            // re-queries it on every property change, so the Save button tracks edits as they
            // happen.
            SaveCommand = new Command(SaveCommandFunction, ValidateCommit);

            PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();

            MessagingCenter.Subscribe<string>(this, "RefreshList", async (sender) =>
            {
                // Reloads only when the message text is "EquipmentDetailViewModel", which
                // SaveCommandFunction sends after a successful save; "RefreshList" messages with
                // any other text are ignored here.
                if (sender.Equals("EquipmentDetailViewModel"))
                {
                    await LoadEquipmentBySerialNumber(SerialNumber);
                }
            });
        }

        public Task Initialization { get; private set; }

        /// <summary>
        /// Sets IsModified to false only after the first load has finished, so Save starts disabled
        /// once the loaded values are in place.
        /// </summary>
        protected async Task InitializeAsync()
        {
            Logger.o.Info("EquipmentDetailViewModel.InitializeAsync");
            await LoadEquipmentBySerialNumber(SerialNumber);
            IsModified = false;
        }

        /// <summary>
        /// Fetches the record and, when one comes back, copies its fields, its configuration
        /// entries and the nation and industry lists into this view model. A null record leaves
        /// every property and list as it was. Any exception is logged and swallowed rather than
        /// rethrown.
        /// </summary>
        public async Task LoadEquipmentBySerialNumber(string serialNumber)
        {
            Logger.o.Info("EquipmentDetailViewModel.LoadEquipmentBySerialNumber");
            // Wait(0) returns false immediately if another load holds the slot; that call then
            // ends with no popup and no data change.
            if (!runningSemaphore.Wait(0))
                return;
            await PopupRefreshing.DisplayAsync();
            try
            {
                IsBusy = true;

                EquipmentDetail item = await equipmentDataStore.GetEquipmentBySerialNumber(serialNumber);
                if (item != null)
                {
                    DealerName = item.DealerName;
                    // Assigning SerialNumber goes through its setter and requests another load,
                    // which returns at once because this one still holds the semaphore.
                    SerialNumber = item.SerialNumber;
                    Model = item.Model;
                    NameNote = item.NameNote;
                    EquipmentType = item.EquipmentType;
                    OrderType = item.OrderType;
                    PurchasingDate = item.PurchasingDate;
                    Operator = item.Operator;
                    NationCode = item.NationCode;
                    Country = item.Country;
                    PostalCode = item.PostalCode;
                    Address = item.Address;
                    Contact = item.Contact;
                    Industry = item.Industry;
                    IndustryCode = item.IndustryCode;
                    SecondHand = item.SecondHand;
                    PreviousDealer = item.PreviousDealer;
                    // Null or "" gives true, any other text gives false, so the second-hand input
                    // is enabled only for records with no previous dealer.
                    IsSecondhandEnabled = string.IsNullOrEmpty(item.PreviousDealer) ? true : false;
                    LastEditedBy = item.LastEditedBy;
                    LastEditedTime = item.LastEditedTime;
                    WarrantyDate = item.WarrantyDate;
                    Eq_ID = item.Eq_ID;
                    Logger.o.Info("EquipmentDetailViewModel.LoadEquipmentBySerialNumber.Eq_ID: " + item.Eq_ID.ToString());
                    // When Eq_ID is 0, no readings are copied: every telemetry text becomes "-"
                    // and FuelPercent becomes -1.
                    if (Eq_ID == 0)
                    {
                        ReportTime = "-";
                        BatteryVoltage = "-";
                        EngineSpeed = "-";
                        EngineCoolantTemperature = "-";
                        EngineOilPressure = "-";
                        TotalHour = "-";
                        TotalFuel = "-";
                        PLType = "-";
                        TodayTotalWorkingHour = "-";
                        TodayTotalFuelConsumption = "-";
                        TodayFuelperHour = "-";
                        Location = "-";
                        LocationTime = "-";
                        FuelPercent = -1;
                        Status = "-";
                        StatusDes = "-";
                    }
                    else
                    {
                        ReportTime = item.ReportTime;
                        // Units are appended to the stored values, so a BatteryVoltage of 24.1
                        // shows as "24.1V"; a null value yields just the unit, such as "V",
                        // because string concatenation treats null as empty.
                        BatteryVoltage = item.BatteryVoltage + "V";
                        EngineSpeed = item.EngineSpeed + "r/min";
                        EngineCoolantTemperature = item.EngineCoolantTemperature + "°C";
                        EngineOilPressure = item.EngineOilPressure + "MPa";
                        // For a numeric value, {0:F} gives fixed-point text with the culture's
                        // default decimals; where that default is two, 1234.5 becomes "1234.50". A
                        // string value passes through unchanged.
                        TotalHour = String.Format("{0:F}", item.TotalHour);
                        TotalFuel = item.TotalFuel;
                        PLType = item.PLType;
                        TodayTotalWorkingHour = String.Format("{0:F}", item.TodayTotalWorkingHour);
                        TodayTotalFuelConsumption = item.TodayTotalFuelConsumption;
                        TodayFuelperHour = item.TodayFuelperHour;
                        Location = item.Location;
                        LocationTime = item.LocationTime;
                        FuelPercent = item.FuelPercent;
                        Status = item.Status;
                        StatusDes = item.StatusDes;
                    }

                    // Cleared before refilling so repeated loads don't stack duplicates; each
                    // entry is copied into a new object carrying only these four fields.
                    EquipmentConfigurationList.Clear();
                    if (item.EquipmentConfigurations != null && item.EquipmentConfigurations.Count > 0)
                    {
                        foreach (EquipmentConfiguration ec in item.EquipmentConfigurations)
                        {
                            EquipmentConfiguration eConfig = new EquipmentConfiguration();

                            eConfig.Configuration = ec.Configuration;
                            eConfig.ConfigDesc = ec.ConfigDesc;
                            eConfig.ConfigurationValue = ec.ConfigurationValue;
                            eConfig.ConfigValueDesc = ec.ConfigValueDesc;
                            EquipmentConfigurationList.Add(eConfig);
                        }

                        ConfigHasValue = true;
                    }
                    else
                    {
                        ConfigHasValue = false;
                    }

                    // Each nation is copied with only Id and NationName. SelectedNation becomes
                    // the copy whose Id equals NationCode; with a null NationCode or no match, it
                    // keeps whatever value it had before this load.
                    IEnumerable<Nation> nations = await equipmentDataStore.GetNationList(0);
                    NationList.Clear();
                    foreach (Nation nation in nations)
                    {
                        Nation n = new Nation();
                        n.Id = nation.Id;
                        n.NationName = nation.NationName;
                        NationList.Add(n);
                        if (NationCode != null && NationCode == nation.Id)
                        {
                            SelectedNation = n;
                        }
                    }

                    // Same pattern as the nations: copies carry Id and IndustryName, and
                    // SelectedIndustry is set only on a match with IndustryCode, otherwise left
                    // unchanged.
                    IEnumerable<Industry> industryies = await equipmentDataStore.GetIndustryList();
                    IndustryList.Clear();
                    foreach (Industry industry in industryies)
                    {
                        Industry ind = new Industry();
                        ind.Id = industry.Id;
                        ind.IndustryName = industry.IndustryName;
                        IndustryList.Add(ind);
                        if (IndustryCode != null && IndustryCode == industry.Id)
                        {
                            SelectedIndustry = ind;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; properties assigned before the failure keep their new
                // values, and the rest keep their old ones.
                Logger.o.Error(ex);
            }
            finally
            {
                // Done in finally so the popup closes and the semaphore is freed even after an
                // exception; without the Release, no later load could get past Wait(0).
                IsBusy = false;
                await PopupRefreshing.Close();
                runningSemaphore.Release();
            }

        }

        /// <summary>
        /// Disables the buttons while the confirmation popup is open. If the popup returns true and
        /// UnbindRequest succeeds, it shows a success alert, navigates back and posts a refresh for
        /// the list. A false answer or a failed request just re-enables the buttons, with no
        /// message.
        /// </summary>
        private async void UnbindCommandFunction()
        {
            Logger.o.Info("EquipmentDetailViewModel.UnbindCommandFunction");
            IsButtonEnabled = false;
            if (await PopupTips.DisplayAsync(AppResources.EquipmentUnbindTips, AppResources.Cancel, AppResources.Confirm))
            {
                if (await UnbindRequest(SerialNumber))
                {
                    await PopupAlert.Display(AppResources.EquipmentUnbindSuccess, "", AppResources.Close, true);
                    await Shell.Current.GoToAsync(".."); // Back
                    // Sent after navigation completes. The string argument names the intended
                    // receiver, matching how this class filters its own subscription on its name.
                    MessagingCenter.Send<string>("EquipmentListViewModel", "RefreshList");
                }
            }
            IsButtonEnabled = true;
        }

        private async void UpdateCommandFunction()
        {
            Logger.o.Info("EquipmentDetailViewModel.UpdateCommandFunction");
            // Ignores taps within Consts.Config.ClickIntervalMs of the last accepted one, so a
            // double tap pushes one edit page. With a 500 ms interval, taps at 0 ms and 300 ms
            // give one push and a tap at 600 ms gives another. Ignored taps don't move
            // lastTapTime.
            if (lastTapTime != null && ((DateTime)lastTapTime).AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
            {
                return;
            }
            else
            {
                lastTapTime = DateTime.Now;
            }
            await Shell.Current.Navigation.PushAsync(new UpdateEquipmentDetailPage(SerialNumber));
        }

        /// <summary>
        /// Sends the edited fields. On success it shows an alert, goes back and posts "RefreshList"
        /// with "EquipmentDetailViewModel", which the constructor's subscription matches. On
        /// failure it shows the failure alert and stays on the page.
        /// </summary>
        private async void SaveCommandFunction()
        {
            Logger.o.Info("EquipmentDetailViewModel.SaveCommandFunction");
            IsButtonEnabled = false;
            if (await UpdateEquipmentDetail())
            {
                await PopupAlert.Display(AppResources.UpdateSubmitSuccessfully, "", AppResources.Close, true);
                await Shell.Current.GoToAsync(".."); // Back
                MessagingCenter.Send<string>("EquipmentDetailViewModel", "RefreshList");
            }
            else
            {
                await PopupAlert.Display(AppResources.UpdateSubmitfailed, "", AppResources.Close, true);
            }
            IsButtonEnabled = true;
        }

        /// <summary>
        /// Used as Save's CanExecute; returns IsModified unchanged.
        /// </summary>
        public bool ValidateCommit()
        {
            Logger.o.Info("EquipmentDetailViewModel.ValidateCommit");
            return IsModified;
        }

        /// <summary>
        /// Builds a partial EquipmentDetail with only the serial number, name note, purchase date,
        /// nation, postal code, address, industry and second-hand flag; every other field keeps its
        /// default. Country and Industry get the selected item's Id, not its display name, and an
        /// empty string when nothing is selected.
        /// </summary>
        public async Task<bool> UpdateEquipmentDetail()
        {
            Logger.o.Info("EquipmentDetailViewModel.UpdateEquipmentDetail() SerialNumber=" + SerialNumber);
            EquipmentDetail equipmentDetail = new EquipmentDetail();
            equipmentDetail.SerialNumber = SerialNumber;
            equipmentDetail.NameNote = NameNote;
            equipmentDetail.PurchasingDate = PurchasingDate;
            equipmentDetail.Country = SelectedNation == null ? "" : SelectedNation.Id;
            equipmentDetail.PostalCode = PostalCode;
            equipmentDetail.Address = Address;
            equipmentDetail.Industry = SelectedIndustry == null ? "" : SelectedIndustry.Id;
            equipmentDetail.SecondHand = SecondHand;

            return await equipmentDataStore.UpdateEquipmentByParameters(equipmentDetail);
        }

        /// <summary>
        /// Delegates to the store; the returned bool decides whether UnbindCommandFunction shows
        /// the success alert and leaves the page.
        /// </summary>
        public async Task<bool> UnbindRequest(String serialNumber)
        {
            Logger.o.Info("EquipmentDetailViewModel.UnbindRequest() SerialNumber=" + serialNumber);
            return await equipmentDataStore.UnBindRequest(serialNumber);
        }
    }
}
