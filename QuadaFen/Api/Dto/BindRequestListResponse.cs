/*
 * Internal named form of AbstractResponse over BindRequestListDto; adds no members.
 */
namespace QuadaFen.Api.Dto
{
    internal class BindRequestListResponse : AbstractResponse<BindRequestListDto>
    {
    }
}
