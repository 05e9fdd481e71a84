/*
 * Builds the list footer: a stack holding a spinner that is shown while the next page loads and an
 * end-of-list label, both driven by view-model flags.
 */
using QuadaFen.Resources;
using QuadaFen.ViewModels;
using Xamarin.Forms;

namespace QuadaFen.Views
{
    public partial class EquipmentListPage : ContentPage
    {
        /// <summary>
        /// The bindings set no Source, so they resolve against the BindingContext this stack
        /// inherits, using EquipmentListViewModel property names.
        /// </summary>
        private object LoadDataTemplate()
        {
            //构建Item显示格式
            StackLayout result = new StackLayout(); 
             
            //加载提示
            ActivityIndicator loadingIndicator = new ActivityIndicator()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
            // Visibility and spinning share one flag, so the spinner hides and stops together.
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(EquipmentListViewModel.IsLoadingNextPage));
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(EquipmentListViewModel.IsLoadingNextPage));
            result.Children.Add(loadingIndicator);

            //已无更多数据提示

            Label noMoreDataLabel = new Label()
                {
                    Text = AppResources.NoMoreData,
                    Padding = new Thickness(10),
                    HorizontalOptions = LayoutOptions.Center
                };
            // This label uses its own flag, independent of the spinner's.
            noMoreDataLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(EquipmentListViewModel.IsFullyLoaded));
            result.Children.Add(noMoreDataLabel);
            return result;
        }  

    }
}
