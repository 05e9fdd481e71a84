/*
 * Groups the details of one request and its approval: equipment identity, dealer and ownership
 * data, the applicant, the approver, their contact numbers and the approval status.
 */
using System;

namespace QuadaFen.Models
{
    public class BindRequestDetail
    {
        public long Id { get; set; }
        public string Dealer { get; set; }
        public string SerialNumber { get; set; }
        public string Model { get; set; }
        public string NameNote { get; set; }
        public string EquipmentType { get; set; }
        public string OrderType { get; set; }
        public string Organization { get; set; }
        /// <summary>
        /// Plain bool properties read as false when no value is ever set.
        /// </summary>
        public bool BoundStatus { get; set; }
        /// <summary>
        /// Nullable dates let a missing purchase, request or approval date stay null instead of
        /// defaulting to DateTime.MinValue.
        /// </summary>
        public DateTime? PurchasingDate { get; set; }
        public string Industry { get; set; }
        public bool SecondHand { get; set; }
        public string PreviousDealer { get; set; }
        public string Applicant { get; set; }
        public string ApprovalType { get; set; }
        public DateTime? RequestDate { get; set; }
        public string ApprovalStatus { get; set; }
        public string ApproverTel { get; set; }
        public string AdministratorTel { get; set; }
        public string Approver { get; set; }
        public DateTime? ApprovalDate { get; set; }
        public string Comments { get; set; }
    }
}
