/*
 * Builds the footer view for a paged fault list: a spinner shown while the next page loads and a
 * label shown once all data is loaded, both driven by view-model flags.
 */
using QuadaFen.Resources;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    public partial class SingleFaultListPage : ContentPage
    {
        private object LoadDataTemplate()
		{
			ActivityIndicator activityIndicator = new ActivityIndicator
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			// Both spinner properties bind to the same flag, so it appears and animates only
			// during a page load.
			activityIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(FaultSingleListViewModel.IsLoadingNextPage));
			activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(FaultSingleListViewModel.IsLoadingNextPage));

			Label label = new Label
			{
				Text = AppResources.NoMoreData,
				Padding = 10,
				HorizontalOptions = LayoutOptions.Center
			};
			// These bindings name no source, so they resolve against the BindingContext the
			// returned layout receives.
			label.SetBinding(VisualElement.IsVisibleProperty, nameof(FaultSingleListViewModel.IsFullyLoaded));

			StackLayout stackLayout = new StackLayout
			{
				Children = 
				{
					activityIndicator,
					label
				}
			};
			return stackLayout;
		}

    }
}
