/*
 * Sends a serial number; EmitDefaultValue true writes the serialNumber key even when it is null.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    [DataContract]
    public class EquipmentRealTimeSearchDto
    {
        /// <summary>
        /// 设备序列号
        /// </summary>
        [DataMember(Name = "serialNumber", EmitDefaultValue = true)]
        public string serialNumber { get; set; }

    }
}
