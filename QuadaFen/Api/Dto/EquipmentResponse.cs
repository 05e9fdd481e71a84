/*
 * Internal named form of AbstractResponse over EquipmentDto, adding no members.
 */
namespace QuadaFen.Api.Dto
{
    internal class EquipmentResponse : AbstractResponse<EquipmentDto>
    {
    }
}
