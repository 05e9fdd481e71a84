/*
 * Builds and drives the app's index page: the constructor loads the button images from embedded
 * resources, attaches an IndexViewModel and flags the running platform on it. OnAppearing clears
 * the shared PageTools flags, resets two button colours and picks the title label text from the
 * stored language. OnMyActivityStarted picks an account from the app settings, fetches a general
 * message for it and shows it in an alert. Every step catches its own exceptions and logs the
 * message and stack trace through NLog.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using QuadaFen.Models;
using QuadaFen.Services;
using QuadaFen.ViewModels;
using NLog;
using Rg.Plugins.Popup.Services;

namespace QuadaFen.Views
{
    [XamlFilePath("Views\\IndexPage.xaml")]
    public partial class IndexPage : ContentPage
    {
		/// <summary>
		/// Shared by the catch blocks, so a failure is logged rather than crashing the page.
		/// </summary>
		private Logger logger = LogManager.GetLogger(nameof(IndexPage));
        public IndexPage()
        {
			try
			{
                InitializeComponent();

                // The view model is given the page itself and must be set before the cast below
                // reads it back.
                BindingContext = new IndexViewModel(this);

                NoticeButton.Source = ImageSource.FromResource("QuadaFen.Ressource.Image.Notice.png");
                EqptBindButton.Source = ImageSource.FromResource("QuadaFen.Ressource.Image.SCSN.png");
                EBookButton.Source = ImageSource.FromResource("QuadaFen.Ressource.Image.ebook.png");
                ServiceManualButton.Source = ImageSource.FromResource("QuadaFen.Ressource.Image.service_manual.png");
                EShopButton.Source = ImageSource.FromResource("QuadaFen.Ressource.Image.services_picture.jpg");

                var dvm = BindingContext as IndexViewModel;

                // Only iOS and Android set a flag, so on any other platform both flags keep the
                // view model's own values.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        dvm.IsIOS = true;
                        break;

                    case Device.Android:
                        dvm.IsAndroid = true;
                        break;
                }
            }
			catch (Exception exception)
			{
                #region Error logs
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
                #endregion Error logs
            }
        }

		protected override void OnAppearing()
		{
			try
			{
                base.OnAppearing();

                // Clearing IsLehguageChanged here lets OnMyActivityStarted show its message again
                // after the page reappears.
                PageTools.IsLehguageChanged = false;
                PageTools.IsRefresh = false;

                NoticeButton.BackgroundColor = Color.FromHex("#FFE2E2E2");
                EqptBindButton.BackgroundColor = Color.FromHex("#FFE2E2E2");

                // With no stored preference the default counts as English, giving the long title
                // at width 130; any other language gets the shorter two-line text at width 90.
                if (Preferences.Get("Language", "English") == "English")
                {
                    EqptBindTitleLabel.Text = "Complaint Management";
                    EqptBindTitleLabel.WidthRequest = 130;
                }
                else
                {
                    EqptBindTitleLabel.Text = "Set &\nCheck";
                    EqptBindTitleLabel.WidthRequest = 90;
                }
            }
			catch (Exception exception)
			{
                #region Error logs
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
                #endregion Error logs
            }
        }
        private async void OnMyActivityStarted(object sender, EventArgs e)
        {
			try
			{
                string _strMessage = "For daily ops tips you can access from knowladge base page.";

                // Prepare query parameter
                string _strCurrentUserAccount;
                // Accounts are tried in order CEEPS, SOPLANT, then Active Directory, with
                // "ANONYMOUSE" as the fallback; for example, with empty CEEPS and SOPLANT values
                // and a set Active Directory account, that account is sent.
                AppSetting _appSettings = AppSetting.GetAppSetting();
                if (!string.IsNullOrEmpty(_appSettings.CEEPSLoginAccountID))
                {
                    _strCurrentUserAccount = _appSettings.CEEPSLoginAccountID;
                }
                else if (!string.IsNullOrEmpty(_appSettings.SOPLANTLoginAccount))
                {
                    _strCurrentUserAccount = _appSettings.SOPLANTLoginAccount;
                }
                else if (!string.IsNullOrEmpty(_appSettings.ActiveDirectoryAccount))
                {
                    _strCurrentUserAccount = _appSettings.ActiveDirectoryAccount;
                }
                else
                {
                    _strCurrentUserAccount = "ANONYMOUSE";
                }

                // While the language-changed flag is set, no request is made and no alert is
                // shown.
                if (!PageTools.IsLehguageChanged)
                {
                    var result = await Siebel_eService1SystemServices.GetIndexGeneralMessage(_strCurrentUserAccount);
                    _strMessage = result.GeneralTips;
                    // A null or empty tip falls back to the default text, so the alert is never
                    // blank.
                    if (_strMessage is null || string.IsNullOrEmpty(_strMessage))
                    {
                        _strMessage = "For daily ops tips you can access from knowladge base page.";
                    }

                    await DisplayAlert("General Message", _strMessage, "OK");
                }
            }
			catch (Exception exception)
			{
                #region Error logs
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
                #endregion Error logs
            }
        }

    }
}
