namespace QuadaFen.Models
{
    /// <summary>
    /// Each record pairs a configuration item and its value, each with its own description.
    /// </summary>
    public class EquipmentConfiguration
    {
        /// <summary>
        /// 配置项目
        /// </summary>
        public string Configuration { get; set; }

        /// <summary>
        /// 配置项目描述
        /// </summary>
        public string ConfigDesc { get; set; }

        /// <summary>
        /// 配置
        /// </summary>
        public string ConfigurationValue { get; set; }

        /// <summary>
        /// 配置描述
        /// </summary>
        public string ConfigValueDesc { get; set; }
    }
}
