/*
 * Holds fleet-wide summary figures, all as strings: total and connected equipment counts, average
 * fuel use and working hours, an attendance-rate grade and its description, a cut-off time and
 * asset-distribution data.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Two keys differ from their property names: allCount fills TotalEquipment and connectCount
    /// fills ConnectedEquipment. Because the counts and averages are strings, a caller must parse
    /// them before any arithmetic, and DataTime is text, not a DateTime.
    /// </summary>
    [DataContract]
    public class EquipmentDashboard
    {
        /// <summary>
        /// 设备总数
        /// </summary>
        [DataMember(Name = "allCount", EmitDefaultValue = false)]
        public string TotalEquipment { get; set; }

        /// <summary>
        /// 连线设备总数
        /// </summary>
        [DataMember(Name = "connectCount", EmitDefaultValue = false)]
        public string ConnectedEquipment { get; set; }

        /// <summary>
        /// 平均油耗
        /// </summary>
        [DataMember(Name = "averageFuelConsumption", EmitDefaultValue = false)]
        public string AverageFuelConsumption { get; set; }


        /// <summary>
        /// 平均工作时数
        /// </summary>
        [DataMember(Name = "averageWorkingHour", EmitDefaultValue = false)]
        public string AverageWorkingHour { get; set; }

        /// <summary>
        /// 出勤率等级描述
        /// </summary>
        [DataMember(Name = "workingRate", EmitDefaultValue = false)]
        public string WorkingRate { get; set; }

        /// <summary>
        /// 出勤率描述
        /// </summary>
        [DataMember(Name = "workingRateDec", EmitDefaultValue = false)]
        public string WorkingRateDec { get; set; }


        /// <summary>
        /// 截止时间
        /// </summary>
        [DataMember(Name = "dataTime", EmitDefaultValue = false)]
        public string DataTime { get; set; }

        /// <summary>
        /// 资产分布
        /// </summary>
        [DataMember(Name = "assetsOnMap", EmitDefaultValue = false)]
        public string AssetsOnMap { get; set; }
    }
}
