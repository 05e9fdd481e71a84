/*
 * Internal named form of AbstractResponse over EquipmentListDto, with no members.
 */
namespace QuadaFen.Api.Dto
{
    internal class EquipmentListResponse : AbstractResponse<EquipmentListDto>
    {
    }
}
