/*
 * Pairs an equipment category's string id with its name.
 */
namespace QuadaFen.Models
{
    public class EquipmentCategory
    {
        public string Id { get; set; }

        public string CategoryName { get; set; }
    }
}
