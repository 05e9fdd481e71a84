/*
 * Holds one row of a bind-request listing: its long id, serial number, model, approval status,
 * applicant and optional request date, each under the camelCase key named in its DataMember.
 */
using System;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// With EmitDefaultValue false, an Id of 0 and any null string or date are omitted when
    /// written, and an absent key reads back as 0 or null.
    /// </summary>
    [DataContract]
    public class BindRequest
    {
        /// <summary>
        /// ID
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public long Id { get; set; }

        /// <summary>
        /// 设备序列号
        /// </summary>
        [DataMember(Name = "serialNumber", EmitDefaultValue = false)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// 机型
        /// </summary>
        [DataMember(Name = "model", EmitDefaultValue = false)]
        public string Model { get; set; }

        /// <summary>
        /// 审批状态
        /// </summary>
        [DataMember(Name = "approvalStatus", EmitDefaultValue = false)]
        public string ApprovalStatus { get; set; }

        /// <summary>
        /// 申请人
        /// </summary>
        [DataMember(Name = "applicant", EmitDefaultValue = false)]
        public string Applicant { get; set; }

        /// <summary>
        /// 申请时间
        /// </summary>
        [DataMember(Name = "requestDate", EmitDefaultValue = false)]
        public DateTime? RequestDate { get; set; }
    }
}
