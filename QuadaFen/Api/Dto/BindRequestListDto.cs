/*
 * Holds a list of bind requests with totals by approval state (all, waiting, approved and
 * rejected) plus the BindRequest rows in Data.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// The four counts are ints, so a zero count is omitted on output and reads back as 0 when its
    /// key is absent; Data stays null if its key is missing.
    /// </summary>
    [DataContract]
    public class BindRequestListDto
    {
        /// <summary>
        /// 全部
        /// </summary>
        [DataMember(Name = "amount", EmitDefaultValue = false)]
        public int Amount { get; set; }

        /// <summary>
        /// 待审批数量
        /// </summary>
        [DataMember(Name = "waitApproveAmount", EmitDefaultValue = false)]
        public int WaitApproveAmount { get; set; }

        /// <summary>
        /// 已批准数量
        /// </summary>
        [DataMember(Name = "approvedAmount", EmitDefaultValue = false)]
        public int ApprovedAmount { get; set; }

        /// <summary>
        /// 已拒绝数量
        /// </summary>
        [DataMember(Name = "rejectAmount", EmitDefaultValue = false)]
        public int RejectAmount { get; set; }

        /// <summary>
        /// data
        /// </summary>
        [DataMember(Name = "data", EmitDefaultValue = false)]
        public List<BindRequest> Data { get; set; }
    }
}
