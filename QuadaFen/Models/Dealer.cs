/*
 * Pairs a dealer's string id with its name, both settable strings.
 */
namespace QuadaFen.Models
{
    public class Dealer
    {
        public string Id { get; set; }

        public string DealerName { get; set; }
    }
}
