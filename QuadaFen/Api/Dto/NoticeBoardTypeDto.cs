using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Notice board type.
    /// </summary>
    [DataContract]
    public class NoticeBoardType
    {
        /// <summary>
        /// Gets or sets the type of the notice.
        /// </summary>
        /// <value>The type of the notice.</value>
        [DataMember(Name = "noticeType", EmitDefaultValue = false)]
        public string NoticeType { get; set; }

        /// <summary>
        /// Gets or sets the name of the notice.
        /// </summary>
        /// <value>The name of the notice.</value>
        [DataMember(Name = "noticeName", EmitDefaultValue = false)]
        public string NoticeName { get; set; }
    }

    /// <summary>
    /// Notice board type list dto response.
    /// </summary>
    internal class NoticeBoardTypeDtoResponse : AbstractResponse<List<NoticeBoardType>>
    {
    }
}
