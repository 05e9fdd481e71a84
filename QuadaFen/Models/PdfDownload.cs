/*
 * One PDF download record: model, serial number, path, content id, language, an int Type and a
 * Result status code.
 */
namespace QuadaFen.Models
{
    public class PdfDownload
    {
        public string MachineModel {get;set;}
        public string SerialNumber {get;set;}
        public string Path {get;set;}
        public long ContentID { get; set; }
        public string Language { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// 0:Downloading,1:Successfully downloaded, 2:Download failed
        /// </summary>
        public int Result {get;set;}
    }
}
