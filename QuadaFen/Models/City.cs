/*
 * Plain city record pairing an Id with its display name.
 */
namespace QuadaFen.Models
{
    public class City
    {
        public string Id { get; set; }
        public string CityName { get; set; }
    }
}
