/*
 * Plain equipment model record pairing an Id with its name.
 */
namespace QuadaFen.Models
{
    public class EquipmentModel
    {
        public string Id { get; set; }
        public string EquipmentModelName { get; set; }
    }
}
