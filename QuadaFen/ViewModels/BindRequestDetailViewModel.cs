/*
 * Shows one bind request fetched by id from the equipment data store, copying each field of the
 * returned item into a notifying property. The constructor and every assignment to Id start
 * LoadBindRequestById, and a one-slot semaphore lets only one load run at a time; extra calls
 * return at once instead of waiting. Each load shows a refreshing popup, sets IsBusy for its
 * duration, and logs and swallows any exception. The task from the constructor's load is kept in
 * Initialization so callers can await it.
 */
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuadaFen.ViewModels
{
    public class BindRequestDetailViewModel : BaseViewModel
    {
        readonly EquipmentDataStore equipmentDataStore;
        /// <summary>
        /// Starts with one free slot and is only tried with a zero timeout, so it acts as a "load
        /// in progress" flag rather than a queue.
        /// </summary>
        readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);
        private long id;
        public long Id
        {
            get { return id; }
            set 
            { 
                SetProperty(ref id, value);
                // Runs on every assignment, even when SetProperty finds the value unchanged, and
                // the returned task is not awaited, so the setter returns before the load
                // finishes.
                LoadBindRequestById(value);
            }
        }
        private string dealer;
        public string Dealer
        {
            get { return dealer; }
            set { SetProperty(ref dealer, value); }
        }

        private string serialNumber;
        public string SerialNumber
        {
            get { return serialNumber; }
            set { SetProperty(ref serialNumber, value); }
        }

        private string model;
        public string Model
        {
            get { return model; }
            set { SetProperty(ref model, value); }
        }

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

        private string organization;
        public string Organization
        {
            get { return organization; }
            set { SetProperty(ref organization, value); }
        }

        private bool boundStatus;
        public bool BoundStatus
        {
            get { return boundStatus; }
            set { SetProperty(ref boundStatus, value); }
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

        private bool secondHand;
        public bool SecondHand
        {
            get { return secondHand; }
            set { SetProperty(ref secondHand, value); }
        }

        private string previousDealer;
        public string PreviousDealer
        {
            get { return previousDealer; }
            set { SetProperty(ref previousDealer, value); }
        }

        private string applicant;
        public string Applicant
        {
            get { return applicant; }
            set { SetProperty(ref applicant, value); }
        }

        private string approvalType;
        public string ApprovalType
        {
            get { return approvalType; }
            set { SetProperty(ref approvalType, value); }
        }

        private DateTime? requestDate;
        public DateTime? RequestDate
        {
            get { return requestDate; }
            set { SetProperty(ref requestDate, value); }
        }

        private string approvalStatus;
        public string ApprovalStatus
        {
            get { return approvalStatus; }
            set { SetProperty(ref approvalStatus, value); }
        }

        private string approverTel;
        public string ApproverTel
        {
            get { return approverTel; }
            set { SetProperty(ref approverTel, value); }
        }

        private string administratorTel;
        public string AdministratorTel
        {
            get { return administratorTel; }
            set { SetProperty(ref administratorTel, value); }
        }

        private string approver;
        public string Approver
        {
            get { return approver; }
            set { SetProperty(ref approver, value); }
        }

        private DateTime? approvalDate;
        public DateTime? ApprovalDate
        {
            get { return approvalDate; }
            set { SetProperty(ref approvalDate, value); }
        }

        private string comments;
        public string Comments
        {
            get { return comments; }
            set { SetProperty(ref comments, value); }
        }

        /// <summary>
        /// The Id assignment already starts a load through the setter; InitializeAsync then calls
        /// the load again, which returns at once if the first call still holds the semaphore.
        /// </summary>
        public BindRequestDetailViewModel(long id)
        {
            Logger.o.Info($"BindRequestDetailViewModel() id={id}");

            Id = id;
            equipmentDataStore = Util.Utility.GetEquipmentDataStore();

            Initialization = InitializeAsync();
        }

        /// <summary>
        /// Holds the task started in the constructor, since a constructor cannot await; its
        /// exceptions are already caught inside the load, so awaiting it does not surface load
        /// failures.
        /// </summary>
        public Task Initialization { get; private set; }
        protected async Task InitializeAsync()
        {
            Logger.o.Info($"BindRequestDetailViewModel.InitializeAsync");

            await LoadBindRequestById(Id);
        }

        /// <summary>
        /// Uses the id argument for the lookup, not the Id property; when the store returns null
        /// every displayed field keeps its previous value.
        /// </summary>
        public async Task LoadBindRequestById(long id)
        {
            Logger.o.Info($"BindRequestDetailViewModel.LoadBindRequestById");

            // Wait(0) takes the slot only if free; a second call during a running load, including
            // the one the Id setter makes below, returns without loading or showing a popup.
            if (!runningSemaphore.Wait(0)) return;

            // Show a refreshing popup while loading.
            await PopupRefreshing.DisplayAsync();

            try
            {
                IsBusy = true;

                var item = await equipmentDataStore.GetBindRequestById(id);
                if (item != null)
                {
                    // This assignment re-enters the Id setter, whose nested load call finds the
                    // semaphore taken and returns immediately, so copying the id does not loop.
                    Id = item.Id;
                    Dealer = item.Dealer;
                    SerialNumber = item.SerialNumber;
                    Model = item.Model;
                    NameNote = item.NameNote;
                    EquipmentType = item.EquipmentType;
                    OrderType = item.OrderType;
                    Organization = item.Organization;
                    BoundStatus = item.BoundStatus;
                    PurchasingDate = item.PurchasingDate;
                    Industry = item.Industry;
                    SecondHand = item.SecondHand;
                    PreviousDealer = item.PreviousDealer;
                    Applicant = item.Applicant;
                    ApprovalType = item.ApprovalType;
                    RequestDate = item.RequestDate;
                    ApprovalStatus = item.ApprovalStatus;
                    ApproverTel = item.ApproverTel;
                    AdministratorTel = item.AdministratorTel;
                    Approver = item.Approver;
                    ApprovalDate = item.ApprovalDate;
                    Comments = item.Comments;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the view simply keeps its old values.
                Logger.o.Error(ex);
            }
            finally
            {
                // The semaphore is released only after the popup closes, so a following load
                // cannot open its popup while this one is still closing.
                IsBusy = false;

                await PopupRefreshing.Close();
                runningSemaphore.Release();                
            }
        }
    }
}
