/*
 * Carries the full descriptive record of one machine: dealer name and code, serial number, model,
 * name note, equipment type, order type, purchase date, operators, nation and country codes,
 * postal code, address, contact, industry and its code, second-hand flag, previous dealer and its
 * code, and who edited it last and when. It is the machineDto part of EquipmentDto. Compared with
 * EquipmentEditDto it adds dealer, operator, contact, code and last-edit fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Operator is a List&lt;string&gt;, so several operators map to one array under the operator
    /// key, and a missing key leaves the list null rather than empty. PurchasingDate and
    /// LastEditedTime are nullable DateTimes that stay null when absent. With EmitDefaultValue
    /// false, SecondHand false and every null member are left out when written. Renaming a property
    /// does not change its key; only editing the Name string does, and that breaks the mapping to
    /// the payload.
    /// </summary>
    [DataContract]
    public class EquipmentMachineDto
    {
        /// <summary>
        /// 经销商
        /// </summary>
        [DataMember(Name = "dealerName", EmitDefaultValue = false)]
        public string DealerName { get; set; }

        /// <summary>
        /// 经销商code
        /// </summary>
        [DataMember(Name = "dealerCode", EmitDefaultValue = false)]
        public string DealerCode { get; set; }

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
        /// 购机日期
        /// </summary>
        [DataMember(Name = "purchasingDate", EmitDefaultValue = false)]
        public DateTime? PurchasingDate { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        [DataMember(Name = "operator", EmitDefaultValue = false)]
        public List<string> Operator { get; set; }

        /// <summary>
        /// 营销国家
        /// </summary>
        [DataMember(Name = "nationCode", EmitDefaultValue = false)]
        public string NationCode { get; set; }

        /// <summary>
        /// 国家代码
        /// </summary>
        [DataMember(Name = "country", EmitDefaultValue = false)]
        public string Country { get; set; }

        /// <summary>
        /// 邮政编码
        /// </summary>
        [DataMember(Name = "postalCode", EmitDefaultValue = false)]
        public string PostalCode { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        [DataMember(Name = "address", EmitDefaultValue = false)]
        public string Address { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        [DataMember(Name = "contact", EmitDefaultValue = false)]
        public string Contact { get; set; }

        /// <summary>
        /// 机器行业
        /// </summary>
        [DataMember(Name = "industry", EmitDefaultValue = false)]
        public string Industry { get; set; }

        /// <summary>
        /// 机器行业编码
        /// </summary>
        [DataMember(Name = "industryCode", EmitDefaultValue = false)]
        public string IndustryCode { get; set; }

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
        /// 原经销商code
        /// </summary>
        [DataMember(Name = "previousDealerCode", EmitDefaultValue = false)]
        public string PreviousDealerCode { get; set; }

        /// <summary>
        /// 编辑人
        /// </summary>
        [DataMember(Name = "lastEditedBy", EmitDefaultValue = false)]
        public string LastEditedBy { get; set; }

        /// <summary>
        /// 编辑时间
        /// </summary>
        [DataMember(Name = "lastEditedTime", EmitDefaultValue = false)]
        public DateTime? LastEditedTime { get; set; }

    }
}
