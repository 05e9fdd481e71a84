/*
 * Pairs a serial number with a fault count; the key serialNumberCount fills FaultTimes, and a zero
 * count is omitted when written.
 */
using System.Runtime.Serialization;


namespace QuadaFen.Api.Dto
{
    [DataContract]
    public class FaultAlerts
    {
        /// <summary>
        /// 设备序列号
        /// </summary>
        [DataMember(Name = "serialNumber", EmitDefaultValue = false)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// 设备序列号计数
        /// </summary>
        [DataMember(Name = "serialNumberCount", EmitDefaultValue = false)]
        public int FaultTimes { get; set; }

    }
}
