/*
 * Fault alert search criteria: multi-select lists for model, type, dealer and customer, plus one
 * serial number.
 */
using System.Collections.Generic;

namespace QuadaFen.Models
{
    public class FaultAlertFilter
    {
        public List<string> Model { get; set; }
        public List<string> EqptType { get; set; }
        public List<string> Dealer { get; set; }
        public List<string> Customer { get; set; }
        public string SerialNumber { get; set; }
    }
}
