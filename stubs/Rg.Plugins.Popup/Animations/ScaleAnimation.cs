// Stands in for Rg.Plugins.Popup.Animations.ScaleAnimation of the Rg.Plugins.Popup library: a scale
// and move in and out, with the settings that the app's XAML and code give it. This stand-in plays
// no animation.
using Rg.Plugins.Popup.Enums;

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : FadeAnimation
    {
        public double ScaleIn { get; set; }

        public double ScaleOut { get; set; }

        /// <summary>Where the content comes in from.</summary>
        public MoveAnimationOptions PositionIn { get; set; }

        /// <summary>Where the content leaves to.</summary>
        public MoveAnimationOptions PositionOut { get; set; }
    }
}
