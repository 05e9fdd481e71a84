/*
 * Pairs a county's string id with its name.
 */
namespace QuadaFen.Models
{
    public class County
    {
        public string Id { get; set; }

        public string CountyName { get; set; }
    }
}
