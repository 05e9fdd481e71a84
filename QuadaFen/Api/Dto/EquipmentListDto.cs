/*
 * Holds a machine list with three counts (all, online and offline) plus the Equipments rows in
 * Data.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Keys onLine and offLine fill Online and Offline; zero counts are omitted when written and
    /// read back as 0.
    /// </summary>
    [DataContract]
    public class EquipmentListDto
    {
        /// <summary>
        /// 全部
        /// </summary>
        [DataMember(Name = "amount", EmitDefaultValue = false)]
        public int Amount { get; set; }

        /// <summary>
        /// 在线
        /// </summary>
        [DataMember(Name = "onLine", EmitDefaultValue = false)]
        public int Online { get; set; }

        /// <summary>
        /// 离线
        /// </summary>
        [DataMember(Name = "offLine", EmitDefaultValue = false)]
        public int Offline { get; set; }

        /// <summary>
        /// data
        /// </summary>
        [DataMember(Name = "data", EmitDefaultValue = false)]
        public List<Equipments> Data { get; set; }

    }
}
