/*
 * Row for one machine in an equipment list, with UI flags for expansion, new and fault state and
 * per-row viewing permissions. TotalHours is a string here, unlike the nullable double in
 * EquipmentDetail.
 */
using System;

namespace QuadaFen.Models
{
    public class EquipmentList
    {
        public bool IsUnfold { get; set; }

        public bool New { get; set; }

        public bool IsFault { get; set; }

        public string SerialNumber
        { get; set; }

        public string Model
        { get; set; }

        public string NameNote
        { get; set; }

        public string EquipmentType
        { get; set; }

        public string Dealer
        { get; set; }

        public bool HasEBookViewRole{ get; set; }

        public bool HasServiceManualViewRole { get; set; }

        public string TotalHours
        { get; set; }

        public string Location
        { get; set; }
        public DateTime? LocationTime
        { get; set; }

        public string Status
        { get; set; }
    }
}
