/*
 * One machine's serial number, status and type, with longitude and latitude as separate strings.
 */
namespace QuadaFen.Models
{
    public class FenceSn
    {
        public string SerialNumber { get; set; }
        public string Status { get; set; }

        public string EqptType { get; set; }

        public string Longitude { get; set; }

        public string Latitude { get; set; }

    }
}
