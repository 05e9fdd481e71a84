// Stands in for Rg.Plugins.Popup.Pages.PopupPage of the Rg.Plugins.Popup library: the base page of
// the app's popups, with the bindable properties that its XAML and code set.
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));

        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        /// <summary>
        /// Kept for the page; this stand-in shows popups at once and plays no animation.
        /// </summary>
        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        /// <summary>
        /// Whether a tap on the dimmed background outside the popup's content closes the popup.
        /// </summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }
    }
}
