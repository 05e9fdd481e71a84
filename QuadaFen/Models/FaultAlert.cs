/*
 * Number of fault reports counted for one serial number.
 */
namespace QuadaFen.Models
{
    public class FaultAlert
    {
        public string SerialNumber { get; set; }
        public int FaultTimes { get; set; }
    }
}
