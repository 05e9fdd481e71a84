/*
 * Carries the fields supplied to create a bind request for a machine: serial number, dealer,
 * model, name note, equipment type, order type, industry, purchase date, previous dealer and a
 * second-hand flag. Every member sits under the DataMember key written beside it, and only those
 * marked members take part in contract serialization. It shares most of its keys with
 * BindRequestDto, which adds id, status and approval fields.
 */
using System;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Because EmitDefaultValue is false, SecondHand set to false is left out of the written
    /// payload rather than sent as false, and a null PurchasingDate is dropped the same way; the
    /// receiver sees those keys as missing.
    /// </summary>
    [DataContract]
    /// <summary>
    /// 创建绑定请求
    /// </summary>
    public class BindRequestCreateDto
    {
        /// <summary>
        /// 设备序列号
        /// </summary>
        [DataMember(Name = "serialNumber", EmitDefaultValue = false)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// 经销商
        /// </summary>
        [DataMember(Name = "dealer", EmitDefaultValue = false)]
        public string Dealer { get; set; }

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
        /// 机器行业
        /// </summary>
        [DataMember(Name = "industry", EmitDefaultValue = false)]
        public string Industry { get; set; }

        /// <summary>
        /// 购机日期
        /// </summary>
        [DataMember(Name = "purchasingDate", EmitDefaultValue = false)]
        public DateTime? PurchasingDate { get; set; }

        /// <summary>
        /// 原经销商
        /// </summary>
        [DataMember(Name = "previousDealer", EmitDefaultValue = false)]
        public string PreviousDealer { get; set; }

        /// <summary>
        /// 是否是二手机
        /// </summary>
        [DataMember(Name = "secondHand", EmitDefaultValue = false)]
        public bool SecondHand { get; set; }

    }
}
