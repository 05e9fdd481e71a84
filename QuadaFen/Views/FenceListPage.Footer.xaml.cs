/*
 * Builds the fence list footer: a spinner and an end-of-list label, each shown or hidden by a flag
 * on the page's bound view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.Views;
using QuadaFen.ViewModels;
using QuadaFen.Models;
using Xamarin.Essentials;
using QuadaFen.Resources;
using Rg.Plugins.Popup.Services;
using QuadaFen.Services;

namespace QuadaFen.Views
{
    public partial class FenceListPage : ContentPage
    {
        private DataTemplate CreateFooterTemplate()
        {
            // The factory runs each time the template is instantiated, so every footer gets its
            // own controls; the bindings take their values from whatever binding context the
            // footer inherits.
            return new DataTemplate(() =>
            {
                var loadingIndicator = new ActivityIndicator
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(FenceListViewModel.IsLoadingNextPage));
                // Visibility and animation follow the same flag, so the spinner only runs while it
                // is shown.
                loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(FenceListViewModel.IsLoadingNextPage));

                var noMoreDataLabel = new Label
                {
                    Text = AppResources.NoMoreData,
                    Padding = new Thickness(10),
                    HorizontalOptions = LayoutOptions.Center
                };
                // The label has its own flag, separate from the spinner's.
                noMoreDataLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(FenceListViewModel.IsFullyLoaded));

                var footerLayout = new StackLayout();
                footerLayout.Children.Add(loadingIndicator);
                footerLayout.Children.Add(noMoreDataLabel);
                return footerLayout;
            });
        }
    }
}
