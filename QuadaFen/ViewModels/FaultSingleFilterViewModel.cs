/*
 * Holds the filter values for the fault list of one machine, given by serial number: fault grade,
 * sort order, fault code, machine types and a date range that defaults to the last 30 days ending
 * today. The sort and grade choices are fixed lists of resource strings. ValidateDates checks that
 * both dates fall inside that 30-day window. For the first date outside it, it shows a toast,
 * resets that date to today and returns false.
 */
using QuadaFen.Api.Dto;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class FaultSingleFilterViewModel : BaseViewModel
    {
        DateTime? lastTapTime;
        int currentPageLevel;
        readonly FaultDataStore faultDataStore;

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

        private string serialNumber;
        public string SerialNumber
        {
            get => serialNumber;
            set => SetProperty(ref serialNumber, value);
        }

        public ObservableCollection<string> SortByList { get; set; }

        public ObservableCollection<string> FaultGradeList { get; set; }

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

        private string selectedFaultGrade;
        public string SelectedFaultGrade
        {
            get => this.selectedFaultGrade;
            set => this.SetProperty(ref this.selectedFaultGrade, value);
        }

        private string selectedSortBy;
        public string SelectedSortBy
        {
            get => this.selectedSortBy;
            set => this.SetProperty(ref this.selectedSortBy, value);
        }

        private string faultCode;
        public string FaultCode
        {
            get => this.faultCode;
            set => this.SetProperty(ref this.faultCode, value);
        }

        private List<string> machineTypes;
        public List<string> MachineTypes
        {
            get => machineTypes;
            set => SetProperty(ref machineTypes, value);
        }

        #endregion Variables

        public FaultSingleFilterViewModel(string serialNumber)
        {
            // The defaults span 30 calendar days inclusive and use the same string format that
            // ValidateDates parses back.
            this.startDate = DateTime.Today.AddDays(-29).ToString();
            this.endDate = DateTime.Today.ToString();
            this.SerialNumber = serialNumber;

            Logger.o.Info("FaultFilterViewModel");
            this.faultDataStore = new FaultDataStore();

            this.MachineTypes = new List<string>();

            // The sort choices are time first, then grade.
            this.SortByList = new ObservableCollection<string>
            {
                AppResources.SortByTime,
                AppResources.SortByGrade,
            };

            // "All" comes first, ahead of the three grade levels.
            this.FaultGradeList = new ObservableCollection<string>
            {
                AppResources.All,
                AppResources.High,
                AppResources.Medium,
                AppResources.Low,
            };

            // InitializeAsync has no await, so Initialization is already complete when the
            // constructor returns.
            this.Initialization = this.InitializeAsync();

            MessagingCenter.Subscribe<MultiPickerViewModel, string>(this, "SetValue", (sender, value) =>
            {
            });
            MessagingCenter.Subscribe<MultiPickerViewModel, string>(this, "SetLocationCode", (sender, value) =>
            {
            });
        }

        public Task Initialization { get; private set; }

        private async Task InitializeAsync()
        {
            Logger.o.Info("FaultSingleFilterViewModel.InitializeAsync");
        }

        public void OnAppearing()
        {
            this.currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public void OnDisAppearing()
        {
        }

        /// <summary>
        /// DateTime.Parse uses the current culture and throws on text it cannot read. If today is
        /// June 30, June 1 is the earliest date accepted. A date with a time after midnight today
        /// counts as later than today and is rejected.
        /// </summary>
        public async Task<bool> ValidateDates()
        {
            DateTime today = DateTime.Today;
            if (DateTime.Parse(this.StartDate) < today.AddDays(-29) || DateTime.Parse(this.StartDate) > today)
            {
                await PopupToast.Display(AppResources.FaultSingleFilterTips);
                // The start date is reset to today, not to the earliest allowed day; the end date
                // is not checked in this case, so each call shows at most one toast.
                this.StartDate = DateTime.Today.ToString();
                return false;
            }

            if (DateTime.Parse(this.EndDate) > today || DateTime.Parse(this.EndDate) < today.AddDays(-29))
            {
                await PopupToast.Display(AppResources.FaultSingleFilterTips);
                // Same reset for the end date, reached only after the start date has passed its
                // check.
                this.EndDate = DateTime.Today.ToString();
                return false;
            }

            return true;
        }
    }
}
