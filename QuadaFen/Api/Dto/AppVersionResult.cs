/*
 * Carries the app type, version number and app URL, each mapped to a camelCase key and left out of
 * written output when null.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    [DataContract]
    public class AppVersionResult
    {
        [DataMember(Name = "appType", EmitDefaultValue = false)]
        public string AppType { get; set; }

        [DataMember(Name = "versionNo", EmitDefaultValue = false)]
        public string VersionNo { get; set; }

        [DataMember(Name = "appUrl", EmitDefaultValue = false)]
        public string AppUrl { get; set; }
    }
}
