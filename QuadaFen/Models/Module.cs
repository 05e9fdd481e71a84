/*
 * One module entry with DisplayName, ModelnameCN, ModelnameEN, FunctionCode, an int DisplayIndex
 * for ordering and an optional ImageId.
 */
namespace QuadaFen.Models
{
    public class Module
    {
        public string DisplayName { get; set; }
        public string ModelnameCN { get; set; }
        public string ModelnameEN { get; set; }
        public string FunctionCode { get; set; }

        public int DisplayIndex { get; set; }

        public long? ImageId { get; set; }
    }
}
