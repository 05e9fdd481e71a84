using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// User first login dto.
    /// </summary>
    [DataContract]
    public class UserFirstLoginDto
    {
        /// <summary>
        /// Gets or sets the job title.
        /// </summary>
        /// <value>The job title.</value>
        [DataMember(Name = "jobTitle", EmitDefaultValue = false)]
        public string JobTitle { get; set; }

        /// <summary>
        /// Gets or sets the operatable department.
        /// </summary>
        /// <value>The operatable department.</value>
        [DataMember(Name = "operatableDepartment", EmitDefaultValue = false)]
        public string OperatableDepartment { get; set; }

        /// <summary>
        /// Gets or sets the department.
        /// </summary>
        /// <value>The department.</value>
        [DataMember(Name = "department", EmitDefaultValue = false)]
        public string Department { get; set; }

        /// <summary>
        /// Gets or sets the nation code.
        /// </summary>
        /// <value>The nation code.</value>
        [DataMember(Name = "nationCode", EmitDefaultValue = false)]
        public string NationCode { get; set; }

        /// <summary>
        /// Gets or sets the province identifier.
        /// </summary>
        /// <value>The province identifier.</value>
        [DataMember(Name = "provinceId", EmitDefaultValue = false)]
        public string ProvinceId { get; set; }

        /// <summary>
        /// Gets or sets the city identifier.
        /// </summary>
        /// <value>The city identifier.</value>
        [DataMember(Name = "cityId", EmitDefaultValue = false)]
        public string CityId { get; set; }

        /// <summary>
        /// Gets or sets the county identifier.
        /// </summary>
        /// <value>The county identifier.</value>
        [DataMember(Name = "countyId", EmitDefaultValue = false)]
        public string CountyId { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        [DataMember(Name = "email", EmitDefaultValue = false)]
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the mobile.
        /// </summary>
        /// <value>The mobile.</value>
        [DataMember(Name = "mobile", EmitDefaultValue = false)]
        public string Mobile { get; set; }

        /// <summary>
        /// Gets or sets the detail address.
        /// </summary>
        /// <value>The detail address.</value>
        [DataMember(Name = "detailAddress", EmitDefaultValue = false)]
        public string DetailAddress { get; set; }

        /// <summary>
        /// Gets or sets the customer belonged.
        /// </summary>
        /// <value>The customer belonged.</value>
        [DataMember(Name = "customerBelonged", EmitDefaultValue = false)]
        public string CustomerBelonged { get; set; }

        /// <summary>
        /// Gets or sets the name of the nation.
        /// </summary>
        /// <value>The name of the nation.</value>
        [DataMember(Name = "nationName", EmitDefaultValue = false)]
        public string NationName { get; set; }

        /// <summary>
        /// Gets or sets the name of the province.
        /// </summary>
        /// <value>The name of the province.</value>
        [DataMember(Name = "provinceName", EmitDefaultValue = false)]
        public string ProvinceName { get; set; }

        /// <summary>
        /// Gets or sets the cityname.
        /// </summary>
        /// <value>The cityname.</value>
        [DataMember(Name = "cityname", EmitDefaultValue = false)]
        public string Cityname { get; set; }

        /// <summary>
        /// Gets or sets the name of the county.
        /// </summary>
        /// <value>The name of the county.</value>
        [DataMember(Name = "countyName", EmitDefaultValue = false)]
        public string CountyName { get; set; }
    }

    /// <summary>
    /// User first login response.
    /// </summary>
    class UserFirstLoginResponse : AbstractResponse<UserFirstLoginDto>
    {

    }
}
