/*
 * Bundles one machine's details, its real-time readings and its list of configuration items into a
 * single payload.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Any of the three parts is null when its key is missing, so callers check each before use.
    /// </summary>
    [DataContract]
    public class EquipmentDto
    {
        /// <summary>
        /// 设备详情
        /// </summary>
        [DataMember(Name = "machineDto", EmitDefaultValue = false)]
        public EquipmentMachineDto MachineDto { get; set; }

        /// <summary>
        /// 设备实时数据
        /// </summary>
        [DataMember(Name = "data", EmitDefaultValue = false)]
        public EquipmentRealTime Data { get; set; }

        /// <summary>
        /// 设备配置项
        /// </summary>
        [DataMember(Name = "configDto", EmitDefaultValue = false)]
        public List<ConfigDto> ConfigDto { get; set; }

    }
}
