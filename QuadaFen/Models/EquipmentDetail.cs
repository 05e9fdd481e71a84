/*
 * Holds what is shown about one machine: identity, ownership, location, warranty and telemetry
 * readings, plus a dealer picker. Most members are plain auto-properties that raise no change
 * notification. Only the four dealer-related properties go through ObservableObject.SetProperty.
 * Assigning DealerList copies the first checked picker item's Id and Text into DealerId and
 * DealerDisplayName. An item must therefore be checked before the list is assigned for the
 * selection to appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuadaFen.Util;

namespace QuadaFen.Models
{
    public class EquipmentDetail : ObservableObject
    {

        public string DealerName { get; set; }

        private string dealerId;
        private string dealerDisplayName;

        public string DealerCode
        { get; set; }

        public string SerialNumber
        { get; set; }

        public string Model
        { get; set; }

        public string NameNote
        { get; set; }

        public string EquipmentType
        { get; set; }

        public string OrderType
        { get; set; }

        /// <summary>
        /// Nullable, so an unknown purchase date stays null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? PurchasingDate
        { get; set; }

        public List<string> Operator
        { get; set; }

        public string NationCode
        { get; set; }

        public string Country
        { get; set; }
        public string PostalCode
        { get; set; }
        public string Address
        { get; set; }

        public string Contact
        { get; set; }

        public string Industry
        { get; set; }

        public string IndustryCode
        { get; set; }

        public bool SecondHand
        { get; set; }

        public string PreviousDealer
        { get; set; }

        public string PreviousDealerCode
        { get; set; }

        public string LastEditedBy
        { get; set; }

        public DateTime? LastEditedTime
        { get; set; }

        public string WarrantyDate
        { get; set; }

        public string ReportTime
        {
            get; set;
        }

        /// <summary>
        /// Starts as an empty collection, so DealerList is not null unless a caller assigns null.
        /// </summary>
        private FullyObservableCollection<MultPickerItem> dealerList = new FullyObservableCollection<MultPickerItem>();

        public string BatteryVoltage
        {
            get; set;
        }

        public string EngineSpeed
        {
            get; set;
        }

        public string EngineCoolantTemperature
        {
            get; set;
        }

        public string EngineOilPressure
        {
            get; set;
        }

        /// <summary>
        /// Hour figures are nullable doubles while most other readings are strings, so only these
        /// can be compared without parsing.
        /// </summary>
        public double? TotalHour
        {
            get; set;
        }

        public string TotalFuel
        {
            get; set;
        }

        public string PLType
        {
            get; set;
        }

        public double? TodayTotalWorkingHour
        {
            get; set;
        }

        public string TodayTotalFuelConsumption
        {
            get; set;
        }

        public string TodayFuelperHour
        {
            get; set;
        }

        public string Location
        {
            get; set;
        }

        public string LocationTime
        {
            get; set;
        }

        public long FuelPercent
        {
            get; set;
        }

        public string Status
        {
            get; set;
        }

        public string StatusDes
        {
            get; set;
        }

        public int Eq_ID
        {
            get; set;
        }

        public FullyObservableCollection<MultPickerItem> DealerList
        {
            get
            {
                return this.dealerList;
            }
            set
            {
                // When the same collection instance is assigned again, SetProperty finds it equal
                // and raises no event.
                SetProperty(ref this.dealerList, value);
                // Runs even when SetProperty found the value unchanged, so reassigning the same
                // list re-reads its checked item. Toggling IsChecked on items later does not call
                // this; only a new assignment does.
                LoadDealerItem();
            }
        }

        public string DealerId
        {
            get
            {
                return this.dealerId;
            }
            set
            {
                SetProperty(ref this.dealerId, value);
            }
        }
        public string DealerDisplayName
        {
            get
            {
                return this.dealerDisplayName;
            }
            set
            {
                SetProperty(ref this.dealerDisplayName, value);
            }
        }
        /// <summary>
        /// Copies the first checked item into DealerId and DealerDisplayName. With no checked item,
        /// First throws InvalidOperationException, which is caught and logged, and both values keep
        /// their old contents. Example: items A (unchecked) and B (checked) give DealerId = B.Id
        /// and DealerDisplayName = B.Text.
        /// </summary>
        private void LoadDealerItem()
        {
            try
            {
                DealerId = DealerList.First(a => a.IsChecked).Id;
                // Set after DealerId, so a listener reacting to DealerId's change still sees the
                // old display name.
                DealerDisplayName = DealerList.First(a => a.IsChecked).Text;
                
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, not the exception message.
                Logger.o.Error(e.StackTrace);
            }
        }


        private string dealerSearchCriteria;

        /// <summary>
        /// Stored and notified here, but no filtering of DealerList happens in this class.
        /// </summary>
        public string DealerSearchCriteria
        {
            get
            {
                return this.dealerSearchCriteria;
            }
            set
            {
                SetProperty(ref this.dealerSearchCriteria, value);
            }
        }
        /// <summary>
        /// Plain list; adding or removing configurations raises no notification.
        /// </summary>
        public List<EquipmentConfiguration> EquipmentConfigurations
        { get; set; }

    }
}
