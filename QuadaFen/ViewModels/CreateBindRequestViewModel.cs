/*
 * Drives the form for creating a bind request. Construction loads the industry list in the
 * background and wires SubmitCommand so its CanExecute, which only checks IsModified, is
 * re-queried on every property change. The page calls LoadEquipmentBySerialNumber to fill the form
 * from the equipment record and build the dealer picker list with the current dealer checked;
 * DealerTapped opens a picker page that shares that list. Submitting copies the form fields into a
 * new EquipmentDetail, sends it to the data store, shows a result popup and, on success, leaves
 * the form for the tabbed bind request list.
 */
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    /// <summary>
    /// Form for a new bind request: look up equipment by serial number, then pick dealer and
    /// industry and submit.
    /// </summary>
    public class CreateBindRequestViewModel : BaseViewModel
    {
        readonly EquipmentDataStore equipmentDataStore;
        /// <summary>
        /// Guards only the serial-number lookup; submission is held back by IsButtonEnabled
        /// instead.
        /// </summary>
        readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);

        public Command SubmitCommand { get; }

        /// <summary>
        /// Separate from the command's CanExecute; cleared while a submission is in flight and set
        /// again afterwards.
        /// </summary>
        private bool isButtonEnabled;
        public bool IsButtonEnabled
        {
            get { return isButtonEnabled; }
            set { SetProperty(ref isButtonEnabled, value); }
        }

        private Industry selectedIndustry;
        public Industry SelectedIndustry
        {
            get { return selectedIndustry; }
            set
            {
                SetProperty(ref selectedIndustry, value);
            }
        }

        public ObservableCollection<Industry> IndustryList { get; set; }

        private Dealer selectedDealer;
        public Dealer SelectedDealer
        {
            get { return selectedDealer; }
            set
            {
                SetProperty(ref selectedDealer, value);
            }
        }

        /// <summary>
        /// Picker items, each wrapping one dealer record in ReferredObject, so the picker page can
        /// mark selections on the same list.
        /// </summary>
        public FullyObservableCollection<MultPickerItem> DealerList { get; set; }

        /// <summary>
        /// Carries the dealer code and display name used at submit; created in the constructor so
        /// the lookup can write into it.
        /// </summary>
        EquipmentDetail detail;
        public EquipmentDetail Detail
        {
            get { return detail; }
            set { SetProperty(ref detail, value); }
        }

        private string serialNumber;
        public string SerialNumber
        {
            get { return serialNumber; }
            set { SetProperty(ref serialNumber, value); }
        }

        private string dealer;
        public string Dealer
        {
            get { return dealer; }
            set { SetProperty(ref dealer, value); }
        }

        private string dealerCode;
        public string DealerCode
        {
            get { return dealerCode; }
            set { SetProperty(ref dealerCode, value); }
        }

        private string model;
        public string Model
        {
            get { return model; }
            set { SetProperty(ref model, value); }
        }

        /// <summary>
        /// Not set by the lookup, so it holds only what the user enters.
        /// </summary>
        private string nameNote;
        public string NameNote
        {
            get { return nameNote; }
            set { SetProperty(ref nameNote, value); }
        }

        private string equipmentType;
        public string EquipmentType
        {
            get { return equipmentType; }
            set { SetProperty(ref equipmentType, value); }
        }

        private string orderType;
        public string OrderType
        {
            get { return orderType; }
            set { SetProperty(ref orderType, value); }
        }

        private DateTime? purchasingDate;
        public DateTime? PurchasingDate
        {
            get { return purchasingDate; }
            set { SetProperty(ref purchasingDate, value); }
        }

        private string industry;
        public string Industry
        {
            get { return industry; }
            set { SetProperty(ref industry, value); }
        }

        /// <summary>
        /// Filled by the lookup for display; only PreviousDealerCode is sent on submit.
        /// </summary>
        private string previousDealer;
        public string PreviousDealer
        {
            get { return previousDealer; }
            set { SetProperty(ref previousDealer, value); }
        }

        private string previousDealerCode;
        public string PreviousDealerCode
        {
            get { return previousDealerCode; }
            set { SetProperty(ref previousDealerCode, value); }
        }

        private bool secondHand;
        public bool SecondHand
        {
            get { return secondHand; }
            set { SetProperty(ref secondHand, value); }
        }

        public CreateBindRequestViewModel()
        {
            Logger.o.Info($"CreateBindRequestViewModel()");

            equipmentDataStore = Util.Utility.GetEquipmentDataStore();
            Detail = new EquipmentDetail();
            IndustryList = new ObservableCollection<Industry>();
            DealerList = new FullyObservableCollection<MultPickerItem>();

            // ValidateCommit decides whether the button is active.
            SubmitCommand = new Command(
                execute: SubmitCommandFunction,
                canExecute: ValidateCommit);

            // Every property change re-queries CanExecute, so the submit button follows
            // IsModified.
            PropertyChanged +=
            (_, __) => SubmitCommand.ChangeCanExecute();

            // Not awaited; a failure in GetIndustryList stays in this task and surfaces only when
            // Initialization is awaited.
            Initialization = InitializeAsync();
        }

        public Task Initialization { get; private set; }
        protected async Task InitializeAsync()
        {
            Logger.o.Info($"CreateBindRequestViewModel.InitializeAsync");

            var industryList = await equipmentDataStore.GetIndustryList();
            // Each entry is copied into a new Industry with just Id and IndustryName.
            foreach (var item in industryList)
            {
                Industry industry = new Industry();
                industry.Id = item.Id;
                industry.IndustryName = item.IndustryName;
                IndustryList.Add(industry);
            }

            // Filling the industry list can raise notifications that set IsModified. Resetting it
            // keeps Submit disabled until the user makes a change.
            IsModified = false;
        }

        public async Task<bool> LoadEquipmentBySerialNumber(string serialNumber)
        {
            Logger.o.Info($"CreateBindRequestViewModel.LoadEquipmentBySerialNumber");

            // Returns false both when a lookup is already running and when the serial number is
            // not found.
            if (!runningSemaphore.Wait(0)) return false;

            try
            {
                IsBusy = true;

                var item = await equipmentDataStore.GetEquipmentBySerialNumber(serialNumber);

                if (item != null)
                {
                    // Seeding DealerId with the current dealer code means a submit without using
                    // the picker sends the existing dealer.
                    Detail.DealerId = item.DealerCode;
                    Detail.DealerDisplayName = item.DealerName;
                    Dealer = item.DealerName;
                    DealerCode = item.DealerCode;
                    // Assigns the backing field directly, so no change notification is raised for
                    // SelectedDealer.
                    selectedDealer = new Dealer() { Id = dealerCode, DealerName = dealer };
                    SerialNumber = item.SerialNumber;
                    Model = item.Model;
                    EquipmentType = item.EquipmentType;
                    OrderType = item.OrderType;
                    Industry = item.Industry;
                    PurchasingDate = item.PurchasingDate;
                    PreviousDealer = item.PreviousDealer;
                    PreviousDealerCode = item.PreviousDealerCode;
                    SecondHand = item.SecondHand;

                    // The dealer list is fetched only after a successful lookup; if this fetch
                    // throws, the method returns false although the form fields are already
                    // filled.
                    var dealerList = await equipmentDataStore.GetDealerList();
                    foreach (var dealerItem in dealerList)
                    {
                        MultPickerItem dealer = new MultPickerItem();
                        // Pre-checks the dealer whose Id equals the equipment's current dealer
                        // code.
                        dealer.IsChecked = dealerItem.Id.Equals(item.DealerCode);
                        dealer.IsVisible = true;
                        dealer.Id = dealerItem.Id;
                        dealer.Text = dealerItem.DealerName;
                        // Keeps the full dealer record with its picker item.
                        dealer.ReferredObject = dealerItem;
                        DealerList.Add(dealer);
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.o.Error(ex);
                return false;
            }
            finally
            {
                // Runs on every exit, including the early return of false, so the permit is always
                // released.
                IsBusy = false;
                runningSemaphore.Release();
            }

            // Reached only when the lookup and the dealer list fetch completed.
            return true;
        }

        async void SubmitCommandFunction()
        {
            Logger.o.Info($"CreateBindRequest.SubmitCommandFunction");

            // Blocks double submission while the request is in flight.
            IsButtonEnabled = false;

            // Returns the data store's result; false leads to the failure popup.
            var creationResult = await CreateBindRequest();
            if (creationResult == true)
            {
                await PopupAlert.Display(AppResources.Submittedsuccessfully, AppResources.BindRequestSubmitSuccessfully, AppResources.Close, true);

                // The form is popped before the route change, so the tabbed list is reached from
                // the page below the form.
                await Shell.Current.Navigation.PopAsync();
                // Pops the form first, then navigates to the tabbed list route.
                await Shell.Current.GoToAsync("BindRequestTabbedPage");
            }
            else
            {
                await PopupAlert.Display(AppResources.SubmitFailed, AppResources.SubmitFailed, AppResources.Close, true);
            }

            // Reached after both the success and the failure path, so the button is re-enabled
            // either way.
            IsButtonEnabled = true;

            // Close the refreshing popup.
            await PopupRefreshing.Close();
        }

        public bool ValidateCommit()
        {
            Logger.o.Info($"CreateBindRequestViewModel.ValidateCommit");

            // Submit is allowed once any notified property has changed; field contents are not
            // checked.
            return IsModified;
        }

        public async Task<bool> CreateBindRequest()
        {
            Logger.o.Info($"CreateBindRequestViewModel.CreateBindRequest");

            // A fresh object rather than Detail, so only the fields copied below are sent.
            var equipment = new EquipmentDetail();
            try
            {
                equipment.SerialNumber = SerialNumber;
                // Dealer code is taken from Detail.DealerId. Detail holds the dealer from the
                // lookup and, presumably, from the picker page.
                equipment.DealerCode = Detail.DealerId;
                equipment.Model = Model;
                equipment.NameNote = NameNote;
                equipment.EquipmentType = EquipmentType;
                equipment.OrderType = OrderType;
                if (SelectedIndustry == null)
                {
                    // With no industry selected, Industry is sent as null.
                    equipment.Industry = null;
                }
                else
                {
                    // The selected industry's Id is sent; the Industry text filled by the lookup
                    // is not used here.
                    equipment.Industry = SelectedIndustry.Id;
                }
                equipment.PurchasingDate = PurchasingDate;
                equipment.PreviousDealerCode = PreviousDealerCode;
                equipment.SecondHand = SecondHand;
            }
            catch (Exception ex)
            {
                Logger.o.Error(ex);
            }

            // Create the bind request. 
            var creationResult = await equipmentDataStore.CreateBindRequest(equipment);

            // Example: true from the data store drives the success popup and navigation in
            // SubmitCommandFunction.
            return creationResult;
        }

        public Command<EquipmentDetail> DealerTapped
        {
            get
            {
                return new Command<EquipmentDetail>(async (EquipmentDetail item) =>
                {
                    Logger.o.Info($"CreateBindRequestViewModel.DealerTapped");

                    // A null parameter does nothing, so no picker page is pushed.
                    if (item == null)
                        return;

                    // DealerList is passed by reference, so checks made on the picker page show in
                    // this list.
                    await Shell.Current.Navigation.PushAsync(new DealerPickerPage(item, DealerList));
                });
            }
        }
    }
}
