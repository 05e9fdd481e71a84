namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Service members response.
    /// </summary>
    internal class ServiceMembersResponse : AbstractResponse<PagedServiceMemberResult>
    {
    }
}
