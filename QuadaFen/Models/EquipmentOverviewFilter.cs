/*
 * Search criteria for the equipment overview. Multi-select fields (model, type, dealer, end
 * customers) are string lists, and the rest are single strings. Hour bounds and warranty dates are
 * held as text, so nothing here parses them or checks that the minimum is below the maximum.
 */
using System.Collections.Generic;

namespace QuadaFen.Models
{
    public class EquipmentOverviewFilter
    {
        public int MapType { get; set; }

        public string Province
        { get; set; }

        public string City
        { get; set; }

        public List<string> Model
        { get; set; }

        public List<string> EqptType
        { get; set; }

        public string Secondhand
        { get; set; }

        public List<string> Dealer
        { get; set; }

        public List<string> EndCustomers
        { get; set; }

        public string TotalHoursMin
        { get; set; }
        public string TotalHoursMax
        { get; set; }

        public string LocationCountryorRegion
        { get; set; }
        public string LocationProvinceCityCounty
        { get; set; }

        public string EquipmentStatus
        { get; set; }

        public string WarrantyDateFrom
        { get; set; }
        public string WarrantyDateTo
        { get; set; }

        public string Contains
        { get; set; }

        public string SerialNumbers
        { get; set; }
    }
}
