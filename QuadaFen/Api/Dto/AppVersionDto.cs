using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// 获取最新版本返回结果
    /// </summary>
    [DataContract]
    public class AppVersionDto
    {
        /// <summary>
        /// 返回码
        /// </summary> 
        [DataMember(Name = "code", EmitDefaultValue = false)]
        public string Code { get; set; }

        /// <summary>
        /// 返回消息
        /// </summary>
        [DataMember(Name = "message", EmitDefaultValue = false)]
        public string Message { get; set; }

        /// <summary>
        /// 版本信息
        /// </summary>
        [DataMember(Name = "result", EmitDefaultValue = false)]
        public AppVersionResult Result { get; set; }
    }
}
