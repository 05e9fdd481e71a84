/*
 * One service member; DepartmentId is nullable, so a member may have no department id.
 */
namespace QuadaFen.Models
{
    public class ServiceMember
    {
        public string CWSID { get; set; }
        public string Display { get; set; }

        public string Name { get; set; }

        public string Department { get; set; }
        public long? DepartmentId { get; set; }
    }
}
