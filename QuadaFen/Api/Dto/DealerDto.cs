using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Not marked DataContract, so the DataMember names here may be ignored, depending on the
    /// serializer; properties without an attribute use their own names.
    /// </summary>
    public class DealerDto
    {
        /// <summary>
        /// 交易伙伴
        /// </summary>
        public string DealerCode { get; set; }

        /// <summary>
        /// 科目组
        /// </summary>
        public string AccountGroup { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [DataMember(Name = "dealerName", EmitDefaultValue = false)]
        public string DealerName { get; set; }

        /// <summary>
        /// 中文名称
        /// </summary>
        [DataMember(Name = "dealerName_CN", EmitDefaultValue = false)]
        public string DealerName_CN { get; set; }

        /// <summary>
        /// 英文名称
        /// </summary>
        [DataMember(Name = "dealerName_EN", EmitDefaultValue = false)]
        public string DealerName_EN { get; set; }

        /// <summary>
        /// 销售组织
        /// </summary>
        public string SalesOrganization { get; set; }

        /// <summary>
        /// 价格区域
        /// </summary>
        public string PriceDistrict { get; set; }

        /// <summary>
        /// 分销渠道
        /// </summary>
        public string DistrictionChannel { get; set; }

        /// <summary>
        /// 机型
        /// </summary>
        public string Division { get; set; }

        /// <summary>
        /// 整机权限
        /// </summary>
        public string Machine { get; set; }

        /// <summary>
        /// 配件权限
        /// </summary>
        public string Parts { get; set; }

        /// <summary>
        /// 服务权限
        /// </summary>
        public string Service { get; set; }

        /// <summary>
        /// No JSON name is set, so the property name is used as is.
        /// </summary>
        public string ProvinceManager { get; set; }

        public string RegionManager { get; set; }

        public string DealerType { get; set; }

    }
}
