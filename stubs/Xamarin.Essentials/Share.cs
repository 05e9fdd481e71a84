// Stands in for Xamarin.Essentials.Share, ShareFileRequest and ShareFile of the Xamarin.Essentials
// library: opens the share sheet for a file (here: one line on standard output).
using System.Drawing;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            PhoneLog.Write("Share.RequestAsync title=" + request.Title + " file=" + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }

        /// <summary>Where an iPad anchors the share sheet; the phone here has no sheet to anchor.</summary>
        public Rectangle PresentationSourceBounds { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        internal string FullPath { get; }
    }
}
