/*
 * Plain province record pairing an Id with its name.
 */
namespace QuadaFen.Models
{
    public class Province
    {
        public string Id { get; set; }
        public string ProvinceName { get; set; }
    }
}
