/*
 * Internal named form of AbstractResponse over AppVersionDto, adding no members.
 */
namespace QuadaFen.Api.Dto
{
    internal class AppVersionResponse : AbstractResponse<AppVersionDto>
    {
    }
}
