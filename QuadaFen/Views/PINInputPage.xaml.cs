/*
 * Shows a popup keypad that collects a four-digit PIN and either checks it against the PIN held by
 * PINService or, when none is stored, checks it against digit-pattern rules and saves it as the
 * new PIN. Display pushes a fresh page and awaits a TaskCompletionSource that OnDisappearing
 * completes with popupResult, so callers get the outcome only after the popup has been removed.
 * Digit and delete buttons edit the PIN string and call SetFocus to move the highlighted slot; the
 * fourth digit starts VerifyPin. The result is true on a match or a saved new PIN, and false on
 * forget-PIN or after PINMaxWrongAttempt wrong entries.
 */
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Logger = QuadaFen.Util.Logger;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PINInputPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Digits typed so far, from zero to four characters; its length is the index of the slot
        /// that SetFocus highlights.
        /// </summary>
        private string PIN = "";
        /// <summary>
        /// Counts wrong entries against a stored PIN and persists across retries while this page
        /// instance lives.
        /// </summary>
        int WrongCounter = 0;
        /// <summary>
        /// Set by PopAndReturn before removal and handed to the completion source in
        /// OnDisappearing.
        /// </summary>
        bool popupResult = false;

        // Popup will return a result after popup is dismissed and this completion source has been set
        private TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();

        /// <summary>
        /// Private so pages are only created through Display, which wires up the awaited result.
        /// Focus starts on slot 0, and the H5Login preference is removed each time the page is
        /// built.
        /// </summary>
        private PINInputPage()
        {
            Logger.o.Info("PINInputPage constructor");
            InitializeComponent();
            SetFocus(0);
            Utility.InitializeCultureInfo();

            Preferences.Remove($"H5Login");
        }

        private Task<bool> PopupClosedTask => _taskCompletionSource.Task;

        // Called when the Popup has been dismissed
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _taskCompletionSource.SetResult(popupResult);
        }

        /// <summary>
        /// Scans every page on the popup stack rather than only the top one, so it returns true
        /// even when the PIN page sits beneath another popup.
        /// </summary>
        public static bool IsPINInputPageDisplayed()
        {
            Logger.o.Info($"Check if PINPage is the current page");
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0)
            {
                return false;
            }
            foreach (Rg.Plugins.Popup.Pages.PopupPage page in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
            {
                if (page.GetType() == typeof(PINInputPage))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Awaits the push and then the page's close, so the returned bool is whatever PopAndReturn
        /// set, or false if the page is removed another way.
        /// </summary>
        public static async Task<bool> Display()
        {
            PINInputPage popup = new PINInputPage
            {
                popupResult = false
            };
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            return await popup.PopupClosedTask;
        }

        /// <summary>
        /// popupResult must be assigned before RemovePageAsync, because removal triggers
        /// OnDisappearing, which reads it.
        /// </summary>
        private async void PopAndReturn(bool result)
        {
            popupResult = result;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Highlights the frame at position with SecondaryColor and resets its neighbours to
        /// FrameBoderColor; it shows the placeholder of the slot before it and hides the one at it.
        /// Only adjacent slots are touched, so a full reset has to call it for several positions.
        /// </summary>
        private void SetFocus(int position)
        {
            switch (position)
            {
                case 0:
                    {
                        Placeholder0.IsVisible = false;
                        Placeholder0.IsVisible = false;
                        Frame0.BorderColor = (Xamarin.Forms.Color)Application.Current.Resources["SecondaryColor"];
                        Placeholder1.IsVisible = false;
                        Frame1.BorderColor = (Xamarin.Forms.Color)Application.Current.Resources["FrameBoderColor"];
                        break;
                    }
                case 1:
                    {
                        Placeholder0.IsVisible = true;
                        Frame1.BorderColor = (Xamarin.Forms.Color)Application.Current.Resources["SecondaryColor"];
                        Placeholder1.IsVisible = false;
                        Frame0.BorderColor = (Xamarin.Forms.Color)Application.Current.Resources["FrameBoderColor"];
                        Frame2.BorderColor = (Xamarin.Forms.Color)Application.Current.Resources["FrameBoderColor"];
                        break;
                    }
                case 2:
                    {
                        Placeholder1.IsVisible = true;
                        Frame2.BorderColor = (Xamarin.Forms.Color)Application.Current.Resources["SecondaryColor"];
                        Placeholder2.IsVisible = false;
                        Frame1.BorderColor = (Xamarin.Forms.Color)Application.Current.Resources["FrameBoderColor"];
                        Frame3.BorderColor = (Xamarin.Forms.Color)Application.Current.Resources["FrameBoderColor"];
                        break;
                    }
                case 3:
                    {
                        Placeholder2.IsVisible = true;
                        Frame3.BorderColor = (Xamarin.Forms.Color)Application.Current.Resources["SecondaryColor"];
                        Placeholder3.IsVisible = false;
                        Frame2.BorderColor = (Xamarin.Forms.Color)Application.Current.Resources["FrameBoderColor"];
                        break;
                    }

            }
        }

        /// <summary>
        /// Chooses between verify mode (verify label plus forget-PIN link) and set mode (set label
        /// plus tips), depending on whether PINService already holds a PIN.
        /// </summary>
        protected override async void OnAppearing()
        {
            Logger.o.Info($"PINInputPage OnAppearing");
            base.OnAppearing();
            if (await PINService.HasPIN())
            {
                IsVerifyPinLabel.IsVisible = true;
                ForgetPinLabel.IsVisible = true;
                IsSetPinLabel.IsVisible = false;
                IsSetPinTips.IsVisible = false;
            }
            else
            {
                IsVerifyPinLabel.IsVisible = false;
                ForgetPinLabel.IsVisible = false;
                IsSetPinLabel.IsVisible = true;
                IsSetPinTips.IsVisible = true;
            }
        }

        /// <summary>
        /// Swaps the delete button's image to another source and back, so the original image is
        /// assigned again.
        /// </summary>
        private void ReloadImages()
        {
            var temp = PinDelete.ImageSource;
            PinDelete.ImageSource = "global_cloud";
            PinDelete.ImageSource = temp;
        }

        /// <summary>
        /// The hardware back button deletes one digit, the same as the on-screen delete key, and
        /// the popup stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Logger.o.Info($"PINInputPage OnBackButtonPressed");
            ButtonBack_Clicked(this, EventArgs.Empty);
            return true; // Return true if you don't want to close this popup page when a back button is pressed
        }

        /// <summary>
        /// A non-empty saved PIN means verify mode; otherwise the entered PIN is treated as a new
        /// one to validate and store.
        /// </summary>
        private async void VerifyPin()
        {
            Logger.o.Info($"PINInputPage VerifyPin");
            var savedPin = await PINService.GetPIN();
            if (!string.IsNullOrEmpty(savedPin))
            {
                if (savedPin.Equals(PIN))
                {
                    PopAndReturn(true);
                }
                else
                {
                    try
                    {
                        Vibration.Vibrate();
                    }
                    catch (Exception) { }
                    // The popup closes with false on the attempt whose count equals the configured
                    // limit; earlier wrong attempts show an alert and clear the entry.
                    WrongCounter++;
                    if (WrongCounter == Consts.Config.PINMaxWrongAttempt)
                    {
                        PopAndReturn(false);
                    }
                    else
                    {
                        await PopupAlert.Display(AppResources.Error, AppResources.WrongPin, AppResources.Confirm, false);
                        // Calling SetFocus for 3, 2, 1, 0 in that order ends with every
                        // placeholder hidden, frame 0 highlighted and the other frames reset. Each
                        // call only clears its neighbours, so running the loop in ascending order
                        // would leave earlier state behind.
                        for (var i = 3; i >= 0; i--)
                        {
                            SetFocus(i);
                        }
                        PIN = "";
                    }

                }
            }
            else
            {
                // Rejects any PIN with two equal adjacent digits (for example "1123"), four
                // ascending consecutive digits (for example "3456") or four descending ones (for
                // example "9876"). Anything else is saved and the popup closes with true.
                if (Regex.IsMatch(PIN, @"([0-9])\1{1}") || Regex.IsMatch(PIN, @"(0(?=1)|1(?=2)|2(?=3)|3(?=4)|4(?=5)|5(?=6)|6(?=7)|7(?=8)|8(?=9)){3}\d") || Regex.IsMatch(PIN, @"(1(?=0)|2(?=1)|3(?=2)|4(?=3)|5(?=4)|6(?=5)|7(?=6)|8(?=7)|9(?=8)){3}\d"))
                {
                    try
                    {
                        Vibration.Vibrate();
                    }
                    catch (Exception) { }
                    await PopupAlert.Display(AppResources.Error, AppResources.RequirementPin, AppResources.Confirm, false);
                    for (var i = 3; i >= 0; i--)
                    {
                        SetFocus(i);
                    }
                    PIN = "";
                }
                else
                {
                    await PINService.SetPIN(PIN);
                    PopAndReturn(true);
                }
            }
        }

        /// <summary>
        /// Returns true when any character equals the one after it: for "1223", index 1 matches
        /// index 2. Strings that are null, empty or one character long return false.
        /// </summary>
        private bool HasDuplicated(string PIN)
        {
            if (!string.IsNullOrEmpty(PIN) && PIN.Length > 1)
            {
                var pin = PIN.ToCharArray();
                for (var i = 0; i < pin.Length; i++)
                {
                    if (i != pin.Length - 1)
                    {
                        var temp = pin[i];
                        if (temp == pin[i + 1])
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The difference between the first two characters sets the step, which must be +1 or -1,
        /// and every later adjacent pair must keep that step. For "4321" the step is 1 each time,
        /// so the result is true; for "1235", 3-5 is -2 rather than -1, so the result is false.
        /// Short or empty strings return false.
        /// </summary>
        private bool IsContinuous(string PIN)
        {
            if (!string.IsNullOrEmpty(PIN) && PIN.Length > 1)
            {
                var pin = PIN.ToCharArray();
                var number = pin[0] - pin[1];
                if (number == 1 || number == -1)
                {
                    for (var i = 1; i < pin.Length; i++)
                    {
                        if (i != pin.Length - 1)
                        {
                            if ((pin[i] - pin[i + 1]) != number)
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Closes the popup with false, leaving it to the caller to handle the forgotten PIN.
        /// </summary>
        private void ForgetPin_Tapped(object sender, EventArgs e)
        {
            Logger.o.Info("PINInputPage ForgetPin_Tapped");
            PopAndReturn(false);
        }

        /// <summary>
        /// Haptic failures are swallowed so that digit entry still works on devices without
        /// haptics.
        /// </summary>
        private void ButtonNumber_Clicked(object sender, EventArgs e)
        {
            try
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
            }
            catch (Exception) { }
            // The digit comes from the tapped button's Text, so each keypad button's label must be
            // exactly its digit.
            PIN = PIN + (sender as Button).Text;
            if (PIN.Length < 4)
            {
                SetFocus(PIN.Length);
            }
            else if (PIN.Length == 4)
            {
                // SetFocus has no case 4, so the last slot's placeholder is shown here directly
                // before verification starts.
                Placeholder3.IsVisible = true;
                VerifyPin();
            }
        }

        private void ButtonBack_Clicked(object sender, EventArgs e)
        {
            try
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
            }
            catch (Exception) { }
            // An empty PIN makes delete a no-op, which keeps Substring from getting a negative
            // length.
            if (PIN.Length == 0)
            {
                return;
            }
            // Removing the last digit moves focus back to that slot: for example, "123" becomes
            // "12" and SetFocus(2) is called.
            PIN = PIN.Substring(0, PIN.Length - 1);
            SetFocus(PIN.Length);
        }
    }
}
