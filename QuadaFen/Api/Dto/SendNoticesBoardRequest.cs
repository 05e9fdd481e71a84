using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Send notices board request.
    /// </summary>
    [DataContract]
    public class SendNoticesBoardRequest
    {
        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>The subject.</value>
        [DataMember(Name = "subject", EmitDefaultValue = false)]
        public String Subject { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        [DataMember(Name = "content", EmitDefaultValue = false)]
        public String Content { get; set; }

        /// <summary>
        /// Gets or sets the send to list.
        /// </summary>
        /// <value>The send to list.</value>
        [DataMember(Name = "sendToList", EmitDefaultValue = false)]
        public List<String> SendToList { get; set; }
    }
}
