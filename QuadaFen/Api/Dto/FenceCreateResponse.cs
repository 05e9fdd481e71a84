/*
 * Models a fence-creation reply: FenceCreateResponse wraps FenceCreateResponseDto in
 * AbstractResponse, holding the fence id, status and message as strings.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    class FenceCreateResponse : AbstractResponse<FenceCreateResponseDto>
    {
    }

    [DataContract]
    public class FenceCreateResponseDto
    {
        /// <summary>
        /// Read from "fence_id", not "fenceID".
        /// </summary>
        [DataMember(Name = "fence_id", EmitDefaultValue = false)]
        public string FenceID { get; set; }

        [DataMember(Name = "status", EmitDefaultValue = false)]
        public string Status { get; set; }

        [DataMember(Name = "message", EmitDefaultValue = false)]
        public string Message { get; set; }
    }
}
