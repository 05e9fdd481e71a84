/*
 * List row for one fence: expansion flag, id, name, status, equipment count, LatLon, radius and
 * in/out rules, all strings except the flag.
 */
namespace QuadaFen.Models
{
    public class FenceList
    {
        public bool IsUnfold { get; set; }
        public string FenceID { get; set; }
        public string FenceName { get; set; }

        public string FenceStatus { get; set; }

        public string Numberofequipment { get; set; }

        public string LatLon { get; set; }

        public string Radius { get; set; }

        public string InRule { get; set; }

        public string OutRule { get; set; }
    }
}
