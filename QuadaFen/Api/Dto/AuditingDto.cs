using System;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// 审批内容
    /// </summary>
    [DataContract]
    public class AuditingDto
    {
        /// <summary>
        /// 审批状态
        /// </summary> 
        [DataMember(Name = "approvalStatus", EmitDefaultValue = false)]
        public string ApprovalStatus { get; set; }

        /// <summary>
        /// 审批日期
        /// </summary>
        [DataMember(Name = "approvalDate", EmitDefaultValue = false)]
        public DateTime? ApprovalDate { get; set; }

        /// <summary>
        /// 审批意见
        /// </summary>
        [DataMember(Name = "approvalRemark", EmitDefaultValue = false)]
        public string ApprovalRemark { get; set; }

    }
}
