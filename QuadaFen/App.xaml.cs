/*
 * Routes the user when the app starts, by policy acceptance, stored PIN and profile, to a
 * first-time page, a PIN prompt, login or the index page. On resume after a long enough sleep it
 * asks for the PIN again. OnSleep records the time that OnResume compares with
 * Config.PINExpiredSeconds. When a PINInputPage popup closes, a short timer releases the remaining
 * popups and, once the app has resumed at least once, shows the push notification page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.Consts;
using QuadaFen.PlatformServices;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using Rg.Plugins.Popup.Events;

namespace QuadaFen
{
	public partial class App : Application
	{
		/// <summary>
		/// Set on the first resume and never cleared, so every later PIN popup close also opens the
		/// push notification page.
		/// </summary>
		private bool IsResumed = false;
		const int WaitMainPageOpenInMs = 200;
		/// <summary>
		/// Starts at construction time and is overwritten in OnSleep; IsSleepTimeout measures from
		/// it.
		/// </summary>
		private DateTime SleepStartTime = DateTime.Now;

		public static double ScreenWidth { get; set; }
		public static double ScreenHeight { get; set; }
		public bool IsAwake { get; set; }
		public bool IsHomePageLoaded { get; set; }


		public App ()
		{
			var versionService = DependencyService.Get<IVersionService>();
			var version = versionService.GetVersion();
			Logger.o.Info("App initialized. Version: " + version);

			ThemeService.OnDestroy();

			Rg.Plugins.Popup.Services.PopupNavigation.Instance.Popped += OnPopupClosed;

			InitializeComponent ();

			MainPage = new AppShell();
		}

		protected override async void OnStart ()
		{
			Logger.o.Info("App OnStart");
			IsAwake = true;

			var theme = ThemeService.I.Current;

			// Until the policy is accepted, any existing PIN is reset before going to the
			// first-time page.
			if (AuthService.IsPolicyAccept == false)
			{
				var ishaspin = await PINService.HasPIN();

				if (ishaspin)
					await PINService.ResetPIN();

				await Shell.Current.GoToAsync("//FirstTimePage?isfirsttime=true");
				return;
			}

			var hasPin = await PINService.HasPIN();

			if (hasPin)
			{
				Logger.o.Info("User has a PIN");

				// A PIN with no loadable profile is not usable, so the user is logged out instead
				// of being prompted.
				if (AuthService.I.LoadProfile() == false)
				{
					Logger.o.Info("No profile. logout ");
					await AuthService.I.Logout();
					return;
				}

				// False means a wrong or reset PIN; the PIN is then reset and the session ended
				// while keeping the user, and IndexPage opens only if that logout reports success.
				var pinInputResult = await PINInputPage.Display();
				if (pinInputResult == false)
				{
					Logger.o.Info("wrong PIN or reset PIN, logout ");
					await PINService.ResetPIN();
					var isOK = await AuthService.I.LogoutKeepUser("//IndexPage");
					if (isOK)
						await Shell.Current.GoToAsync("//IndexPage");
				}
				else
				{
					Logger.o.Info("success. open index page");
					await AuthService.UpdatePermissionsAsync();
					var userinfo = AuthService.I.UserProfile;
			

					// End customers need a contact detail: CN users a phone number, others an
					// email; if it is empty they go to MainECFirstLoginPage instead of IndexPage.
					if (userinfo.IsCNUser)
						if (("EndCustomer1").Equals(userinfo.UserType) || ("EndCustomer2").Equals(userinfo.UserType))
							if (string.IsNullOrEmpty(userinfo.PhoneNumber))
							{
								await Shell.Current.GoToAsync("//MainECFirstLoginPage");
								return;

							}
					if (userinfo.IsCNUser == false)
						if (("EndCustomer1").Equals(userinfo.UserType) || ("EndCustomer2").Equals(userinfo.UserType))

							if (string.IsNullOrEmpty(userinfo.Email))
							{
								await Shell.Current.GoToAsync("//MainECFirstLoginPage");
								return;
							}
					
					await Shell.Current.GoToAsync("//IndexPage");
				}
			}
			else
			{
				Logger.o.Info("Use has no PIN. Try login");
				await Shell.Current.Navigation.PushModalAsync(new LoginPage("//IndexPage", true));
			}
		}

		protected override void OnSleep ()
		{
			Logger.o.Info("App OnSleep");
			IsAwake = false;
			SleepStartTime = DateTime.Now;
		}

		protected override async void OnResume ()
		{
			Logger.o.Info("App OnResume");
			IsAwake = true;
			IsResumed = true;

			// Only a sleep longer than Config.PINExpiredSeconds asks for the PIN again; a shorter
			// one goes straight to the push notification page.
			if (IsSleepTimeout())
			{
				var hasPin = await PINService.HasPIN();
				if (hasPin)
				{
					// Avoids stacking a second PIN page on one already shown.
					if (PINInputPage.IsPINInputPageDisplayed() == false)
					{
						Logger.o.Info("PIN page is not displayed");
						var pinInputResult = await PINInputPage.Display();
						if (pinInputResult == false)
						{
							//reset application.
							await PINService.ResetPIN();
							await AuthService.I.LogoutKeepUser("//IndexPage");
						}
						else
						{
							await AuthService.UpdatePermissionsAsync();
						}
					}
					else
					{
						Logger.o.Info("A PIN page exists on screen");
					}
				}
			}
			else
			{
				await JiguangEventsHandler.I.ShowPushNotificationPage();
			}
		}

		private bool IsSleepTimeout()
		{
			// If sleep began at t and PINExpiredSeconds is 60, a resume at t+61s times out, while
			// one at t+60s or earlier does not, since the comparison is strict.
			var sendTime = SleepStartTime.AddSeconds(Config.PINExpiredSeconds);

			return sendTime < DateTime.Now;
		}

		private void OnPopupClosed(object sender, PopupNavigationEventArgs e)
		{
			Logger.o.Info("App OnPopupClosed");
			// Exact type match, so only a closing PINInputPage itself starts the follow-up.
			if (e.Page.GetType() == typeof(PINInputPage))
			{
				// need wait shell page open.
				Device.StartTimer(new TimeSpan(0, 0, 0, 0, WaitMainPageOpenInMs), () =>
				{
					// The timer callback moves popup and navigation work onto the main thread.
					Device.BeginInvokeOnMainThread(async () =>
					{
						PopupHolder.Instance.ReleaseAllPopups();
						if (IsResumed)
						{
							await JiguangEventsHandler.I.ShowPushNotificationPage();
						}
					});
					return false; // runs again, or false to stop
				});
			}
		}
	}
}
