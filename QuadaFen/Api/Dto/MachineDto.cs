using System;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Machine Dto.
    /// </summary>
    [DataContract]
    public class MachineDto
	{
		/// <summary>
		/// Gets or sets the warranty reg no.
		/// </summary>
		/// <value>The warranty reg no.</value>
		[DataMember(Name = "warrantyRegNo", EmitDefaultValue = false)]
        public string WarrantyRegNo { get; set; }

		/// <summary>
		/// Gets or sets the machine model.
		/// </summary>
		/// <value>The machine model.</value>
		[DataMember(Name = "machineModel", EmitDefaultValue = false)]
        public string MachineModel { get; set; }

		/// <summary>
		/// Gets or sets the machine no.
		/// </summary>
		/// <value>The machine no.</value>
		[DataMember(Name = "machineNo", EmitDefaultValue = false)]
        public string MachineNo { get; set; }

		/// <summary>
		/// Gets or sets the purchasing date.
		/// </summary>
		/// <value>The purchasing date.</value>
		[DataMember(Name = "purchasingDate", EmitDefaultValue = false)]
        public DateTime? PurchasingDate { get; set; }

		/// <summary>
		/// Gets or sets the invoice date.
		/// </summary>
		/// <value>The invoice date.</value>
		[DataMember(Name = "invoiceDate", EmitDefaultValue = false)]
        public DateTime? InvoiceDate { get; set; }

		/// <summary>
		/// Gets or sets the front frame no.
		/// </summary>
		/// <value>The front frame no.</value>
		[DataMember(Name = "frontFrameNo", EmitDefaultValue = false)]
        public string FrontFrameNo { get; set; }

		/// <summary>
		/// Gets or sets the engine no.
		/// </summary>
		/// <value>The engine no.</value>
		[DataMember(Name = "engineNo", EmitDefaultValue = false)]
        public string EngineNo { get; set; }

		/// <summary>
		/// Gets or sets the engine supplier.
		/// </summary>
		/// <value>The engine supplier.</value>
		[DataMember(Name = "engineSupplier", EmitDefaultValue = false)]
        public string EngineSupplier { get; set; }

		/// <summary>
		/// Gets or sets the car returned.
		/// </summary>
		/// <value>The car returned.</value>
		[DataMember(Name = "carReturned", EmitDefaultValue = false)]
        public bool CarReturned { get; set; }

		/// <summary>
		/// Gets or sets the returned date.
		/// </summary>
		/// <value>The returned date.</value>
		[DataMember(Name = "returnedDate", EmitDefaultValue = false)]
        public DateTime? ReturnedDate { get; set; }
	}
}
