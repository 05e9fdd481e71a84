/*
 * Has the same members as FaultList but is a separate type with no conversion between them, so a
 * field added to one is not present in the other.
 */
using System;

namespace QuadaFen.Models
{
    public class FaultListSingle
    {
        public bool IsUnfold { get; set; }

        public bool IsNewbound { get; set; }

        public string SerialNumber { get; set; }

        public DateTime? ReportTime
        { get; set; }

        public string ReportLocation { get; set; }

        public string FaultCode
        { get; set; }

        public string FaultDescription { get; set; }

        public string FaultGrade { get; set; }

        public string MaintenanceGuide { get; set; }
    }
}
