/*
 * Machine identity and warranty details. InvoiceDate and ReturnDate are non-nullable, so when
 * unset they hold DateTime.MinValue. ReturnDate has a value even when CarReturned is false.
 */
using System;

namespace QuadaFen.Models
{
    public class MachineInfo
    {
        public string MachineModel { get; set; }
        public string MachineNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string FrontFrameNo { get; set; }
        public string EngineNo { get; set; }
        public string EngineSupplier { get; set; }
        public bool CarReturned { get; set; }
        public DateTime ReturnDate { get; set; }
        public string WarrantyRegistrationNo { get; set; }
    }
}
