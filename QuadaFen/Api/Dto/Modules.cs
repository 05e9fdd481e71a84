using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Modules.
    /// </summary>
    [DataContract]
    public class Modules
    {
        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>The name of the display.</value>
        [DataMember(Name = "displayName", EmitDefaultValue = false)]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the modelname c.
        /// </summary>
        /// <value>The modelname c.</value>
        [DataMember(Name = "modelname_CN", EmitDefaultValue = false)]
        public string Modelname_CN { get; set; }

        /// <summary>
        /// Gets or sets the modelname e.
        /// </summary>
        /// <value>The modelname e.</value>
        [DataMember(Name = "modelname_EN", EmitDefaultValue = false)]
        public string Modelname_EN { get; set; }

        /// <summary>
        /// Gets or sets the function code.
        /// </summary>
        /// <value>The function code.</value>
        [DataMember(Name = "functionCode", EmitDefaultValue = false)]
        public string FunctionCode { get; set; }

        /// <summary>
        /// Gets or sets the index of the display.
        /// </summary>
        /// <value>The index of the display.</value>
        [DataMember(Name = "displayIndex", EmitDefaultValue = false)]
        public int DisplayIndex { get; set; }

        /// <summary>
        /// Gets or sets the image identifier.
        /// </summary>
        /// <value>The image identifier.</value>
        [DataMember(Name = "imageId", EmitDefaultValue = false)]
        public long? ImageId { get; set; }
    }
}
