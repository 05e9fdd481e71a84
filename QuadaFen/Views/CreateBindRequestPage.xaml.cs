/*
 * Collects an eight-character serial number through on-screen key buttons, shows it one character
 * per placeholder label, and marks the next slot with a highlighted frame. It then asks the view
 * model to load the matching equipment. Key and back presses append to or trim the SerialNumber
 * string, and both call SetFocus with the new length so the highlight follows the cursor. The next
 * button checks the length and looks up the equipment. On success it swaps the serial-number grid
 * for the bind-information grid; on failure it clears the entry and shows a warning popup.
 */
using Rg.Plugins.Popup.Extensions;
using QuadaFen.Resources;
using QuadaFen.ViewModels;
using System;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateBindRequestPage : Controls.ContentPageNoBack
    {
        CreateBindRequestViewModel createBindRequestViewModel;
        /// <summary>
        /// Holds the typed characters, and its length is the index of the next placeholder to fill.
        /// Starting empty rather than null keeps every Length check valid.
        /// </summary>
        private string SerialNumber = "";
        /// <summary>
        /// Has a count of one and is taken without waiting in ButtonNext_Clicked, so a second tap
        /// while a lookup is being awaited returns at once.
        /// </summary>
        private readonly SemaphoreSlim runningSemaphore = new SemaphoreSlim(1);
        public CreateBindRequestPage()
        {
            Util.Logger.o.Info("CreateBindRequestPage");
            InitializeComponent();

            // The page starts on serial-number entry with the first slot highlighted, before the
            // view model is created and bound.
            BindInfoGrid.IsVisible = false;
            SerialNumberGrid.IsVisible = true;
            SetFocus(0);
            createBindRequestViewModel = new CreateBindRequestViewModel();
            BindingContext = createBindRequestViewModel;
        }
        /// <summary>
        /// Highlights frame number position and resets only its two neighbours, since typing and
        /// deleting move the cursor one slot at a time. For example, at length 3 Frame3 turns
        /// SecondaryColor while Frame2 and Frame4 revert. Positions outside 0 to 7 match no case,
        /// so after the eighth character (position 8) Frame7 keeps its highlight.
        /// </summary>
        private void SetFocus (int position)
        {
            switch (position)
            {
                case 0:
                    Frame0.BorderColor = (Color)Application.Current.Resources["SecondaryColor"];
                    Frame1.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    // Resetting Frame7 here clears the highlight left over from a full
                    // eight-character entry when a failed lookup jumps back to position 0.
                    Frame7.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    break;
                case 1:
                    Frame1.BorderColor = (Color)Application.Current.Resources["SecondaryColor"];
                    Frame0.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    Frame2.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    break;
                case 2:
                    Frame2.BorderColor = (Color)Application.Current.Resources["SecondaryColor"];
                    Frame1.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    Frame3.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    break;
                case 3:
                    // Besides moving the highlight, position 3 also makes Placeholder2 visible.
                    Placeholder2.IsVisible = true;
                    Frame3.BorderColor = (Color)Application.Current.Resources["SecondaryColor"];
                    Frame2.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    Frame4.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    break;
                case 4:
                    Frame4.BorderColor = (Color)Application.Current.Resources["SecondaryColor"];
                    Frame3.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    Frame5.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    break;
                case 5:
                    Frame5.BorderColor = (Color)Application.Current.Resources["SecondaryColor"];
                    Frame4.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    Frame6.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    break;
                case 6:
                    Frame6.BorderColor = (Color)Application.Current.Resources["SecondaryColor"];
                    Frame5.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    Frame7.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    break;
                case 7:
                    Frame7.BorderColor = (Color)Application.Current.Resources["SecondaryColor"];
                    Frame6.BorderColor = (Color)Application.Current.Resources["FrameBoderColor"];
                    break;
            }
        }

        private async void ButtonNext_Clicked (object sender, EventArgs e)
        {
            // Wait(0) does not block: it returns false while another click still holds the
            // semaphore, so this click is dropped.
            if (!runningSemaphore.Wait(0))
                return;
            try
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
            }
            catch (Exception ex)
            {
                // Possible that device doesn't support haptic feedback, as an example some iPhone 6+
                Util.Logger.o.Error(ex);
            }
            // Only a full eight-character entry is looked up. Shorter input goes straight to the
            // warning below and keeps what was typed.
            if (SerialNumber.Length == 8)
            {
                Label[] Placeholders = new Label[] { Placeholder0, Placeholder1, Placeholder2, Placeholder3, Placeholder4, Placeholder5, Placeholder6, Placeholder7 };
                //Check serialnumber
                if (await createBindRequestViewModel.LoadEquipmentBySerialNumber(SerialNumber))
                {
                    // Disabling next stops a second lookup once the page has moved on to the bind
                    // information.
                    ButtonNext.IsEnabled = false;
                    BindInfoGrid.IsVisible = true;
                    SerialNumberGrid.IsVisible = false;

                    // The second-hand status control can only be changed when the loaded equipment
                    // has no previous dealer.
                    if (createBindRequestViewModel.PreviousDealer == null)
                        SecondHandStatus.IsEnabled = true;
                    else
                        SecondHandStatus.IsEnabled = false;
                }
                else
                {
                    // A failed lookup wipes all eight placeholders and the string, so entry
                    // restarts at the first slot.
                    for (int i = 0; i < Placeholders.Length; i++)
                    {
                        Placeholders[i].Text = "";
                    }
                    SerialNumber = "";
                    SetFocus(0);
                    await PopupAlert.Display(
                   AppResources.Warning,
                   AppResources.WrongSerialNumber,
                   AppResources.Return, true);
                }
            }
            else
            {
                await PopupAlert.Display(
                   AppResources.Warning,
                   AppResources.WrongSerialNumber,
                   AppResources.Return, true);
            }

            // Released only after the awaited lookup and popup calls have completed, so taps in
            // the meantime are ignored.
            runningSemaphore.Release();
        }

        private void KeyBoardButton_Clicked(object sender, System.EventArgs e)
        {
            Label[] Placeholders = new Label[] { Placeholder0, Placeholder1, Placeholder2, Placeholder3, Placeholder4, Placeholder5, Placeholder6, Placeholder7 };
            // Presses beyond eight characters are ignored, with no haptic feedback.
            if (SerialNumber.Length < 8)
            {
                try
                {
                    HapticFeedback.Perform(HapticFeedbackType.Click);
                }
                catch (Exception ex)
                {
                    // Possible that device doesn't support haptic feedback, as an example some iPhone 6+
                    Util.Logger.o.Error(ex);
                }
                // The pressed button's own text is the character entered.
                SerialNumber += (sender as Button).Text;
                // Focus is set from the new length, then the character goes into the slot before
                // it. Typing the first character gives length 1, highlights Frame1 and fills
                // Placeholder0.
                SetFocus(SerialNumber.Length);
                Placeholders[SerialNumber.Length - 1].Text = (sender as Button).Text;
            }

        }

        private void ButtonBack_Clicked(object sender, EventArgs e)
        {
            Label[] Placeholders = new Label[] { Placeholder0, Placeholder1, Placeholder2, Placeholder3, Placeholder4, Placeholder5, Placeholder6, Placeholder7 };
            try
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
            }
            catch (Exception ex)
            {
                // Possible that device doesn't support haptic feedback, as an example some iPhone 6+
                Util.Logger.o.Error(ex);
            }
            // On an empty entry nothing is removed, though the haptic click still plays.
            if (SerialNumber.Length > 0)
            {
                // The placeholder is cleared before the string is shortened, because Length - 1
                // must still point at the last character. From length 3 this clears Placeholder2,
                // trims the string to length 2 and highlights Frame2.
                Placeholders[SerialNumber.Length - 1].Text = "";
                SerialNumber = SerialNumber.Substring(0, SerialNumber.Length - 1);
                SetFocus(SerialNumber.Length);
            }
        }


        private void PurchasingDate_DateSelected(object sender, DateChangedEventArgs e)
        {
        }

        private void OnToggle(object sender, ToggledEventArgs e)
        {

        }

        private async void PurchasingDateTapped(object sender, EventArgs e)
        {
            Util.Logger.o.Info("purchasing date tapped");
            // Swaps the underline for the date selector and gives the selector focus.
            PurchasingDateSelector.IsVisible = true;
            PurchasingDateUnderLine.IsVisible = false;
            PurchasingDateSelector.Focus();
        }
    }
}
