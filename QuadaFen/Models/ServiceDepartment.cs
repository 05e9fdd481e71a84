/*
 * Service department with a numeric Id, a code and a name.
 */
namespace QuadaFen.Models
{
    public class ServiceDepartment
    {
        public long Id { get; set; }
        public string DepartmentCode { get; set; }
        public string DepartmentName { get; set; }
    }
}
