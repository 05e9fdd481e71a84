/*
 * Defines the user-info payload as a data contract with camel-case JSON names, leaving null or
 * false members out when written, and uses it as the payload type of AbstractResponse.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    [DataContract]
    public class UserInfoDto
    {
        [DataMember(Name = "isDealerCN", EmitDefaultValue = false)]
        public bool IsDealerCN { get; set; }

        [DataMember(Name = "cwsid", EmitDefaultValue = false)]
        public string CWSID { get; set; }

        [DataMember(Name = "userDisplayName", EmitDefaultValue = false)]
        public string UserDisplayName { get; set; }
    }
    class UserInfoResponse : AbstractResponse<UserInfoDto>
    {
    }
}
