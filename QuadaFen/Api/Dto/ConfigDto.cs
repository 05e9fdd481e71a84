/*
 * Describes one configuration item as four strings (the item, its description, its value and the
 * value's description), and EquipmentDto carries a list of these.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Each member maps to its camelCase key, and a null member is omitted when the object is
    /// written.
    /// </summary>
    [DataContract]
    public class ConfigDto
    {
        /// <summary>
        /// 配置项
        /// </summary>
        [DataMember(Name = "configuration", EmitDefaultValue = false)]
        public string Configuration { get; set; }

        /// <summary>
        /// 配置项描述
        /// </summary>
        [DataMember(Name = "configDesc", EmitDefaultValue = false)]
        public string ConfigDesc { get; set; }

        /// <summary>
        /// 配置项值
        /// </summary>
        [DataMember(Name = "configurationValue", EmitDefaultValue = false)]
        public string ConfigurationValue { get; set; }

        /// <summary>
        /// 配置项值描述
        /// </summary>
        [DataMember(Name = "configValueDesc", EmitDefaultValue = false)]
        public string ConfigValueDesc { get; set; }
    }
}
