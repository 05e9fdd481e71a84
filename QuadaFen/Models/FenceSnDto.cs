/*
 * Describes one serial number's status, equipment type and coordinates. Each member carries a
 * DataMember wire name and EmitDefaultValue set to false, so serializers that honour these
 * attributes leave out members that are null.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Models
{
    public class FenceSnDto
    {
        [DataMember(Name = "serialNumber", EmitDefaultValue = false)]
        public string SerialNumber { get; set; }

        [DataMember(Name = "snStatus", EmitDefaultValue = false)]
        public string Status { get; set; }

        [DataMember(Name = "eqptType", EmitDefaultValue = false)]
        public string EqptType { get; set; }


        /// <summary>
        /// Coordinates are kept as strings, so they must be parsed before any numeric check or
        /// calculation.
        /// </summary>
        [DataMember(Name = "longitude", EmitDefaultValue = false)]
        public string Longitude { get; set; }

        [DataMember(Name = "latitude", EmitDefaultValue = false)]
        public string Latitude { get; set; }
    }
}
