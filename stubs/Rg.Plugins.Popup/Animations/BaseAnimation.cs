// Stands in for Rg.Plugins.Popup.Animations.Base.BaseAnimation of the Rg.Plugins.Popup library: the
// timing settings that the app gives its popup animations. This stand-in plays no animation.
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations.Base
{
    public abstract class BaseAnimation : IPopupAnimation
    {
        /// <summary>Milliseconds.</summary>
        public uint DurationIn { get; set; }

        /// <summary>Milliseconds.</summary>
        public uint DurationOut { get; set; }

        public Easing EasingIn { get; set; }

        public Easing EasingOut { get; set; }
    }
}
