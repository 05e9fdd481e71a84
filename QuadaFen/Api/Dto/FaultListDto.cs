using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// The test results fault list dto.
    /// </summary>
    [DataContract]
    public class FaultListDto
    {
        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <value>The amount.</value>
        [DataMember(Name = "amount", EmitDefaultValue = false)]
        public int Amount { get; set; }
        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        [DataMember(Name = "result", EmitDefaultValue = false)]
        public int Result { get; set; }
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        [DataMember(Name = "rows", EmitDefaultValue = false)]
        public List<FaultAlerts> Data { get; set; }
    }

    /// <summary>
    /// Fault list Response.
    /// </summary>
    class FaultListResponse : AbstractResponse<FaultListDto>
    {
    }
}
