/*
 * Carries a customer's record: name, nation code, distance level, street address, legal
 * representative with mobile and landline, a backup contact with landline, postal code, e-mail and
 * the province, city and county ids. Every member is a string, including the three region ids and
 * the distance level, so no numeric parsing or range check happens at this layer. Each key is the
 * camelCase form of its property name, so a payload field can be matched to a property by case
 * alone.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Under EmitDefaultValue false any null member is left out when written, so a partially filled
    /// customer serializes to only the keys that hold values, and on reading an absent key leaves
    /// its property null. Renaming a property does not change its key, since the key comes from the
    /// DataMember Name string.
    /// </summary>
    [DataContract]
    public class CustomerDto
    {
        /// <summary>
        /// 客户名称
        /// </summary>
        [DataMember(Name = "customerName", EmitDefaultValue = false)]
        public string CustomerName { get; set; }

        /// <summary>
        /// 国家
        /// </summary>
        [DataMember(Name = "nationCode", EmitDefaultValue = false)]
        public string NationCode { get; set; }

        /// <summary>
        /// 距离等级
        /// </summary>
        [DataMember(Name = "distanceLevel", EmitDefaultValue = false)]
        public string DistanceLevel { get; set; }

        /// <summary>
        /// 详细地址
        /// </summary>
        [DataMember(Name = "customerAddress", EmitDefaultValue = false)]
        public string CustomerAddress { get; set; }

        /// <summary>
        /// 法人
        /// </summary>
        [DataMember(Name = "owner", EmitDefaultValue = false)]
        public string Owner { get; set; }

        /// <summary>
        /// 法人手机
        /// </summary>
        [DataMember(Name = "ownerPhone", EmitDefaultValue = false)]
        public string OwnerPhone { get; set; }

        /// <summary>
        /// 法人固定电话
        /// </summary>
        [DataMember(Name = "ownerTel", EmitDefaultValue = false)]
        public string OwnerTel { get; set; }

        /// <summary>
        /// 备用联系人
        /// </summary>
        [DataMember(Name = "alternativeContact", EmitDefaultValue = false)]
        public string AlternativeContact { get; set; }

        /// <summary>
        /// 备用联系人固话
        /// </summary>
        [DataMember(Name = "alternativeContactTel", EmitDefaultValue = false)]
        public string AlternativeContactTel { get; set; }

        /// <summary>
        /// 邮政编码
        /// </summary>
        [DataMember(Name = "postCode", EmitDefaultValue = false)]
        public string PostCode { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        [DataMember(Name = "customerEmail", EmitDefaultValue = false)]
        public string CustomerEmail { get; set; }

        /// <summary>
        /// 省id
        /// </summary>
        [DataMember(Name = "provinceId", EmitDefaultValue = false)]
        public string ProvinceId { get; set; }

        /// <summary>
        /// 市id
        /// </summary>
        [DataMember(Name = "cityId", EmitDefaultValue = false)]
        public string CityId { get; set; }

        /// <summary>
        /// county id
        /// </summary>
        [DataMember(Name = "countyId", EmitDefaultValue = false)]
        public string CountyId { get; set; }
    }
}
