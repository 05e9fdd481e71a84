/*
 * Carries the editable fields of a machine: serial number, name note, purchase date, country,
 * postal code, address, industry and a second-hand flag.
 */
using System;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Every member is written only when it differs from its default, so a null string, a null date
    /// or SecondHand false is dropped from the output, and a receiver cannot tell a cleared value
    /// from one left out.
    /// </summary>
    [DataContract]
    public class EquipmentEditDto
    {
        /// <summary>
        /// 设备序列号
        /// </summary>
        [DataMember(Name = "serialNumber", EmitDefaultValue = false)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// 名称备注
        /// </summary>
        [DataMember(Name = "nameNote", EmitDefaultValue = false)]
        public string NameNote { get; set; }

        /// <summary>
        /// 购机日期
        /// </summary>
        [DataMember(Name = "purchasingDate", EmitDefaultValue = false)]
        public DateTime? PurchasingDate { get; set; }

        /// <summary>
        /// 营销国家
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
        /// 机器行业
        /// </summary>
        [DataMember(Name = "industry", EmitDefaultValue = false)]
        public string Industry { get; set; }

        /// <summary>
        /// 是否是二手车
        /// </summary>
        [DataMember(Name = "secondHand", EmitDefaultValue = false)]
        public bool SecondHand { get; set; }

    }
}
