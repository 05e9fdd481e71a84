using System;
using QuadaFen.Models;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Notice board.
    /// </summary>
    [DataContract]
    public class NoticeBoard
    {
        /// <summary>
        /// Gets or sets the type of the notice.
        /// </summary>
        /// <value>The type of the notice.</value>
        [DataMember(Name = "noticeType", EmitDefaultValue = false)]
        public string NoticeType { get; set; }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>The subject.</value>
        [DataMember(Name = "subject", EmitDefaultValue = false)]
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        [DataMember(Name = "content", EmitDefaultValue = false)]
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        /// <value>The create date.</value>
        [DataMember(Name = "createDate", EmitDefaultValue = false)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Gets or sets the valid to.
        /// </summary>
        /// <value>The valid to.</value>
        [DataMember(Name = "validTo", EmitDefaultValue = false)]
        public DateTime ValidTo { get; set; }
    }
    /// <summary>
    /// Notice board dto response.
    /// </summary>
    class NoticeBoardDtoResponse : AbstractResponse<NoticeBoard>
    {
    }
}
