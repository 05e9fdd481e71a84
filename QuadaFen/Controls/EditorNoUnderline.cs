using Xamarin.Forms;

namespace QuadaFen.Controls
{
    /// <summary>
    /// Empty subclass that gives editor styling a distinct type to target.
    /// </summary>
    public class EditorNoUnderline : Editor
    {
        public EditorNoUnderline()
        {
        }
    }
}
