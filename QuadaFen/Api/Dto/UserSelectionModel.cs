/*
 * Data contract for one selectable user entry holding a login name, a user description and a
 * dealer description, with null strings omitted from serialized output.
 */
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    [DataContract]
    public class UserSelectionModel
    {
        [DataMember(Name = "userLoginName", EmitDefaultValue = false)]
        public string UserLoginName { get; set; }
        [DataMember(Name = "userDescription", EmitDefaultValue = false)]
        public string UserDescription { get; set; }
        [DataMember(Name = "dealerDescription", EmitDefaultValue = false)]
        public string DealerDescription { get; set; }
    }
}
