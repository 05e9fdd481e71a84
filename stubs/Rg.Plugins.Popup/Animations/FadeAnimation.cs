// Stands in for Rg.Plugins.Popup.Animations.FadeAnimation of the Rg.Plugins.Popup library: a fade
// in and out, with the settings that the app's XAML gives it. This stand-in plays no animation.
using Rg.Plugins.Popup.Animations.Base;

namespace Rg.Plugins.Popup.Animations
{
    public class FadeAnimation : BaseAnimation
    {
        /// <summary>Whether the dimmed background fades along with the content.</summary>
        public bool HasBackgroundAnimation { get; set; }
    }
}
