using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// 获取最新的app版本请求参数
    /// </summary>
    [DataContract]
    public class AppVersionRequest
    {
        /// <summary>
        /// app类型
        /// </summary>
        [DataMember(Name = "appType", EmitDefaultValue = false)]
        public string AppType { get; set; }

        
    }
}
