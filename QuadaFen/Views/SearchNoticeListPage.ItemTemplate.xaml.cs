/*
 * Builds one row of a notice list in code, as a ViewCell that shows a bound publish date above
 * three frames for unread, read and expired notices. Each frame appears only while its bound flag
 * on the row's item is true. A tap anywhere on the row goes to the owning page's Content_Clicked,
 * and the row's ClassId carries the item's Id. The root field must be set before LoadDataTemplate
 * runs, because the tap hookup and the converter lookup both use it. Each cell gets its own name
 * scope holding the three frames.
 */
using QuadaFen.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuadaFen.Views
{
    public partial class SearchNotificationDetailPage : ContentPage
    {
        private sealed partial class NoticeItemTemplate
        {
            /// <summary>
            /// The page whose Resources and Content_Clicked each row uses.
            /// </summary>
            internal SearchNotificationDetailPage root;

            /// <summary>
            /// Returns a ViewCell typed as object, the shape DataTemplate's Func&lt;object&gt;
            /// constructor takes. Every call builds new controls, so no view is shared between
            /// rows. All bindings resolve against whatever BindingContext the list gives the cell,
            /// normally the row's item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var layout = new StackLayout
                {
                    Padding = new Thickness(10),
                    Margin = new Thickness(10)
                };
                // The gesture below is attached to this same layout, so the sender seen in
                // Content_Clicked is this StackLayout, and its ClassId gives the item's Id without
                // reading its BindingContext.
                layout.SetBinding(Element.ClassIdProperty, "Id");

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Each new cell adds its own handler to the page. If root is null, this line
                // throws a NullReferenceException.
                tap.Tapped += root.Content_Clicked;
                layout.GestureRecognizers.Add(tap);

                object dateConverter;
                // The page's own resources are searched first. The application's resources are
                // tried only when the page lacks the key and Application.Current exists. If
                // neither has it, dateConverter stays null and the binding below runs with no
                // converter.
                if (!root.Resources.TryGetValue("dateConverter", out dateConverter) && Application.Current != null)
                {
                    Application.Current.Resources.TryGetValue("dateConverter", out dateConverter);
                }

                var dateLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The converter is looked up once, when the cell is created. Unlike the dynamic
                // style on the next line, a later change to the "dateConverter" resource does not
                // reach cells that already exist.
                dateLabel.SetBinding(Label.TextProperty, new Binding("PublishDate", converter: dateConverter as IValueConverter));
                // A dynamic resource, so the label's style follows any later replacement of
                // "ListItemDetailTextStyle".
                dateLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                layout.Children.Add(dateLabel);

                // Unread notice
                var notReadFrame = new Frame
                {
                    StyleId = "IsNotReadFrame",
                    HasShadow = false,
                    CornerRadius = 4f,
                    Padding = new Thickness(20, 10, 10, 20)
                };
                // Which frames show depends only on the item's IsNotRead, IsRead and IsExpired
                // flags. If two flags are true, both frames stack in the layout. If none is true,
                // the row shows only the date.
                notReadFrame.SetBinding(VisualElement.IsVisibleProperty, "IsNotRead");
                // Taken from the theme resource and updated dynamically, like the other two
                // frames' backgrounds.
                notReadFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");

                // Column 0 sizes to the icon and column 1 takes the remaining width for text. Row
                // 0 sizes to the title and row 1 takes the rest for the content.
                var notReadGrid = new Grid
                {
                    Padding = new Thickness(0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var notReadImage = new Image { Source = "global_notice" };
                Grid.SetRow(notReadImage, 0);
                Grid.SetColumn(notReadImage, 0);
                // Spanning both rows keeps the icon beside both the title and the content line.
                Grid.SetRowSpan(notReadImage, 2);
                notReadGrid.Children.Add(notReadImage);

                var notReadTitle = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(10, 0, 0, 0),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                };
                Grid.SetRow(notReadTitle, 0);
                Grid.SetColumn(notReadTitle, 1);
                notReadTitle.SetBinding(Label.TextProperty, "NotificationTitle");
                notReadGrid.Children.Add(notReadTitle);

                var notReadContent = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(10, 5, 0, 0),
                    FontSize = 14
                };
                Grid.SetRow(notReadContent, 1);
                Grid.SetColumn(notReadContent, 1);
                notReadContent.SetBinding(Label.TextProperty, "Content");
                notReadGrid.Children.Add(notReadContent);

                notReadFrame.Content = notReadGrid;
                layout.Children.Add(notReadFrame);

                // Read notice
                var readFrame = new Frame
                {
                    StyleId = "IsReadFrame",
                    HasShadow = false,
                    CornerRadius = 4f,
                    Padding = new Thickness(20, 10, 10, 20)
                };
                // Built the same way as the unread frame. Only its StyleId and this IsRead binding
                // differ.
                readFrame.SetBinding(VisualElement.IsVisibleProperty, "IsRead");
                readFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");

                var readGrid = new Grid
                {
                    Padding = new Thickness(0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var readImage = new Image { Source = "global_notice" };
                Grid.SetRow(readImage, 0);
                Grid.SetColumn(readImage, 0);
                Grid.SetRowSpan(readImage, 2);
                readGrid.Children.Add(readImage);

                var readTitle = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(10, 0, 0, 0),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                };
                Grid.SetRow(readTitle, 0);
                Grid.SetColumn(readTitle, 1);
                readTitle.SetBinding(Label.TextProperty, "NotificationTitle");
                readGrid.Children.Add(readTitle);

                var readContent = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(10, 5, 0, 0),
                    FontSize = 14
                };
                Grid.SetRow(readContent, 1);
                Grid.SetColumn(readContent, 1);
                readContent.SetBinding(Label.TextProperty, "Content");
                readGrid.Children.Add(readContent);

                readFrame.Content = readGrid;
                layout.Children.Add(readFrame);

                // Expired notice
                var expiredFrame = new Frame
                {
                    StyleId = "IsExpired",
                    HasShadow = false,
                    CornerRadius = 4f,
                    Padding = new Thickness(20, 10, 10, 20)
                };
                expiredFrame.SetBinding(VisualElement.IsVisibleProperty, "IsExpired");
                expiredFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");

                // Adds a third Auto column to the layout the other two frames use, so the Expired
                // badge can sit at the right end of the title row.
                var expiredGrid = new Grid
                {
                    Padding = new Thickness(0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                // Uses a different image source from the unread and read frames.
                var expiredImage = new Image { Source = "global_noticed" };
                Grid.SetRow(expiredImage, 0);
                Grid.SetColumn(expiredImage, 0);
                Grid.SetRowSpan(expiredImage, 2);
                expiredGrid.Children.Add(expiredImage);

                var expiredTitle = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(10, 0, 0, 0),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                };
                Grid.SetRow(expiredTitle, 0);
                Grid.SetColumn(expiredTitle, 1);
                expiredTitle.SetBinding(Label.TextProperty, "NotificationTitle");
                expiredGrid.Children.Add(expiredTitle);

                var expiredBadge = new Frame
                {
                    Padding = new Thickness(0),
                    BackgroundColor = Color.FromHex("#f2f2f2"),
                    Margin = new Thickness(0, 5, 10, 5)
                };
                Grid.SetRow(expiredBadge, 0);
                Grid.SetColumn(expiredBadge, 2);

                var expiredBadgeLabel = new Label
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    Text = AppResources.Expired,
                    TextColor = Color.FromHex("#666465"),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                expiredBadge.Content = expiredBadgeLabel;
                expiredGrid.Children.Add(expiredBadge);

                var expiredContent = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(10, 5, 0, 0),
                    FontSize = 14
                };
                Grid.SetRow(expiredContent, 1);
                Grid.SetColumn(expiredContent, 1);
                // The badge occupies only row 0, so the content line spans columns 1 and 2 and can
                // use the width under the badge.
                Grid.SetColumnSpan(expiredContent, 2);
                expiredContent.SetBinding(Label.TextProperty, "Content");
                expiredGrid.Children.Add(expiredContent);

                expiredFrame.Content = expiredGrid;
                layout.Children.Add(expiredFrame);

                var nameScope = new NameScope();
                // Each cell gets its own scope, so all rows can register the same three names
                // without clashing. Each name matches the StyleId given to its frame above.
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("IsNotReadFrame", notReadFrame);
                ((INameScope)nameScope).RegisterName("IsReadFrame", readFrame);
                ((INameScope)nameScope).RegisterName("IsExpired", expiredFrame);

                // The view is assigned only after the whole tree is built, so the cell returns
                // complete.
                cell.View = layout;
                return cell;
            }
        }
    }
}
