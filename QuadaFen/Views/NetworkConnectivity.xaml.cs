using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.Resources;
using QuadaFen.Util;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetworkConnectivity : ContentView
    {
        public NetworkConnectivity()
        {
            InitializeComponent();

            // Check the current network access
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                //popup toast
                PopupToast.Display(AppResources.DefaultConnectionError);

                NetworkNotice.IsVisible = true;
            }

            //message center
            MessagingCenter.Subscribe<string>(this, "NetworkStateChanged", (sender) => {
                /* update notice board */
                UpdateNoticeBoard();

            });
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            FollowPage(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Parent)));
        }

        /// <summary>
        /// ConnectivityChanged is static, so this view listens only while its page is shown;
        /// otherwise the handler would keep the view alive and notified after its page closes.
        /// The layouts above this view are joined to the page after it, so the page is looked for
        /// again whenever the topmost of them gets a parent.
        /// </summary>
        void FollowPage(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Parent)) return;
            ((Element)sender).PropertyChanged -= FollowPage;
            Element top = this;
            while (top.Parent != null && !(top is Page)) top = top.Parent;
            if (top is Page page)
            {
                page.Appearing += (s, a) => Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
                page.Disappearing += (s, a) => Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            }
            else if (top != this)
            {
                top.PropertyChanged += FollowPage;
            }
        }

        public void UpdateNoticeBoard()
        {
           
                // The banner follows the stored offline flag, not the live connectivity state, so
                // it shows whatever the last writer of the flag decided.
                if (Util.Utility.GetIsOfflineFlag())
                {
                    NetworkNotice.IsVisible = true;
                }
                else
                {
                    NetworkNotice.IsVisible = false;
                }      
        }

    
        private async void NewworkConnectRetry_Tapped(object sender, EventArgs e)
        {

            // The flag is stored before the message goes out, so any listener that reads it gets
            // the retry result rather than the old state.
            if(await Util.Utility.IsOffline())
            {
                Util.Utility.SetIsOfflineFlag(true);
                NetworkNotice.IsVisible = true;
            }
            else
            {
                Util.Utility.SetIsOfflineFlag(false);
                NetworkNotice.IsVisible = false;
            }
            MessagingCenter.Send<string>(nameof(NetworkConnectivity), "NetworkStateChanged");


        }

        /// <summary>
        /// This only ever shows the banner. A restored connection leaves it visible until a retry
        /// tap or a state message hides it.
        /// </summary>
        async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.NetworkAccess == NetworkAccess.None)
            {
                NetworkNotice.IsVisible = true;
                //popup toast
                await PopupToast.Display(AppResources.DefaultConnectionError);
            }
        }
    }
}
