/*
 * Backs a detail screen for one piece of equipment identified by a serial number. A load fetches
 * the record from the equipment data store, copies it into bindable properties, and fills the
 * configuration, nation and industry lists that the view shows. Setting SerialNumber, from the
 * constructor or from a Shell query, starts a load. A one-slot semaphore makes any load that
 * overlaps a running one return at once instead of queuing. Saving sends the serial number and the
 * editable fields back to the store, and on success navigates back and broadcasts a "RefreshList"
 * message that makes subscribed instances reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    /// <summary>
    /// Lets Shell navigation pass SerialNumber as a query parameter of the same name; assigning it
    /// runs the setter below and so starts a load.
    /// </summary>
    [QueryProperty(nameof(SerialNumber), nameof(SerialNumber))]
    public class FenceDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Can execute only while ValidateCommit returns true, which is re-checked after every
        /// property change.
        /// </summary>
        public Command SaveCommand { get; }
        public Command UnbindCommand { get; }
        public Command UpdateCommand { get; }

        /// <summary>
        /// Obtained from Utility in the constructor and used for every fetch and for the save.
        /// </summary>
        private readonly EquipmentDataStore equipmentDataStore;
        /// <summary>
        /// Time of the last accepted Update tap; it is null until then, so the first tap always
        /// goes through.
        /// </summary>
        private DateTime? lastTapTime = null;

        /// <summary>
        /// Initial count of one, taken with a zero timeout in LoadEquipmentBySerialNumber, so a
        /// second load started while one runs returns immediately rather than waiting.
        /// </summary>
        private readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Set to false while a save is in progress and back to true after the result popup has
        /// been awaited.
        /// </summary>
        private bool isButtonEnabled = true;
        public bool IsButtonEnabled
        {
            get { return isButtonEnabled; }
            set
            {
                SetProperty(ref isButtonEnabled, value);
            }
        }

        /// <summary>
        /// True only when the loaded record has no previous dealer, as worked out in
        /// LoadEquipmentBySerialNumber.
        /// </summary>
        private bool isSecondhandEnabled;
        public bool IsSecondhandEnabled
        {
            get { return isSecondhandEnabled; }
            set
            {
                SetProperty(ref isSecondhandEnabled, value);
            }
        }

        public ObservableCollection<Nation> NationList { get; set; }
        /// <summary>
        /// Set during a load to the NationList entry whose Id equals NationCode; its Id is what
        /// UpdateEquipmentDetail sends as the country.
        /// </summary>
        private Nation selectedNation;
        public Nation SelectedNation
        {
            get { return selectedNation; }
            set
            {
                SetProperty(ref selectedNation, value);
            }
        }

        public ObservableCollection<Industry> IndustryList { get; set; }
        /// <summary>
        /// Set during a load to the IndustryList entry whose Id equals IndustryCode; its Id is what
        /// UpdateEquipmentDetail sends as the industry.
        /// </summary>
        private Industry selectedIndustry;
        public Industry SelectedIndustry
        {
            get { return selectedIndustry; }
            set
            {
                SetProperty(ref selectedIndustry, value);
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

        private string serialNumber;
        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                SetProperty(ref serialNumber, value);
                // The returned task is not awaited, so the setter returns before the load
                // finishes. When the load itself assigns SerialNumber from the fetched record,
                // this nested call finds the semaphore taken and returns at once, which keeps the
                // setter from reloading endlessly.
                LoadEquipmentBySerialNumber(value);
            }
        }

        private string model;
        public string Model
        {
            get { return model; }
            set
            {
                SetProperty(ref model, value);
            }
        }

        private string nameNote;
        public string NameNote
        {
            get { return nameNote; }
            set
            {
                SetProperty(ref nameNote, value);
            }
        }

        private string equipmentType;
        public string EquipmentType
        {
            get { return equipmentType; }
            set
            {
                SetProperty(ref equipmentType, value);
            }
        }

        private string orderType;
        public string OrderType
        {
            get { return orderType; }
            set
            {
                SetProperty(ref orderType, value);
            }
        }

        private DateTime? purchasingDate;
        public DateTime? PurchasingDate
        {
            get { return purchasingDate; }
            set
            {
                SetProperty(ref purchasingDate, value);
            }
        }

        /// <summary>
        /// Takes the record's list as it is assigned during a load; nothing here copies it.
        /// </summary>
        private List<string> _operator;
        public List<string> Operator
        {
            get { return _operator; }
            set
            {
                SetProperty(ref _operator, value);
            }
        }

        private string country;
        public string Country
        {
            get { return country; }
            set
            {
                SetProperty(ref country, value);
            }
        }

        private string nationCode;
        public string NationCode
        {
            get { return nationCode; }
            set
            {
                SetProperty(ref nationCode, value);
            }
        }

        private string postalCode;
        public string PostalCode
        {
            get { return postalCode; }
            set
            {
                SetProperty(ref postalCode, value);
            }
        }

        private string address;
        public string Address
        {
            get { return address; }
            set
            {
                SetProperty(ref address, value);
            }
        }

        private string contact;
        public string Contact
        {
            get { return contact; }
            set
            {
                SetProperty(ref contact, value);
            }
        }

        private string industry;
        public string Industry
        {
            get { return industry; }
            set
            {
                SetProperty(ref industry, value);
            }
        }

        private string industryCode;
        public string IndustryCode
        {
            get { return industryCode; }
            set
            {
                SetProperty(ref industryCode, value);
            }
        }

        private bool secondHand;
        public bool SecondHand
        {
            get { return secondHand; }
            set
            {
                SetProperty(ref secondHand, value);
            }
        }

        private string previousDealer;
        public string PreviousDealer
        {
            get { return previousDealer; }
            set
            {
                SetProperty(ref previousDealer, value);
            }
        }

        private string lastEditedBy;
        public string LastEditedBy
        {
            get { return lastEditedBy; }
            set
            {
                SetProperty(ref lastEditedBy, value);
            }
        }

        private DateTime? lastEditedTime;
        public DateTime? LastEditedTime
        {
            get { return lastEditedTime; }
            set
            {
                SetProperty(ref lastEditedTime, value);
            }
        }

        private string reportTime;
        public string ReportTime
        {
            get { return reportTime; }
            set
            {
                SetProperty(ref reportTime, value);
            }
        }

        private string batteryVoltage;
        public string BatteryVoltage
        {
            get { return batteryVoltage; }
            set
            {
                SetProperty(ref batteryVoltage, value);
            }
        }

        private string engineSpeed;
        public string EngineSpeed
        {
            get { return engineSpeed; }
            set
            {
                SetProperty(ref engineSpeed, value);
            }
        }

        private string engineCoolantTemperature;
        public string EngineCoolantTemperature
        {
            get { return engineCoolantTemperature; }
            set
            {
                SetProperty(ref engineCoolantTemperature, value);
            }
        }

        private string engineOilPressure;
        public string EngineOilPressure
        {
            get { return engineOilPressure; }
            set
            {
                SetProperty(ref engineOilPressure, value);
            }
        }

        private string totalHour;
        public string TotalHour
        {
            get { return totalHour; }
            set
            {
                SetProperty(ref totalHour, value);
            }
        }

        private string totalFuel;
        public string TotalFuel
        {
            get { return totalFuel; }
            set
            {
                SetProperty(ref totalFuel, value);
            }
        }
        private string pLType;
        public string PLType
        {
            get { return pLType; }
            set
            {
                SetProperty(ref pLType, value);
            }
        }

        private string todayTotalWorkingHour;
        public string TodayTotalWorkingHour
        {
            get { return todayTotalWorkingHour; }
            set
            {
                SetProperty(ref todayTotalWorkingHour, value);
            }
        }

        private string todayTotalFuelConsumption;
        public string TodayTotalFuelConsumption
        {
            get { return todayTotalFuelConsumption; }
            set
            {
                SetProperty(ref todayTotalFuelConsumption, value);
            }
        }

        private string todayFuelperHour;
        public string TodayFuelperHour
        {
            get { return todayFuelperHour; }
            set
            {
                SetProperty(ref todayFuelperHour, value);
            }
        }

        private string location;
        public string Location
        {
            get { return location; }
            set
            {
                SetProperty(ref location, value);
            }
        }

        private string locationTime;
        public string LocationTime
        {
            get { return locationTime; }
            set
            {
                SetProperty(ref locationTime, value);
            }
        }

        private string warrantyDate;
        public string WarrantyDate
        {
            get { return warrantyDate; }
            set
            {
                SetProperty(ref warrantyDate, value);
            }
        }

        /// <summary>
        /// Zero marks a record without reported readings; a load then shows placeholders instead of
        /// readings.
        /// </summary>
        private int eq_ID;
        public int Eq_ID
        {
            get { return eq_ID; }
            set
            {
                SetProperty(ref eq_ID, value);
            }
        }


        private string status;
        public string Status
        {
            get { return status; }
            set
            {
                SetProperty(ref status, value);
            }
        }

        private string statusDes;
        public string StatusDes
        {
            get { return statusDes; }
            set
            {
                SetProperty(ref statusDes, value);
            }
        }
        private string countryCode;
        public string CountryCode
        {
            get { return countryCode; }
            set
            {
                SetProperty(ref countryCode, value);
            }
        }
        /// <summary>
        /// Set to -1 when Eq_ID is zero; otherwise it holds the value from the record.
        /// </summary>
        private long fuelPercent;
        public long FuelPercent
        {
            get { return fuelPercent; }
            set
            {
                SetProperty(ref fuelPercent, value);
            }
        }

        public ObservableCollection<EquipmentConfiguration> EquipmentConfigurationList { get; set; }
        /// <summary>
        /// True only when the fetched record has at least one configuration entry; a null or empty
        /// set gives false.
        /// </summary>
        private bool configHasValue;
        public bool ConfigHasValue
        {
            get { return configHasValue; }
            set
            {
                SetProperty(ref configHasValue, value);
            }
        }

        /// <summary>
        /// Assigning SerialNumber runs its setter, which starts a load, and InitializeAsync starts
        /// another. Any call that begins while another load holds the semaphore returns without
        /// loading.
        /// </summary>
        public FenceDetailViewModel(string serialNumber)
        {
            Logger.o.Info("EquipmentDetailViewModel() SerialNumber=" + serialNumber);
            SerialNumber = serialNumber;
            equipmentDataStore = Utility.GetEquipmentDataStore();
            EquipmentConfigurationList = new ObservableCollection<EquipmentConfiguration>();
            NationList = new ObservableCollection<Nation>();
            IndustryList = new ObservableCollection<Industry>();
            // The task is kept in Initialization so callers can await the first load.
            Initialization = InitializeAsync();

            UpdateCommand = new Command(UpdateCommandFunction);
            SaveCommand = new Command(SaveCommandFunction, ValidateCommit);

            // Every property change re-evaluates ValidateCommit, so Save follows IsModified
            // without each setter having to notify the command.
            PropertyChanged += (_, __) => { SaveCommand.ChangeCanExecute(); };
            // Reloads this instance when a "RefreshList" message arrives whose sender is the
            // string "EquipmentDetailViewModel", which is what SaveCommandFunction sends after a
            // successful save.
            MessagingCenter.Subscribe<string>(this, "RefreshList", async (sender) =>
                {
                    if (sender.Equals("EquipmentDetailViewModel"))
                    {
                        await LoadEquipmentBySerialNumber(SerialNumber);
                    }
                });
        }
        public Task Initialization { get; private set; }

        protected async System.Threading.Tasks.Task InitializeAsync()
        {
            Logger.o.Info("EquipmentDetailViewModel.InitializeAsync");
            await LoadEquipmentBySerialNumber(SerialNumber);
            // Reset after the first load, so ValidateCommit returns false from that point on until
            // IsModified is set again.
            IsModified = false;
        }

        /// <summary>
        /// Fetches the record for the given serial number and copies it into the properties, then
        /// rebuilds the configuration, nation and industry lists. It shows a refreshing popup and
        /// sets IsBusy while it runs. A null record ends the load early, and any exception is
        /// logged and swallowed, so callers never see a failure. The finally block closes the
        /// popup, clears IsBusy and releases the semaphore on every exit from the try.
        /// </summary>
        public async Task LoadEquipmentBySerialNumber(string serialNumber)
        {
            Logger.o.Info("EquipmentDetailViewModel.LoadEquipmentBySerialNumber");
            // Zero timeout: if another load holds the semaphore, this call returns immediately,
            // without showing the popup or fetching anything.
            if (!runningSemaphore.Wait(0)) return;
            await PopupRefreshing.DisplayAsync();
            try
            {
                IsBusy = true;

                EquipmentDetail item = await equipmentDataStore.GetEquipmentBySerialNumber(serialNumber);

                // An unknown serial number leaves every property as it was; the finally block
                // still closes the popup and releases the semaphore.
                if (item == null)
                    return;

                DealerName = item.DealerName;
                // This assignment re-enters the SerialNumber setter; that nested load returns at
                // once because this call still holds the semaphore.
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
                // Second-hand can be edited only when no previous dealer is recorded: a null or
                // empty PreviousDealer gives true, any text gives false.
                IsSecondhandEnabled = string.IsNullOrEmpty(item.PreviousDealer) ? true : false;
                LastEditedBy = item.LastEditedBy;
                LastEditedTime = item.LastEditedTime;

                WarrantyDate = item.WarrantyDate;
                Eq_ID = item.Eq_ID;
                Logger.o.Info("EquipmentDetailViewModel.LoadEquipmentBySerialNumber.Eq_ID: " + item.Eq_ID);
                // In this branch every reading is set to "-" and FuelPercent to -1, so values from
                // an earlier load of a reporting record do not stay on screen.
                if (Eq_ID == 0)
                {   //ignore for no report equipment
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
                    // Units are appended to the value's text, so a voltage of 24.5 shows as
                    // "24.5V" and an engine speed of 1800 as "1800r/min"; a null string yields
                    // just the unit.
                    BatteryVoltage = item.BatteryVoltage + "V";
                    EngineSpeed = item.EngineSpeed + "r/min";
                    EngineCoolantTemperature = item.EngineCoolantTemperature + "°C";
                    EngineOilPressure = item.EngineOilPressure + "MPa";
                    // For a numeric value, {0:F} gives fixed-point text with the current culture's
                    // default number of decimals, so with two decimals 1234.5 becomes "1234.50".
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

                //EquipmentConfiguration
                EquipmentConfigurationList.Clear();
                // ConfigHasValue ends true only when entries were copied; a null or empty set
                // leaves the list empty and sets it to false.
                if (item.EquipmentConfigurations != null)
                {
                    if (item.EquipmentConfigurations.Count != 0)
                    {
                        // The list is cleared before this block, so a reload (for example after a
                        // "RefreshList" message) does not add duplicate entries. The same applies
                        // to NationList and IndustryList below.
                        foreach (EquipmentConfiguration configurationItem in item.EquipmentConfigurations)
                        {
                            // Each entry is copied into a new object holding only the four
                            // configuration fields, so the bound list does not share instances
                            // with the fetched record.
                            EquipmentConfiguration newItem = new EquipmentConfiguration();
                            newItem.Configuration = configurationItem.Configuration;
                            newItem.ConfigDesc = configurationItem.ConfigDesc;
                            newItem.ConfigurationValue = configurationItem.ConfigurationValue;
                            newItem.ConfigValueDesc = configurationItem.ConfigValueDesc;
                            EquipmentConfigurationList.Add(newItem);
                        }
                        ConfigHasValue = true;
                    }
                    else
                    {
                        ConfigHasValue = false;
                    }
                }
                else
                {
                    ConfigHasValue = false;
                }
                //Nation
                IEnumerable<Nation> nationList = await equipmentDataStore.GetNationList(0);
                NationList.Clear();
                foreach (Nation nationItem in nationList)
                {
                    Nation newItem = new Nation();
                    newItem.Id = nationItem.Id;
                    newItem.NationName = nationItem.NationName;
                    NationList.Add(newItem);
                    // The matching entry becomes SelectedNation. If NationCode is null or no Id
                    // equals it, SelectedNation keeps whatever value it had before this load.
                    if (NationCode != null && NationCode == nationItem.Id)
                    {
                        SelectedNation = newItem;
                    }
                }

                //Industry
                IEnumerable<Industry> industryList = await equipmentDataStore.GetIndustryList();
                IndustryList.Clear();
                foreach (Industry industryItem in industryList)
                {
                    Industry newItem = new Industry();
                    newItem.Id = industryItem.Id;
                    newItem.IndustryName = industryItem.IndustryName;
                    IndustryList.Add(newItem);
                    // Same matching as for nations, comparing IndustryCode with each industry Id.
                    if (IndustryCode != null && IndustryCode == industryItem.Id)
                    {
                        SelectedIndustry = newItem;
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors from any of the fetches are only logged; properties set before the
                // failure keep their new values.
                Logger.o.Error(ex);
            }
            finally
            {
                IsBusy = false;
                await PopupRefreshing.Close();
                // Released last, after the popup is closed, so a new load cannot start while this
                // one is still finishing.
                runningSemaphore.Release();
            }
        }
        /// <summary>
        /// Opens the update page for the current serial number, ignoring taps that come within
        /// Consts.Config.ClickIntervalMs of the last accepted one. For example, with an interval of
        /// 500 ms, a tap 300 ms after the last accepted tap returns at once, while a tap 600 ms
        /// after goes through and becomes the new reference time.
        /// </summary>
        private async void UpdateCommandFunction()
        {
            Logger.o.Info("EquipmentDetailViewModel.UpdateCommandFunction");
            if (lastTapTime != null && lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
            {
                return;
            }
            // Recorded before navigating, so taps that arrive while the page is being pushed are
            // also ignored.
            lastTapTime = DateTime.Now;
            await Shell.Current.Navigation.PushAsync(new UpdateEquipmentDetailPage(SerialNumber));
        }

        /// <summary>
        /// Async void because it is a command handler. The button stays disabled for the whole
        /// save, including the result popup, and is re-enabled afterwards whether the update
        /// reported success or failure.
        /// </summary>
        private async void SaveCommandFunction()
        {
            Logger.o.Info("EquipmentDetailViewModel.SaveCommandFunction");
            IsButtonEnabled = false;
            if (await UpdateEquipmentDetail())
            {
                await PopupAlert.Display(AppResources.UpdateSubmitSuccessfully, "", AppResources.Close, true);
                // Navigates back one level before broadcasting, so the refresh message is sent
                // after this page has been popped.
                await Shell.Current.GoToAsync("..");
                // The sender string matches the check in the constructor's subscription, so every
                // instance of this view model that is still subscribed reloads its record.
                MessagingCenter.Send<string>("EquipmentDetailViewModel", "RefreshList");
            }
            else
            {
                await PopupAlert.Display(AppResources.UpdateSubmitfailed, "", AppResources.Close, true);
            }
            IsButtonEnabled = true;
        }

        /// <summary>
        /// Can-execute test for SaveCommand; the handler set in the constructor re-runs it on every
        /// property change.
        /// </summary>
        public bool ValidateCommit()
        {
            Logger.o.Info("EquipmentDetailViewModel.ValidateCommit");
            return IsModified;
        }
        /// <summary>
        /// Builds a new record holding only the serial number and the editable fields, leaves its
        /// other fields unset, and returns whatever the store's update reports.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateEquipmentDetail()
        {
            Logger.o.Info("EquipmentDetailViewModel.UpdateEquipmentDetail() SerialNumber=" + SerialNumber);

            EquipmentDetail item = new EquipmentDetail();
            item.SerialNumber = SerialNumber;
            item.NameNote = NameNote;
            item.PurchasingDate = PurchasingDate;
            // Country and Industry carry the Id of the selected list entries, or an empty string
            // when nothing is selected, not the Country and Industry values loaded from the
            // record.
            item.Country = (SelectedNation == null) ? "" : SelectedNation.Id;
            item.PostalCode = PostalCode;
            item.Address = Address;
            item.Industry = (SelectedIndustry == null) ? "" : SelectedIndustry.Id;
            item.SecondHand = SecondHand;
            return await equipmentDataStore.UpdateEquipmentByParameters(item);
        }
    }

}
