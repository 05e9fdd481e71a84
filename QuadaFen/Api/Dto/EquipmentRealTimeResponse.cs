/*
 * Internal named form of AbstractResponse over EquipmentRealTime; it adds no members.
 */
namespace QuadaFen.Api.Dto
{
    internal class EquipmentRealTimeResponse : AbstractResponse<EquipmentRealTime>
    {
    }
}
