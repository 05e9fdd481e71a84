using System.Collections.Generic;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Paged service member result.
    /// </summary>
    public class PagedServiceMemberResult
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public List<ServiceMemberDto> data { get; set; }

        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <value>The amount.</value>
        public int amount { get; set; }
    }
}
