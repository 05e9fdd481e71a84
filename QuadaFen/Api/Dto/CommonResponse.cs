/*
 * Internal named form of AbstractResponse whose payload type is string.
 */
namespace QuadaFen.Api.Dto
{
    internal class CommonResponse : AbstractResponse<string>
    {
    }
}
