/*
 * One geofence: id, name, type, status, alert, in and out rules, creation time, LatLon and radius,
 * all kept as strings with no parsing here.
 */
namespace QuadaFen.Models
{
    public class Fence
    {
        public string FenceID { get; set; }
        public string FenceName { get; set; }

        public string FenceType { get; set; }

        public string FenceStatus { get; set; }

        public string AlertRules { get; set; }

        public string InRule { get; set; }

        public string OutRule { get; set; }

        public string CreateTime { get; set; }

        public string LatLon { get; set; }

        public string Radius { get; set; }

    }
}
