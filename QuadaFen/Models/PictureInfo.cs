/*
 * One picture slot; HasPicture decides whether FaultPictures opens the viewer. None of its members
 * raise PropertyChanged despite the base class.
 */
using Xamarin.Forms;
namespace QuadaFen.Models
{
    public class PictureInfo : ObservableObject
    {
        public string Name
        { get; set; }
        public string Type
        { get; set; }
        public string Path { get; set; }
        public string ResizedPath { get; set; }
        public string Base64Code
        { get; set; }

        public bool HasPicture { get; set; }       

    }
}
