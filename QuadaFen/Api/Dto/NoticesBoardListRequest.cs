using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Notices board list request.
    /// </summary>
    [DataContract]
    public class NoticesBoardListRequest
    {
        /// <summary>
        /// Gets or sets the type of the notice.
        /// </summary>
        /// <value>The type of the notice.</value>
        [DataMember(Name = "noticeType", EmitDefaultValue = false)]
        public List<String> NoticeType { get; set; }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>The subject.</value>
        [DataMember(Name = "subject", EmitDefaultValue = false)]
        public String Subject { get; set; }

        /// <summary>
        /// Gets or sets the create date from.
        /// </summary>
        /// <value>The create date from.</value>
        [DataMember(Name = "createDateFrom", EmitDefaultValue = false)]
        public DateTime? CreateDateFrom { get; set; }

        /// <summary>
        /// Gets or sets the create date to.
        /// </summary>
        /// <value>The create date to.</value>
        [DataMember(Name = "createDateTo", EmitDefaultValue = false)]
        public DateTime? CreateDateTo { get; set; }

        /// <summary>
        /// Gets or sets the valid from.
        /// </summary>
        /// <value>The valid from.</value>
        [DataMember(Name = "validFrom", EmitDefaultValue = false)]
        public DateTime? ValidFrom { get; set; }

        /// <summary>
        /// Gets or sets the valid to.
        /// </summary>
        /// <value>The valid to.</value>
        [DataMember(Name = "validTo", EmitDefaultValue = false)]
        public DateTime? ValidTo { get; set; }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        /// <value>The offset.</value>
        [DataMember(Name = "offset", EmitDefaultValue = false)]
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the limit.
        /// </summary>
        /// <value>The limit.</value>
        [DataMember(Name = "limit", EmitDefaultValue = false)]
        public int Limit { get; set; }
    }
}
