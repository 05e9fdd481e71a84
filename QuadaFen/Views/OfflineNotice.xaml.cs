/*
 * Shows a banner while the app is offline and lets the user retry going online or reaching the
 * network. The constructor draws the first state and subscribes to offline and network messages
 * from view models, plain strings and OfflineNotice instances, and each message re-runs
 * UpdateNoticeBoard. The tap handlers change the offline state and broadcast messages so other
 * views refresh.
 */
using System;
using NLog;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace QuadaFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OfflineNotice : ContentView
	{
		public OfflineNotice()
		{
			InitializeComponent();

			// First update of the offline notice
			UpdateNoticeBoard();

			// Subscribe to OfflineNotice event (which will show / hide the notice)
			MessagingCenter.Subscribe<ViewModels.BaseViewModel>(this, "OfflineModeChanged", (sender) =>
			{
				UpdateNoticeBoard();
			});

			// The tap handlers send with OfflineNotice as the sender type, so this subscription
			// makes every OfflineNotice instance, including the one that sent the message, redraw
			// after a retry.
			MessagingCenter.Subscribe<OfflineNotice>(this, "OfflineModeChanged", (sender) =>
			{
				UpdateNoticeBoard();
			});

			MessagingCenter.Subscribe<OfflineNotice>(this, "NetworkStateChanged", (sender) =>
			{
				UpdateNoticeBoard();
			});
            MessagingCenter.Subscribe<String>(this, "OfflineModeChanged", (sender) =>
            {
                UpdateNoticeBoard();
            });

            MessagingCenter.Subscribe<String>(this, "NetworkStateChanged", (sender) =>
            {
                UpdateNoticeBoard();
            });
		}

		/// <summary>
		/// Update notice board.
		/// </summary>
		public void UpdateNoticeBoard()
		{
			// All three panels are hidden first, so the entry and retry notices stay hidden after
			// any redraw; only NetworkNotice is shown again, and only when the offline flag is
			// set.
			NetworkNotice.IsVisible = false;
			OfflineEntryNotice.IsVisible = false;
			OfflineRetryNotice.IsVisible = false;

			if(Util.Utility.GetIsOfflineFlag()){
				// handle offline notification
				NetworkNotice.IsVisible = true;
			}
			else
			{
				NetworkNotice.IsVisible = false;
			}
			
		}

		private async void Retry_Tapped(Object sender, EventArgs e)
		{
			// try set online mode
			if (await Util.Utility.TrySetOnlineMode())
			{
				OfflineEntryNotice.IsVisible = false;
				OfflineRetryNotice.IsVisible = false;

				MessagingCenter.Send<OfflineNotice>(this, "OfflineModeChanged");
				MessagingCenter.Send<OfflineNotice>(this, "OfflineQueueChanged");

				MessagingCenter.Send<string>("OfflineNotice", "RefreshList");
			}
			else
			{
				OfflineEntryNotice.IsVisible = false;
				// A failed attempt shows the retry panel, and this handler does not change the
				// offline flag itself.
				OfflineRetryNotice.IsVisible = true;
			}
		}

		private async void NewworkConnectRetry_Tapped(Object sender, EventArgs e)
		{
			// try ping network
			if (await Util.Utility.IsOffline())
			{
				// The stored flag is updated before the notice changes, so later UpdateNoticeBoard
				// calls agree with the ping result.
				Util.Utility.SetIsOfflineFlag(true);
				NetworkNotice.IsVisible = true;
			}
			else
			{
				Util.Utility.SetIsOfflineFlag(false);
				NetworkNotice.IsVisible = false;
				MessagingCenter.Send<OfflineNotice>(this, "NetworkStateChanged");

				MessagingCenter.Send<string>("OfflineNotice", "RefreshList");
			}
		}
        
   }
}
