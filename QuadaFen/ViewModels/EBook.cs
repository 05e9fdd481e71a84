/*
 * Plain data holder pairing a machine model with a serial number.
 */
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class EBook
    {
        public string machineModel { get; set; }

        public string serialNumber { get; set; }

        public EBook()
        {
        }
    }
}
