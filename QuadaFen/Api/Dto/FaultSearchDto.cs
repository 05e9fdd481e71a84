using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// The fault search dto.
    /// </summary>
    [DataContract]
    public class FaultSearchDto
    {
        /// <summary>
        /// Gets or sets the limit.
        /// </summary>
        /// <value>The limit.</value>
        [DataMember(Name = "limit", EmitDefaultValue = true)]
        public int Limit { get; set; }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        /// <value>The offset.</value>
        [DataMember(Name = "offset", EmitDefaultValue = false)]
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        [DataMember(Name = "serialNumber", EmitDefaultValue = false)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        [DataMember(Name = "model", EmitDefaultValue = false)]
        public List<string> Model { get; set; }

        /// <summary>
        /// Gets or sets the type of the eqpt.
        /// </summary>
        /// <value>The type of the eqpt.</value>
        [DataMember(Name = "eqptType", EmitDefaultValue = false)]
        public List<string> EqptType { get; set; }

        /// <summary>
        /// Gets or sets the dealer.
        /// </summary>
        /// <value>The dealer code.</value>
        [DataMember(Name = "dealer", EmitDefaultValue = false)]
        public List<string> Dealer { get; set; }

        /// <summary>
        /// Gets or sets the customer.
        /// </summary>
        /// <value>The customer.</value>
        [DataMember(Name = "customer", EmitDefaultValue = false)]
        public List<string> Customer { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        [DataMember(Name = "startTime", EmitDefaultValue = false)]
        public string StartTime { get; set; }
        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>The end time.</value>
        [DataMember(Name = "endTime", EmitDefaultValue = false)]
        public string EndTime { get; set; }
    }
}
