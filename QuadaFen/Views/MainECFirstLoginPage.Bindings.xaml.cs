/*
 * Wires the first-login form's pickers, entries and buttons to FirstLoginViewModel properties by
 * name, so values flow between controls and the view model once the page's BindingContext is set.
 */
using Xamarin.Forms;
using QuadaFen.ViewModels;

namespace QuadaFen.Views
{
    public partial class MainECFirstLoginPage : ContentPage
    {
        /// <summary>
        /// No binding names a source, so each path resolves against the control's BindingContext,
        /// inherited from the page; nameof makes the compiler check every property name against
        /// FirstLoginViewModel.
        /// </summary>
        private void ApplyBindings()
        {
            // The list is bound before the selection so the chosen item can be matched against the
            // loaded items; TwoWay writes the user's pick back to the view model.
            CountryPicker.SetBinding(Picker.ItemsSourceProperty, nameof(FirstLoginViewModel.NationList));
            CountryPicker.SetBinding(Picker.SelectedItemProperty, nameof(FirstLoginViewModel.SelectedNation), BindingMode.TwoWay);

            ProvincePicker.SetBinding(Picker.ItemsSourceProperty, nameof(FirstLoginViewModel.ProvinceList));
            ProvincePicker.SetBinding(Picker.SelectedItemProperty, nameof(FirstLoginViewModel.SelectedProvince), BindingMode.TwoWay);

            CityPicker.SetBinding(Picker.ItemsSourceProperty, nameof(FirstLoginViewModel.CityList));
            CityPicker.SetBinding(Picker.SelectedItemProperty, nameof(FirstLoginViewModel.SelectedCity), BindingMode.TwoWay);

            CountiesPicker.SetBinding(Picker.ItemsSourceProperty, nameof(FirstLoginViewModel.CountiesList));
            CountiesPicker.SetBinding(Picker.SelectedItemProperty, nameof(FirstLoginViewModel.SelectedCounties), BindingMode.TwoWay);

            EntryEmail.SetBinding(Entry.TextProperty, nameof(FirstLoginViewModel.Email), BindingMode.TwoWay);

            EntryPhone.SetBinding(Entry.TextProperty, nameof(FirstLoginViewModel.Phone), BindingMode.TwoWay);
            // Phone editing follows the view model's IsEnabled flag one way only.
            EntryPhone.SetBinding(VisualElement.IsEnabledProperty, nameof(FirstLoginViewModel.IsEnabled));

            CodeEntry.SetBinding(Entry.TextProperty, nameof(FirstLoginViewModel.Code), BindingMode.TwoWay);

            // The caption comes from Remain, so the view model controls the button's text.
            VerificationCodeButton.SetBinding(Button.TextProperty, nameof(FirstLoginViewModel.Remain));
            VerificationCodeButton.SetBinding(Button.CommandProperty, nameof(FirstLoginViewModel.SendCodeCommand));
            VerificationCodeButton.SetBinding(VisualElement.IsEnabledProperty, nameof(FirstLoginViewModel.IsCodeBtnEnable));

            LoginOut.SetBinding(Button.CommandProperty, nameof(FirstLoginViewModel.CommitCommand));
        }
    }
}
