using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(QuadaFen.Controls.STabbedPage), typeof(QuadaFen.Droid.Controls.STabbedPageRenderer))]
namespace QuadaFen.Droid.Controls
{
    /// <summary>
    /// The platform's tabbed page renderer with the page's Header shown above the tabs. The tabs
    /// and the tab pages are the base renderer's; only their place moves down by the header.
    /// </summary>
    public class STabbedPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer
    {
        View _header;
        IVisualElementRenderer _headerRenderer;

        public STabbedPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            RemoveHeader();

            // The header gets a renderer of its own, added after the pager and the tabs. Its
            // parent is set to the page, so the DynamicResource colours of its style follow a
            // theme change as a view in the page would.
            if (e.NewElement is QuadaFen.Controls.STabbedPage page && page.Header != null)
            {
                _header = page.Header;
                _header.Parent = page;
                _headerRenderer = Platform.CreateRendererWithContext(_header, Context);
                Platform.SetRenderer(_header, _headerRenderer);
                AddView(_headerRenderer.View);
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var headerHeight = 0;

            // The header is measured at the full width in DIPs and laid out at the top inside its
            // margins; its native view then follows those Forms bounds.
            if (_header != null && r - l > 0)
            {
                var width = Context.FromPixels(r - l);
                var request = _header.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
                var margin = _header.Margin;
                _header.Layout(new Rectangle(margin.Left, margin.Top, width - margin.HorizontalThickness, request.Height - margin.VerticalThickness));
                _headerRenderer.UpdateLayout();
                headerHeight = (int)Context.ToPixels(request.Height);
            }

            // The base sizes the tabs and the tab pages from the height it is given but places the
            // pager and the tabs from the top of this view. Given a top lowered by the header, with
            // its views then moved down by as much, they sit below the header. The base lays its
            // views out only when that height is above 0, and only then are they moved.
            base.OnLayout(changed, l, t + headerHeight, r, b);

            if (headerHeight > 0 && b - t > headerHeight)
            {
                for (var i = 0; i < ChildCount; i++)
                {
                    var child = GetChildAt(i);
                    if (child != _headerRenderer.View)
                        child.OffsetTopAndBottom(headerHeight);
                }
            }
        }

        /// <summary>
        /// The base renderer removes all its views before it disposes of its own, so the header's
        /// renderer is disposed of here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                RemoveHeader();

            base.Dispose(disposing);
        }

        void RemoveHeader()
        {
            if (_headerRenderer == null)
                return;

            RemoveView(_headerRenderer.View);
            _headerRenderer.Dispose();
            _headerRenderer = null;
            _header = null;
        }
    }
}
