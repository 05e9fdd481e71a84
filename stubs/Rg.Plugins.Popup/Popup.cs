// Stands in for Rg.Plugins.Popup.Popup of the Rg.Plugins.Popup library: the platform start-up call
// that the Android head's MainActivity makes (Popup.Init(this)).
namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// On Android the library ties itself to the activity here. The popup stack of this
        /// stand-in needs no platform, so there is nothing to set up; the parameter takes the
        /// activity that the Android head passes.
        /// </summary>
        public static void Init(object context)
        {
        }
    }
}
