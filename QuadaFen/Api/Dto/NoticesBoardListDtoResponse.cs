using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Notices board list dto response.
    /// </summary>
    class NoticesBoardListDtoResponse: AbstractResponse<NoticesBoardListDto>
    {
    }

    /// <summary>
    /// Notices board list dto.
    /// </summary>
    [DataContract]
    public class NoticesBoardListDto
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
        [DataMember(Name = "data", EmitDefaultValue = false)]
        public List<NoticesBoardListResultDto> Data { get; set; }
    }

    /// <summary>
    /// Notices board list result dto.
    /// </summary>
    [DataContract]
    public class NoticesBoardListResultDto
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember(Name = "id", EmitDefaultValue = false)]
       public long ID { get; set; }

        /// <summary>
        /// Gets or sets the type of the notice.
        /// </summary>
        /// <value>The type of the notice.</value>
        [DataMember(Name = "noticeType", EmitDefaultValue = false)]
        public String NoticeType { get; set; }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>The subject.</value>
        [DataMember(Name = "subject", EmitDefaultValue = false)]
        public String Subject { get; set; }

        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        /// <value>The create date.</value>
        [DataMember(Name = "createDate", EmitDefaultValue = false)]
        public string CreateDate { get; set; }

        /// <summary>
        /// Gets or sets the valid to.
        /// </summary>
        /// <value>The valid to.</value>
        [DataMember(Name = "validTo", EmitDefaultValue = false)]
        public string ValidTo { get; set; }

        /// <summary>
        /// Gets or sets whether it is read.
        /// </summary>
        /// <value>is read.</value>
        [DataMember(Name = "isRead", EmitDefaultValue = false)]
        public Boolean? IsRead { get; set; }

        /// <summary>
        /// Gets or sets the summary.
        /// </summary>
        /// <value>The summary.</value>
        [DataMember(Name = "summary", EmitDefaultValue = false)]
        public string Summary { get; set; }
    }
}
