using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// List of eq in machine in service list response
    /// </summary>
    class FenceEqListResponse : AbstractResponse<List<string>>
    {
    }

    /// <summary>
    /// Fence eq list dto.
    /// </summary>
    [DataContract]
    public class FenceEqListDto
    {
        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <value>The amount.</value>
        public int Amount { get; set; }
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public List<string> Data { get; set; } 
    }
}
