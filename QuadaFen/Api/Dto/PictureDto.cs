using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Picture dto.
    /// </summary>
	public class PictureDto
    {
        /// <summary>
        /// Gets or sets the order seg no.
        /// </summary>
        /// <value>The order seg no.</value>
         [DataMember(Name = "orderSegNo", EmitDefaultValue = false)]
		public string OrderSegNo { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
         [DataMember(Name = "name", EmitDefaultValue = false)]
		 public string Name { get; set; }

         /// <summary>
         /// Gets or sets the type.
         /// </summary>
         /// <value>The type.</value>
         [DataMember(Name = "type", EmitDefaultValue = false)]
         public string Type { get; set; }

         /// <summary>
         /// Gets or sets the path.
         /// </summary>
         /// <value>The path.</value>
         [DataMember(Name = "path", EmitDefaultValue = false)]
		 public string Path { get; set; }
	}

    /// <summary>
    /// Pictures response.
    /// </summary>
	class PicturesResponse:AbstractResponse<List<PictureDto>>
	{
		
	}
}
