/*
 * One fault report row: expansion and new-item flags, report time and place, fault code, grade and
 * description, and a maintenance guide.
 */
using System;

namespace QuadaFen.Models
{
    public class FaultList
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
