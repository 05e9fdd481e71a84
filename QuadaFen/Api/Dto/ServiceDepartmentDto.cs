using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Service department dto.
    /// </summary>
    [DataContract]
    public class ServiceDepartmentDto
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the department code.
        /// </summary>
        /// <value>The department code.</value>
        [DataMember(Name = "departmentCode", EmitDefaultValue = false)]
        public string DepartmentCode { get; set; }

        /// <summary>
        /// Gets or sets the name of the department  cn.
        /// </summary>
        /// <value>The name of the department  cn.</value>
        [DataMember(Name = "departmentName_CN", EmitDefaultValue = false)]
        public string DepartmentName_CN { get; set; }

        /// <summary>
        /// Gets or sets the name of the department  en.
        /// </summary>
        /// <value>The name of the department  en.</value>
        [DataMember(Name = "departmentName_EN", EmitDefaultValue = false)]
        public string DepartmentName_EN { get; set; }
    }

    /// <summary>
    /// Service department response.
    /// </summary>
    internal class ServiceDepartmentResponse : AbstractResponse<List<ServiceDepartmentDto>>
    {
    }

    /// <summary>
    /// Service department string list response.
    /// </summary>
    internal class ServiceDepartmentStringListResponse : AbstractResponse<List<string>>
    {

    }
}
