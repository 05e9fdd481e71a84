// Stands in for Rg.Plugins.Popup.Enums.MoveAnimationOptions of the Rg.Plugins.Popup library: the
// directions that the app's popup animations use.
namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Right
    }
}
