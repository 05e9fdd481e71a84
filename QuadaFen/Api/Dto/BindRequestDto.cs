using System;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// 绑定请求详情
    /// </summary>
    [DataContract]
    public class BindRequestDto
    {
        /// <summary>
        /// ID
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public long Id { get; set; }

        /// <summary>
        /// 经销商
        /// </summary>
        [DataMember(Name = "dealer", EmitDefaultValue = false)]
        public string Dealer { get; set; }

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
        /// 名称备注
        /// </summary>
        [DataMember(Name = "nameNote", EmitDefaultValue = false)]
        public string NameNote { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [DataMember(Name = "equipmentType", EmitDefaultValue = false)]
        public string EquipmentType { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        [DataMember(Name = "orderType", EmitDefaultValue = false)]
        public string OrderType { get; set; }

        /// <summary>
        /// 客户
        /// </summary>
        [DataMember(Name = "organization", EmitDefaultValue = false)]
        public string Organization { get; set; }

        /// <summary>
        /// 绑定状态
        /// </summary>
        [DataMember(Name = "boundStatus", EmitDefaultValue = false)]
        public bool BoundStatus { get; set; }

        /// <summary>
        /// 购机日期
        /// </summary>
        [DataMember(Name = "purchasingDate", EmitDefaultValue = false)]
        public DateTime? PurchasingDate { get; set; }

        /// <summary>
        /// 机器行业
        /// </summary>
        [DataMember(Name = "industry", EmitDefaultValue = false)]
        public string Industry { get; set; }

        /// <summary>
        /// 是否是二手车
        /// </summary>
        [DataMember(Name = "secondHand", EmitDefaultValue = false)]
        public bool SecondHand { get; set; }

        /// <summary>
        /// 原经销商
        /// </summary>
        [DataMember(Name = "previousDealer", EmitDefaultValue = false)]
        public string PreviousDealer { get; set; }

        /// <summary>
        /// 申请人
        /// </summary>
        [DataMember(Name = "applicant", EmitDefaultValue = false)]
        public string Applicant { get; set; }

        /// <summary>
        /// 申请类型
        /// </summary>
        [DataMember(Name = "approvalType", EmitDefaultValue = false)]
        public string ApprovalType { get; set; }

        /// <summary>
        /// 申请时间
        /// </summary>
        [DataMember(Name = "requestDate", EmitDefaultValue = false)]
        public DateTime? RequestDate { get; set; }

        /// <summary>
        /// 审批状态
        /// </summary>
        [DataMember(Name = "approvalStatus", EmitDefaultValue = false)]
        public string ApprovalStatus { get; set; }

        /// <summary>
        /// 审批人电话
        /// </summary>
        [DataMember(Name = "approverTel", EmitDefaultValue = false)]
        public string ApproverTel { get; set; }

        /// <summary>
        /// 管理员电话
        /// </summary>
        [DataMember(Name = "administratorTel", EmitDefaultValue = false)]
        public string AdministratorTel { get; set; }

        /// <summary>
        /// 审批人
        /// </summary>
        [DataMember(Name = "approver", EmitDefaultValue = false)]
        public string Approver { get; set; }

        /// <summary>
        /// 审批时间
        /// </summary>
        [DataMember(Name = "approvalDate", EmitDefaultValue = false)]
        public DateTime? ApprovalDate { get; set; }

        /// <summary>
        /// 处理意见
        /// </summary>
        [DataMember(Name = "comments", EmitDefaultValue = false)]
        public string Comments { get; set; }

    }
}
