/*
 * Plain industry record pairing an Id with its name.
 */
namespace QuadaFen.Models
{
    public class Industry
    {
        public string Id { get; set; }
        public string IndustryName { get; set; }
    }
}
