/*
 * Plain nation record pairing an Id with its name.
 */
namespace QuadaFen.Models
{
    public class Nation
    {
        public string Id { get; set; }
        public string NationName { get; set; }
    }
}
