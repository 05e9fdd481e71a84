/*
 * Internal named form of AbstractResponse over EquipmentDashboard, with no members.
 */
namespace QuadaFen.Api.Dto
{
    internal class EquipmentDashboardResponse : AbstractResponse<EquipmentDashboard>
    {
    }
}
