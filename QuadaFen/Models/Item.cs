/*
 * Abstract base giving each derived item a string Id; NoticesItem builds on it.
 */
namespace QuadaFen.Models
{
    public abstract class Item
    {
        public string Id { get; set; }
    }
}
