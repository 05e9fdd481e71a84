/*
 * Builds the fault popup's list visuals in code: a row template for the fault list and a footer
 * template for paged loading. Each row stacks a text block, with a serial-number heading over a
 * tail-truncated fault-grade line, above an image whose source comes from the report time. The
 * footer's busy indicator and end-of-list note follow the FaultSingleListViewModel paging flags.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Markup;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuadaFen.ViewModels;
using QuadaFen.Models;
using Newtonsoft.Json.Serialization;
using QuadaFen.Resources;
namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupFault : PopupPage
    {
        public PopupFault() : base()
        {
            // This must run first, because ListViewFaults and the other XAML-named elements are
            // only assigned here.
            InitializeComponent();

            // Force the layout to refresh when the size of the window changes (used from Unfold event)
            vm.SizeChanged += () => { FormatList(); };
            // The factory runs once for each cell the list creates, so every row gets its own
            // labels, image and bindings.
            ListViewFaults.ItemTemplate = new DataTemplate(() =>
            {
                // Label for item
                var lblHeading = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    Style = (Style)Application.Current.Resources["ItemHeading"]
                };
                // Label for subheading
                var lblsubHeading = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Style)Application.Current.Resources["ItemDetails"]
                };
                // The heading stays on one line, while the grade line below it is cut with an
                // ellipsis when it is too long.
                lblHeading.SetBinding(Label.TextProperty, nameof(FaultListSingle.SerialNumber),
                    converter: new FuncConverter<FaultListSingle, string>((ret) => ret.SerialNumber)) ;
                lblsubHeading.SetBinding(Label.TextProperty, nameof(FaultListSingle.FaultGrade),
                    converter: new FuncConverter<FaultListSingle, string>((data) => data.FaultGrade));

                // Collapsed detailed view
                var stackText = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { lblHeading, lblsubHeading }
                };
                // Store the full object which is to be shown in details view expandable section
                stackText.BindingContext = new FaultListSingle()
                {
                    AttachFaultId = nameof(FaultListSingle.AttachFaultId),
                    FaultGrade = nameof(FaultListSingle.FaultGrade),
                    FaultCode = nameof(FaultListSingle.FaultCode),
                    FaultDescription = nameof(FaultListSingle.FaultDescription),

                    ReportTime = DateTime.TryParse(nameof(FaultListSingle.ReportTime), out var reportTime) ? reportTime : (DateTime?)null,
                    ReportLocation = nameof(FaultListSingle.ReportLocation),
                    FabNo = nameof(FaultListSingle.FabNo),
                    IsUnfold = false
                };

                // The width is read once, when the cell is built, so later changes to ItemWidth do
                // not reach cells that already exist through this assignment.
                var imgSingleShot = new Image
                {
                    Style = (Style)Application.Current.Resources["ExpandedItemImage"],
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    // Image calculates width only after the layout is completed
                    WidthRequest = vm.ItemWidth,  // Set width equal to listview column width
                };
                // The source follows ReportTime through the converter below, so the image changes
                // whenever that value is set again.
                imgSingleShot.SetBinding(Image.SourceProperty, nameof(FaultListSingle.ReportTime),
                    converter: new FuncConverter<DateTime?, ImageSource>((ret) =>
                    {
                        // A report time becomes its yyyy-MM-dd text, and the implicit
                        // string-to-ImageSource conversion treats that text as a file or URI. A
                        // null time gives no source, so the image stays empty.
                        return ret.HasValue ? (ImageSource)ret.Value.ToString("yyyy-MM-dd") : null;
                    }));

                // The default vertical StackLayout puts the text block above the image in each
                // cell.
                return new ViewCell { View = new StackLayout { Children = { stackText, imgSingleShot } } };
            });
        }

        // Footer of the fault list: busy indicator while the next page loads, end-of-list note when all is loaded
        private DataTemplate CreateLoadingFooterTemplate()
        {
            // Both bindings use FaultSingleListViewModel property names, so they resolve only when
            // the footer's binding context is that view model.
            return new DataTemplate(() =>
            {
                var loadingIndicator = new ActivityIndicator
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // Visibility and IsRunning use the same flag, so the spinner is shown and
                // animating only while the next page loads.
                loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(FaultSingleListViewModel.IsLoadingNextPage));
                loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(FaultSingleListViewModel.IsLoadingNextPage));

                var lblNoMoreData = new Label
                {
                    Text = AppResources.NoMoreData,
                    Padding = new Thickness(10),
                    HorizontalOptions = LayoutOptions.Center
                };
                // This flag is bound separately from IsLoadingNextPage, so nothing here stops the
                // note and the spinner from showing together.
                lblNoMoreData.SetBinding(VisualElement.IsVisibleProperty, nameof(FaultSingleListViewModel.IsFullyLoaded));

                // The indicator sits above the note, and either one takes no space while it is
                // hidden.
                return new StackLayout
                {
                    Children = { loadingIndicator, lblNoMoreData }
                };
            });
        }
    }
}
