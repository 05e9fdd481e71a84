/*
 * Declares TabBarPosition and STabbedPage, a TabbedPage that carries layout settings for a tab bar
 * drawn from cell templates, plus an optional Header view. Each setting is a bindable property
 * with a default, backed by a static BindableProperty field, so it can be set from XAML, styles or
 * bindings. Only Header has extra logic. Its binding context follows the page's: it is set when a
 * new header is assigned, and again whenever the page's own binding context changes.
 */
using Xamarin.Forms;

namespace QuadaFen.Controls
{
    /// <summary>
    /// Where the template-drawn tab bar sits.
    /// </summary>
    public enum TabBarPosition
    {
        /// <summary>
        /// Top is the default of TabBarPositionProperty.
        /// </summary>
        Top,
        Bottom
    }

    /// <summary>
    /// Tabbed page whose tab bar is drawn from the cell templates, with an optional header view
    /// above the tabs. Each child page's Title is the binding context of its tab cell.
    /// </summary>
    public class STabbedPage : TabbedPage
    {
        /// <summary>
        /// Color.Default leaves the color to the platform until one is set.
        /// </summary>
        public static readonly BindableProperty TopBarColorProperty =
            BindableProperty.Create(nameof(TopBarColor), typeof(Color), typeof(STabbedPage), Color.Default);

        /// <summary>
        /// Defaults to 0, as BottomBarHeight and SplitterWidth do; TabBarHeight, at 60, is the only
        /// height here with a nonzero default.
        /// </summary>
        public static readonly BindableProperty TopBarHeightProperty =
            BindableProperty.Create(nameof(TopBarHeight), typeof(double), typeof(STabbedPage), 0d);

        public static readonly BindableProperty TabBarHeightProperty =
            BindableProperty.Create(nameof(TabBarHeight), typeof(double), typeof(STabbedPage), 60d);

        public static readonly BindableProperty BottomBarHeightProperty =
            BindableProperty.Create(nameof(BottomBarHeight), typeof(double), typeof(STabbedPage), 0d);

        public static readonly BindableProperty SplitterWidthProperty =
            BindableProperty.Create(nameof(SplitterWidth), typeof(double), typeof(STabbedPage), 0d);

        /// <summary>
        /// default(Thickness) is zero on all four sides.
        /// </summary>
        public static readonly BindableProperty TabBarMarginProperty =
            BindableProperty.Create(nameof(TabBarMargin), typeof(Thickness), typeof(STabbedPage), default(Thickness));

        /// <summary>
        /// Controls.TabBarPosition names the enum explicitly, since inside this class
        /// TabBarPosition is also the name of the property.
        /// </summary>
        public static readonly BindableProperty TabBarPositionProperty =
            BindableProperty.Create(nameof(TabBarPosition), typeof(TabBarPosition), typeof(STabbedPage), Controls.TabBarPosition.Top);

        public static readonly BindableProperty TabBarIsVisibleProperty =
            BindableProperty.Create(nameof(TabBarIsVisible), typeof(bool), typeof(STabbedPage), true);

        /// <summary>
        /// The callback acts only on a non-null new header; a header that is replaced or cleared
        /// keeps the binding context it already had.
        /// </summary>
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(STabbedPage), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // The header shares the page's binding context, as a view in the page would.
                    if (newValue is View header)
                    {
                        // An inherited context does not override one set on the header itself, so
                        // a header with its own BindingContext keeps it.
                        SetInheritedBindingContext(header, ((STabbedPage)bindable).BindingContext);
                    }
                });

        /// <summary>
        /// Both templates default to null.
        /// </summary>
        public static readonly BindableProperty TabBarCellTemplateProperty =
            BindableProperty.Create(nameof(TabBarCellTemplate), typeof(DataTemplate), typeof(STabbedPage), null);

        public static readonly BindableProperty TabBarSelectedCellTemplateProperty =
            BindableProperty.Create(nameof(TabBarSelectedCellTemplate), typeof(DataTemplate), typeof(STabbedPage), null);

        public Color TopBarColor
        {
            // Each wrapper only reads or writes its BindableProperty, so code, bindings and styles
            // all see the same stored value.
            get { return (Color)GetValue(TopBarColorProperty); }
            set { SetValue(TopBarColorProperty, value); }
        }

        public double TopBarHeight
        {
            get { return (double)GetValue(TopBarHeightProperty); }
            set { SetValue(TopBarHeightProperty, value); }
        }

        public double TabBarHeight
        {
            get { return (double)GetValue(TabBarHeightProperty); }
            set { SetValue(TabBarHeightProperty, value); }
        }

        public double BottomBarHeight
        {
            get { return (double)GetValue(BottomBarHeightProperty); }
            set { SetValue(BottomBarHeightProperty, value); }
        }

        public double SplitterWidth
        {
            get { return (double)GetValue(SplitterWidthProperty); }
            set { SetValue(SplitterWidthProperty, value); }
        }

        public Thickness TabBarMargin
        {
            get { return (Thickness)GetValue(TabBarMarginProperty); }
            set { SetValue(TabBarMarginProperty, value); }
        }

        public TabBarPosition TabBarPosition
        {
            get { return (TabBarPosition)GetValue(TabBarPositionProperty); }
            set { SetValue(TabBarPositionProperty, value); }
        }

        public bool TabBarIsVisible
        {
            get { return (bool)GetValue(TabBarIsVisibleProperty); }
            set { SetValue(TabBarIsVisibleProperty, value); }
        }

        public View Header
        {
            get { return (View)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public DataTemplate TabBarCellTemplate
        {
            get { return (DataTemplate)GetValue(TabBarCellTemplateProperty); }
            set { SetValue(TabBarCellTemplateProperty, value); }
        }

        public DataTemplate TabBarSelectedCellTemplate
        {
            get { return (DataTemplate)GetValue(TabBarSelectedCellTemplateProperty); }
            set { SetValue(TabBarSelectedCellTemplateProperty, value); }
        }

        /// <summary>
        /// Header is not added as a child of the page here, so it does not pick up a new context by
        /// inheritance. The propertyChanged callback covers a header set after the context, and
        /// this override covers a context set after the header.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Without a header there is nothing to update.
            if (Header != null)
            {
                SetInheritedBindingContext(Header, BindingContext);
            }
        }
    }
}
