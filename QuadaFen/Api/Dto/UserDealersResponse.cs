using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// User dealers response.
    /// </summary>
	class UserDealersResponse : AbstractResponse<UserDealersDto>
    {
    }

    /// <summary>
    /// User dealers dto.
    /// </summary>
	public class UserDealersDto
	{
		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>The status.</value>
		[DataMember(Name = "status", EmitDefaultValue = false)]
		public string Status { get; set; }

        /// <summary>
        /// Gets or sets the name of the user login.
        /// </summary>
        /// <value>The name of the user login.</value>
		public string UserLoginName { get; set; }

        /// <summary>
        /// Gets or sets the name of the user en.
        /// </summary>
        /// <value>The name of the user en.</value>
		public string UserName_EN { get; set; }

        /// <summary>
        /// Gets or sets the name of the user cn.
        /// </summary>
        /// <value>The name of the user cn.</value>
		public string UserName_CN { get; set; }

        /// <summary>
        /// Gets or sets the cws identifier.
        /// </summary>
        /// <value>The cws identifier.</value>
		public string CWSID { get; set; }

        /// <summary>
        /// Gets or sets the main dealer.
        /// </summary>
        /// <value>The main dealer.</value>
		[DataMember(Name = "mainDealer", EmitDefaultValue = false)]
		public DealerDto MainDealer { get; set; }

        /// <summary>
        /// Gets or sets the dealers.
        /// </summary>
        /// <value>The dealers.</value>
		public IList<DealerDto> Dealers { get; set; }

        /// <summary>
        /// Gets or sets the mobile.
        /// </summary>
        /// <value>The mobile.</value>
		public string Mobile { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
		public string Email { get; set; }

		/// <summary>
		/// Gets or sets the permissions.
		/// </summary>
		/// <value>The permissions.</value>
		[DataMember(Name = "permissions", EmitDefaultValue = false)]
		public String[] Permissions { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:QuadaFen.Api.Dto.UserDealersDto"/> has logged app.
		/// </summary>
		/// <value><c>true</c> if have logged app; otherwise, <c>false</c>.</value>
		[DataMember(Name = "haveLoggedApp", EmitDefaultValue = false)]
		public bool HaveLoggedApp { get; set; }

	}
}
