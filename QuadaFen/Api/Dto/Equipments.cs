/*
 * Describes one row of a machine list: whether it is new, a fault indicator, serial number, model,
 * name, equipment type, dealer, online status, total hours, location and location time.
 */
using System;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// IsFault is a string, not a bool, so its value arrives as text; New is a bool keyed new, and
    /// because EmitDefaultValue is false a New of false is never written. TotalHours and
    /// LocationTime are nullable and read as null when their keys are missing. EquipmentListDto
    /// carries a list of these in Data.
    /// </summary>
    [DataContract]
    public class Equipments
    {
        /// <summary>
        /// 是否是新设备
        /// </summary>
        [DataMember(Name = "new", EmitDefaultValue = false)]
        public bool New { get; set; }

        /// <summary>
        /// 是否故障
        /// </summary>
        [DataMember(Name = "isFault", EmitDefaultValue = false)]
        public string IsFault { get; set; }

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
        /// 名称
        /// </summary>
        [DataMember(Name = "nameNote", EmitDefaultValue = false)]
        public string NameNote { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [DataMember(Name = "equipmentType", EmitDefaultValue = false)]
        public string EquipmentType { get; set; }

        /// <summary>
        /// 经销商
        /// </summary>
        [DataMember(Name = "dealer", EmitDefaultValue = false)]
        public string Dealer { get; set; }

        /// <summary>
        /// 在线状态
        /// </summary>
        [DataMember(Name = "status", EmitDefaultValue = false)]
        public string Status { get; set; }

        /// <summary>
        /// 总工作时间
        /// </summary>
        [DataMember(Name = "totalHours", EmitDefaultValue = false)]
        public double? TotalHours { get; set; }

        /// <summary>
        /// 位置信息
        /// </summary>
        [DataMember(Name = "location", EmitDefaultValue = false)]
        public string Location { get; set; }

        /// <summary>
        /// 定位时间
        /// </summary>
        [DataMember(Name = "locationTime", EmitDefaultValue = false)]
        public DateTime? LocationTime { get; set; }

    }
}
