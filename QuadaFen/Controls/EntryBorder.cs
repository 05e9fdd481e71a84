using Xamarin.Forms;

namespace QuadaFen.Controls
{
    /// <summary>
    /// Empty subclass that gives entry styling a distinct type to target.
    /// </summary>
    public class EntryBorder : Entry
    {
        public EntryBorder()
        {
        }
    }
}
