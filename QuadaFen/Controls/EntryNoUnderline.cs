using Xamarin.Forms;

namespace QuadaFen.Controls
{
    /// <summary>
    /// Empty subclass that gives entry styling a distinct type to target.
    /// </summary>
    public class EntryNoUnderline : Entry
    {
        public EntryNoUnderline()
        {
        }
    }
}
