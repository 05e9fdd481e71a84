/*
 * Holds the latest readings reported for one machine: warranty expiry, map location and its time
 * text, today's and total working hours and fuel, fuel per hour, controller model, work status and
 * its description, battery voltage, engine speed, coolant temperature, oil pressure, report time
 * text, fuel level and an id. Only the two hour figures, the fuel level and the id are numeric;
 * the other readings are strings and need parsing before any arithmetic. It forms the data part of
 * EquipmentDto and is also the payload of EquipmentRealTimeResponse.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Two keys differ from their property names: eq_LocationTimeDes fills eq_LocationTime and
    /// eq_ReportTimeDes fills eq_ReportTime, so these hold descriptive text, not timestamps.
    /// eq_FuelPercent is a nullable long described as 0 to 100 percent, yet nothing here enforces
    /// that range; a level of 0 is still written, since only null is the default of long?. Nullable
    /// members become null when their key is absent, while eq_ID, a plain int, reads as 0 and,
    /// being default, is left out on output.
    /// </summary>
    [DataContract]
    public class EquipmentRealTime
    {


        /// <summary>
        /// 保修到期
        /// </summary>
        [DataMember(Name = "eq_WarrantyDate", EmitDefaultValue = false)]
        public string eq_WarrantyDate { get; set; }

        /// <summary>
        /// 百度地图经纬度
        /// </summary>
        [DataMember(Name = "eq_Location", EmitDefaultValue = false)]
        public string eq_Location { get; set; }

        /// <summary>
        /// 定位时间描述
        /// </summary>
        [DataMember(Name = "eq_LocationTimeDes", EmitDefaultValue = false)]
        public string eq_LocationTime { get; set; }



        /// <summary>
        /// 当日发动机工作时间
        /// </summary>
        [DataMember(Name = "eq_TodayTotalWorkingHour", EmitDefaultValue = false)]
        public double? eq_TodayTotalWorkingHour { get; set; }


        /// <summary>
        /// 当日油耗
        /// </summary>
        [DataMember(Name = "eq_TodayTotalFuelConsumption", EmitDefaultValue = false)]
        public string eq_TodayTotalFuelConsumption { get; set; }

        /// <summary>
        /// 当日 L/H 
        /// </summary>
        [DataMember(Name = "eq_TodayFuelperHour", EmitDefaultValue = false)]
        public string eq_TodayFuelperHour { get; set; }


        /// <summary>
        /// 总累计发动机工作时间
        /// </summary>
        [DataMember(Name = "eq_TotalHour", EmitDefaultValue = false)]
        public double? eq_TotalHour { get; set; }


        /// <summary>
        /// 总累计油耗:
        /// </summary>
        [DataMember(Name = "eq_TotalFuel", EmitDefaultValue = false)]
        public string eq_TotalFuel { get; set; }




        /// <summary>
        /// 控制器型号
        /// </summary>
        [DataMember(Name = "eq_PLType", EmitDefaultValue = false)]
        public string eq_PLType { get; set; }



        /// <summary>
        /// 工作状态
        /// </summary>
        [DataMember(Name = "eq_Status", EmitDefaultValue = false)]
        public string eq_Status { get; set; }



        /// <summary>
        /// 工作状态描述
        /// </summary>
        [DataMember(Name = "eq_StatusDes", EmitDefaultValue = false)]
        public string eq_StatusDes { get; set; }



        /// <summary>
        /// 电池电压
        /// </summary>
        [DataMember(Name = "eq_BatteryVoltage", EmitDefaultValue = false)]
        public string eq_BatteryVoltage { get; set; }




        /// <summary>
        /// 发动机转速
        /// </summary>
        [DataMember(Name = "eq_EngineSpeed", EmitDefaultValue = false)]
        public string eq_EngineSpeed { get; set; }



        /// <summary>
        /// 发动机水温
        /// </summary>
        [DataMember(Name = "eq_EngineCoolantTemperature", EmitDefaultValue = false)]
        public string eq_EngineCoolantTemperature { get; set; }


        /// <summary>
        /// 发动机油压
        /// </summary>
        [DataMember(Name = "eq_EngineOilPressure", EmitDefaultValue = false)]
        public string eq_EngineOilPressure { get; set; }



        /// <summary>
        /// 主机上报时间描述
        /// </summary>
        [DataMember(Name = "eq_ReportTimeDes", EmitDefaultValue = false)]
        public string eq_ReportTime { get; set; }



        /// <summary>
        /// 燃油液位 0-100%
        /// </summary>
        [DataMember(Name = "eq_FuelPercent", EmitDefaultValue = false)]
        public long? eq_FuelPercent { get; set; }


        /// <summary>
        /// eq_ID
        /// </summary>
        [DataMember(Name = "eq_ID", EmitDefaultValue = false)]
        public int eq_ID { get; set; }




    }
}
