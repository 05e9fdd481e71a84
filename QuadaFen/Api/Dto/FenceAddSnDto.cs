using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// This class handles fence add sn dto functionality for the app.
    /// </summary>
    [DataContract]
    public class FenceAddSnDto
	{
		/// <summary>
		/// Gets or sets the Fence ID
		/// </summary>
		/// <value>The of the fence.</value>
		[DataMember(Name = "fence_id", EmitDefaultValue = false)]
		public string FenceID { get; set; }

		/// <summary>
		/// Gets or sets the Serial numbers to be added to fence
		/// </summary>
		/// <value>The serial number.</value>
		[DataMember(Name = "serialNumbers", EmitDefaultValue = false)]
		public string[] SerialNumbers { get; set; }
		
	}
}
