namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Seg dto.
    /// </summary>
	public class SegDto
	{
		/// <summary>
		/// Gets or sets the source segment no.
		/// </summary>
		/// <value>The source segment no.</value>
		public string SourceSegNo { get; set; }

		/// <summary>
		/// Gets or sets the destination segment no.
		/// </summary>
		/// <value>The destination segment no.</value>
		public string DestinationSegNo { get; set; }

      	
	}
}
