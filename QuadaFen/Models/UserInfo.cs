/*
 * Profile of one user account as a flat record: login and display names, contact details, account
 * state and address.
 */
using System;

namespace QuadaFen.Models
{
    public class UserInfo
    {
        /// <summary>
        /// Login Name
        /// </summary>
        public string UserLoginName { get; set; }
        
        /// <summary>
        /// User Name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Customer Belonged
        /// </summary>
        public string CustomerBelonged { get; set; }
        
        /// <summary>
        /// Email and Mobile get no format check here.
        /// </summary>
        public string Email { get; set; }
        
        public string Mobile { get; set; }
        
        /// <summary>
        /// User Type
        /// </summary>
        public string UserType { get; set; }
        
        /// <summary>
        /// LockOuttime is a string while the other times are DateTime?, so it needs parsing before
        /// any comparison.
        /// </summary>
        public string LockOuttime { get; set; }
        public string UsernameSuffix { get; set; }
        public string LegalRepresentative { get; set; }
        public DateTime? LastLoginDate { get; set; }
        /// <summary>
        /// These nullable flags and counters let a missing value stay null instead of reading as
        /// false or zero.
        /// </summary>
        public bool? NeedChangPassword { get; set; }
        public int? LoginErrorCount { get; set; }
        public long? AddressListID { get; set; }
        /// <summary>
        /// Address parts come in ID and name pairs for Nation, Privince, City and Country. The name
        /// fields are not looked up from the IDs here.
        /// </summary>
        public string NationID { get; set; }
        public string NationName { get; set; }
        public string PrivinceID { get; set; }
        public string PrivinceName { get; set; }
        public string CityID { get; set; }
        public string CityName { get; set; }
        public string CountryID { get; set; }
        public string CountryName { get; set; }
        public string AddressLine { get; set; }
        public bool? IsVisitor { get; set; }
        public string FreezingOperator { get; set; }
        public DateTime? FreezingTime { get; set; }

        /// <summary>
        /// CWS ID
        /// </summary>
        public string CWSID { get; set; }
    }

}
