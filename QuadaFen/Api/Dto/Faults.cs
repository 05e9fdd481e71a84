using System;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Faults.
    /// </summary>
    [DataContract]
    public class Faults
    {
        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        [DataMember(Name = "serialNumber", EmitDefaultValue = false)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the report time.
        /// </summary>
        /// <value>The report time.</value>
        [DataMember(Name = "reportTime", EmitDefaultValue = false)]
        public DateTime? ReportTime { get; set; }

        /// <summary>
        /// Gets or sets the fault grade.
        /// </summary>
        /// <value>The fault grade.</value>
        [DataMember(Name = "faultGrade", EmitDefaultValue = false)]
        public string FaultGrade { get; set; }

        /// <summary>
        /// Gets or sets the report location.
        /// </summary>
        /// <value>The report location.</value>
        [DataMember(Name = "reportLocation", EmitDefaultValue = false)]
        public string ReportLocation { get; set; }

        /// <summary>
        /// Gets or sets the fault code.
        /// </summary>
        /// <value>The fault code.</value>
        [DataMember(Name = "faultCodeSPNFMI", EmitDefaultValue = false)]
        public string FaultCode { get; set; }

        /// <summary>
        /// Gets or sets the fault description.
        /// </summary>
        /// <value>The fault description.</value>
        [DataMember(Name = "faultDescription", EmitDefaultValue = false)]
        public string FaultDescription { get; set; }

        /// <summary>
        /// Gets or sets the maintenance guide.
        /// </summary>
        /// <value>The maintenance guide.</value>
        [DataMember(Name = "maintenanceGuide", EmitDefaultValue = false)]
        public string MaintenanceGuide { get; set; }
    }
}
