using System;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Service member dto.
    /// </summary>
	public class ServiceMemberDto
	{
        /// <summary>
        /// Gets or sets the cws identifier.
        /// </summary>
        /// <value>The cws identifier.</value>
         public string CWSID { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
         public string Name { get; set; }
        /// <summary>
        /// Gets or sets the personnel category.
        /// </summary>
        /// <value>The personnel category.</value>
         public string PersonnelCategory { get; set; }
        /// <summary>
        /// Gets or sets the level of the service.
        /// </summary>
        /// <value>The level of the service.</value>
		public string ServiceLevel { get; set; }
        /// <summary>
        /// Gets or sets the contact.
        /// </summary>
        /// <value>The contact.</value>
         public string Contact { get; set; }
        /// <summary>
        /// Gets or sets the on job.
        /// </summary>
        /// <value>The on job.</value>
		public string OnJob { get; set; }
        /// <summary>
        /// Gets or sets the onboarding date.
        /// </summary>
        /// <value>The onboarding date.</value>
		public DateTime? OnboardingDate { get; set; }
        /// <summary>
        /// Gets or sets the certification received time.
        /// </summary>
        /// <value>The certification received time.</value>
		public DateTime? CertificationReceivedTime { get; set; }
        /// <summary>
        /// Gets or sets the level effect date.
        /// </summary>
        /// <value>The level effect date.</value>
		public DateTime? LevelEffectDate { get; set; }
        /// <summary>
        /// Gets or sets the department.
        /// </summary>
        /// <value>The department.</value>
		public Int64 Department { get; set; }
        /// <summary>
        /// Gets or sets the operatable department.
        /// </summary>
        /// <value>The operatable department.</value>
         public string OperatableDepartment { get; set; }
        /// <summary>
        /// Gets or sets the last modify date.
        /// </summary>
        /// <value>The last modify date.</value>
		public DateTime? LastModifyDate { get; set; }
        /// <summary>
        /// Gets or sets the last modify by user.
        /// </summary>
        /// <value>The last modify by user.</value>
		public string LastModifyByUser { get; set; }
        /// <summary>
        /// Gets or sets the last modify name of the by user.
        /// </summary>
        /// <value>The last modify name of the by user.</value>
		public string LastModifyByUserName { get; set; }
        /// <summary>
        /// Gets or sets the remark.
        /// </summary>
        /// <value>The remark.</value>
		public string Remark { get; set; }

        /// <summary>
        /// Gets or sets the md service department dto.
        /// </summary>
        /// <value>The md service department dto.</value>
		public ServiceDepartmentDto MD_ServiceDepartmentDto { get; set; }
	}
}
