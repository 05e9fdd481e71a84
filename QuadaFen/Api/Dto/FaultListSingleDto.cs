using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// The fault list single dto.
    /// </summary>
    [DataContract]
    public class FaultListSingleDto
    {
        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <value>The amount.</value>
        [DataMember(Name = "amount", EmitDefaultValue = false)]
        public int Amount { get; set; }
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        [DataMember(Name = "rows", EmitDefaultValue = false)]
        public List<Faults> Data { get; set; }
    }

    /// <summary>
    /// Fault list single response.
    /// </summary>
    class FaultListSingleResponse: AbstractResponse<FaultListSingleDto>
    {
    }
}
