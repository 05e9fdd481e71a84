/*
 * Named service type with an integer Id.
 */
namespace QuadaFen.Models
{
    public class ServiceType
    {
        public string Name { get; set; }
        public int Id { get; set; }
    }
}
