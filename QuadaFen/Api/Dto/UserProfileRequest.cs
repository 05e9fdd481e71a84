/*
 * Defines the user-profile payload as a data contract that holds tokens with their expirations,
 * contact details and a user type alongside many boolean permission flags, and uses it as the
 * payload of AbstractResponse. Each property maps to a camel-case JSON member name. Because
 * EmitDefaultValue is false, null strings, zero numbers and false flags are left out when
 * serializing. Members absent from incoming data keep those same defaults, so a missing flag reads
 * as false and a missing expiration as 0.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    [DataContract]
    public class UserProfile
    {
        [DataMember(Name = "cwsid", EmitDefaultValue = false)]
        public string CWSID { get; set; }

        [DataMember(Name = "email", EmitDefaultValue = false)]
        public string Email { get; set; }

        [DataMember(Name = "phoneNumber", EmitDefaultValue = false)]
        public string PhoneNumber { get; set; }

        [DataMember(Name = "redirectURL", EmitDefaultValue = false)]
        public string RedirectURL { get; set; }

        /// <summary>
        /// The refresh-token expiration is a long while the token expiration below is an int, so a
        /// value above 2,147,483,647 fits here but would overflow there.
        /// </summary>
        [DataMember(Name = "refreshTokenExpiration", EmitDefaultValue = false)]
        public long RefreshTokenExpiration { get; set; }

        [DataMember(Name = "token", EmitDefaultValue = false)]
        public string Token { get; set; }

        [DataMember(Name = "refreshToken", EmitDefaultValue = false)]
        public string RefreshToken { get; set; }

        [DataMember(Name = "tokenExpiration", EmitDefaultValue = false)]
        public int TokenExpiration { get; set; }

        [DataMember(Name = "userLoginName", EmitDefaultValue = false)]
        public string UserLoginName { get; set; }

        [DataMember(Name = "userType", EmitDefaultValue = false)]
        public string UserType { get; set; }

        /// <summary>
        /// False is the default, so a denied permission is never written out; a reader of the
        /// serialized form sees either true or no member at all.
        /// </summary>
        [DataMember(Name = "equipmentBind", EmitDefaultValue = false)]
        public bool EquipmentBind { get; set; }

        /// <summary>
        /// Despite the list-like name, this member is a single boolean flag.
        /// </summary>
        [DataMember(Name = "equipmentBindRequestList", EmitDefaultValue = false)]
        public bool EquipmentBindRequestList { get; set; }

        [DataMember(Name = "equipmentEdit", EmitDefaultValue = false)]
        public bool EquipmentEdit { get; set; }

        [DataMember(Name = "equipmentManage", EmitDefaultValue = false)]
        public bool EquipmentManage { get; set; }

        [DataMember(Name = "equipmentUnbind", EmitDefaultValue = false)]
        public bool EquipmentUnbind { get; set; }

        [DataMember(Name = "isCNUser", EmitDefaultValue = false)]
        public bool IsCNUser { get; set; }

        [DataMember(Name = "menuEBook", EmitDefaultValue = false)]
        public bool MenuEBook { get; set; }

        [DataMember(Name = "menuMachineEBook", EmitDefaultValue = false)]
        public bool MenuMachineEBook { get; set; }

        [DataMember(Name = "menuServiceManual", EmitDefaultValue = false)]
        public bool MenuServiceManual { get; set; }

        [DataMember(Name = "menuServiceManualSearch", EmitDefaultValue = false)]
        public bool MenuServiceManualSearch { get; set; }

        [DataMember(Name = "warrantyCardManagement", EmitDefaultValue = false)]
        public bool WarrantyCardManagement { get; set; }

        [DataMember(Name = "workOrderAssign", EmitDefaultValue = false)]
        public bool WorkOrderAssign { get; set; }

        [DataMember(Name = "workOrderCreate", EmitDefaultValue = false)]
        public bool WorkOrderCreate { get; set; }

        [DataMember(Name = "workOrderExecute", EmitDefaultValue = false)]
        public bool WorkOrderExecute { get; set; }

        [DataMember(Name = "workOrderView", EmitDefaultValue = false)]
        public bool WorkOrderView { get; set; }

        [DataMember(Name = "ebookPDFDownLoad", EmitDefaultValue = false)]
        public bool EbookPDFDownLoad { get; set; }
    }
    /// <summary>
    /// Supplies UserProfile as the generic payload of AbstractResponse and adds no members of its
    /// own.
    /// </summary>
    class UserProfileResponse : AbstractResponse<UserProfile>
    {
    }
}
