using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// This class handles fence eq list request functionality for the app.
    /// </summary>
    [DataContract]
    public class FenceEqListRequest
	{
        /// <summary>
        /// Gets or sets the contains.
        /// </summary>
        /// <value>The contains.</value>
        [DataMember(Name = "contains", EmitDefaultValue = false)]
		public string Contains { get; set; }

		/// <summary>
		/// Gets or sets the serial numbers.
		/// </summary>
		/// <value>The serial numbers.</value>
		[DataMember(Name = "serialNumbers", EmitDefaultValue = false)]
		public string SerialNumbers { get; set; }

		/// <summary>
		/// Gets or sets the model numbers.
		/// </summary>
		/// <value>The models.</value>
		[DataMember(Name = "model", EmitDefaultValue = false)]
	    public List<string> Model { get; set; }

        /// <summary>
        /// Gets or sets the types of the eqpts.
        /// </summary>
        /// <value>The type of the eqpt.</value>
        [DataMember(Name = "eqptType", EmitDefaultValue = false)]
	    public List<string> EqptType { get; set; }
    }
}
