// Stands in for Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation of the Rg.Plugins.Popup
// library: the type of PopupPage.Animation. The app only sets animations and calls none of their
// members.
namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
    }
}
