using System.Runtime.Serialization;
using QuadaFen.Models;
using System.Collections.Generic;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// The payload is a bare array of fence items. It is not wrapped in FenceListDto, so no total
    /// amount comes back with it. Because FenceListDto has [DataContract] but its members have no
    /// [DataMember], neither serializer reads or writes its Amount or Data. Any paging count must
    /// come from elsewhere, or from the array length. Each item may carry its own SnList. That list
    /// is null, not empty, when "snList" is missing from the reply, so callers should check it
    /// before iterating.
    /// </summary>
    class FenceListResponse : AbstractResponse<FenceListItemDto[]>
    {
    }

    /// <summary>
    /// Fence list dto.
    /// </summary>
    [DataContract]
    public class FenceListDto
    {
        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <value>The amount.</value>
        public int Amount { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public FenceListItemDto[] Data { get; set; }
    }

    /// <summary>
    /// Fence list item dto.
    /// </summary>
    [DataContract]
    public class FenceListItemDto
    {
        /// <summary>
        /// Gets or sets the fence I.
        /// </summary>
        /// <value>The fence I.</value>
        [DataMember(Name = "fenceID", EmitDefaultValue = false)]
        public string FenceID { get; set; }

        /// <summary>
        /// Gets or sets the name of the fence.
        /// </summary>
        /// <value>The name of the fence.</value>
        [DataMember(Name = "fenceName", EmitDefaultValue = false)]
        public string FenceName { get; set; }

        /// <summary>
        /// Gets or sets the fence status.
        /// </summary>
        /// <value>The fence status.</value>
        [DataMember(Name = "fenceStatus", EmitDefaultValue = false)]
        public string FenceStatus { get; set; }

        /// <summary>
        /// Gets or sets the numberofequipment.
        /// </summary>
        /// <value>The numberofequipment.</value>
        [DataMember(Name = "snCount", EmitDefaultValue = false)]
        public string Numberofequipment { get; set; }


        /// <summary>
        /// Gets or sets the lat & long.
        /// </summary>
        /// <value>The latitude & longitude.</value>
        [DataMember(Name = "latLon", EmitDefaultValue = false)]
        public string LatLon { get; set; }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>The radius.</value>
        [DataMember(Name = "radius", EmitDefaultValue = false)]
        public string Radius { get; set; }

        /// <summary>
        /// Gets or sets the in rule.
        /// </summary>
        /// <value>The in rule.</value>
        [DataMember(Name = "inRule", EmitDefaultValue = false)]
        public string InRule { get; set; }

        /// <summary>
        /// Gets or sets the out rule.
        /// </summary>
        /// <value>The out rule.</value>
        [DataMember(Name = "outRule", EmitDefaultValue = false)]
        public string OutRule { get; set; }

        /// <summary>
        /// Gets or sets the sn list.
        /// </summary>
        /// <value>The sn list.</value>
        [DataMember(Name = "snList", EmitDefaultValue = false)]
        public List<FenceSnDto> SnList { get; set; }

    }
}
