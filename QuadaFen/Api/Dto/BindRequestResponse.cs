/*
 * Internal named form of AbstractResponse over BindRequestDto, adding nothing.
 */
namespace QuadaFen.Api.Dto
{
    internal class BindRequestResponse : AbstractResponse<BindRequestDto>
    {
    }
}
