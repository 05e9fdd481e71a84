/*
 * Holds one end customer's code, name, location, contacts and warranty registration number, with
 * every field a settable string.
 */
namespace QuadaFen.Models
{
    public class CustomerInfo
    {
        public string EndCustomerCode { get; set; }
        public string EndCustomerName { get; set; }
        public string Country { get; set; }
        public string Province { get; set; }
        public string CustomerAddress { get; set; }
        public string DistanceLevel { get; set; }
        public string Postcode { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// The owner has two separate number fields, Tel and Phone, and the alternative contact has
        /// its own number.
        /// </summary>
        public string OwnerTel { get; set; }
        public string OwnerPhone { get; set; }
        public string AlternativeContact { get; set; }
        public string AlternativeContactTel { get; set; }

        public string CustomerEmail { get; set; }
        public string WarrantyRegistrationNo { get; set; }
    }
}
