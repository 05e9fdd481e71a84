/*
 * Plain county record pairing an Id with its display name.
 */
namespace QuadaFen.Models
{
    public class Counties
    {
        public string Id { get; set; }
        public string CountiesName { get; set; }
    }
}
