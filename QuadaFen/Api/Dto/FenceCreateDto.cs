/*
 * Holds a fence's fields for serialization; every member is a string, so radius, coordinates and
 * creation time travel as text, and a null member is left out of the output.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Fence create dto
    /// </summary>
    [DataContract]
    public class FenceCreateDto
    {
        /// <summary>
        /// Keyed "fenceID", whereas FenceCreateResponseDto reads its id from "fence_id".
        /// </summary>
        [DataMember(Name = "fenceID", EmitDefaultValue = false)]
        public string FenceID { get; set; }

        [DataMember(Name = "fenceName", EmitDefaultValue = false)]
        public string FenceName { get; set; }

        [DataMember(Name = "fenceType", EmitDefaultValue = false)]
        public string FenceType { get; set; }

        [DataMember(Name = "fenceStatus", EmitDefaultValue = false)]
        public string FenceStatus { get; set; }

        [DataMember(Name = "inRule", EmitDefaultValue = false)]
        public string InRule { get; set; }

        [DataMember(Name = "outRule", EmitDefaultValue = false)]
        public string OutRule { get; set; }

        [DataMember(Name = "createTime", EmitDefaultValue = false)]
        public string CreateTime { get; set; }

        /// <summary>
        /// Latitude and longitude share this one string rather than two numeric fields.
        /// </summary>
        [DataMember(Name = "latLon", EmitDefaultValue = false)]
        public string LatLon { get; set; }

        [DataMember(Name = "radius", EmitDefaultValue = false)]
        public string Radius { get; set; } 


    }
}
