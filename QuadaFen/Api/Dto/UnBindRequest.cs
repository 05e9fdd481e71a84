using System.Runtime.Serialization;
	
namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Un bind request.
    /// </summary>
	[DataContract]
    public class UnBindRequest
    {
		/// <summary>
		/// Gets or sets the serial number.
		/// </summary>
		/// <value>The serial number.</value>
		[DataMember (Name = "serialNumber", EmitDefaultValue = false)]
        public string SerialNumber { get; set; } 
    }
	
}
