// Part of the host: stands in for the phone's screen. It finds what the phone would show (the
// topmost modal page, else Shell's current page; popups on top), prints it as text and finds the
// element that a command names (by x:Name or by the text it shows).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuadaFen.Host
{
    public static class Screen
    {
        /// <summary>Where the browser behind a WebView is (as the app names the URL), if it has loaded a page.</summary>
        public static Func<WebView, string> BrowserUrl { get; set; } = view => null;

        /// <summary>The page the phone shows under any popups.</summary>
        public static Page CurrentPage()
        {
            var main = Application.Current?.MainPage;
            if (main == null)
                return null;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
                return Inner(modal);
            if (main is Shell shell)
                return shell.CurrentPage == null ? null : Inner(shell.CurrentPage);
            return Inner(main);
        }

        /// <summary>What a page container shows.</summary>
        public static Page Inner(Page page)
        {
            while (true)
            {
                if (page is NavigationPage navigation && navigation.CurrentPage != null)
                    page = navigation.CurrentPage;
                else if (page is MultiPage<Page> multi && multi.CurrentPage != null)
                    page = multi.CurrentPage;
                else
                    return page;
            }
        }

        /// <summary>The pages on screen, bottom first: the current page, then each popup.</summary>
        public static List<Page> Layers()
        {
            var layers = new List<Page>();
            var page = CurrentPage();
            if (page != null)
                layers.Add(page);
            layers.AddRange(PopupNavigation.Instance.PopupStack);
            return layers;
        }

        public static string Print()
        {
            var text = new StringBuilder();
            var page = CurrentPage();
            if (page == null)
            {
                text.AppendLine("== (no page)");
            }
            else
            {
                var main = Application.Current.MainPage;
                var modal = main.Navigation.ModalStack.Count > 0;
                text.AppendLine($"== {page.GetType().Name}{(modal ? " (modal)" : "")}{(string.IsNullOrEmpty(page.Title) ? "" : ": " + OneLine(page.Title))}");
                PrintContainers(text, page);
                if (Header(page) is View header)
                    new Printer(text, (Page)page.Parent).Show(header);
                foreach (var item in ToolbarItems(page))
                    text.AppendLine("ToolbarItem: " + ToolbarText(item));
                new Printer(text, page).Walk(page);
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                text.AppendLine($"-- popup {popup.GetType().Name}");
                new Printer(text, popup).Walk(popup);
            }
            return text.ToString();
        }

        /// <summary>The tabs around the page: a TabbedPage's children, or the Shell's tab bar.</summary>
        static void PrintContainers(StringBuilder text, Page page)
        {
            if (page.Parent is MultiPage<Page> multi && multi.Children.Count > 1)
                text.AppendLine("tabs: " + string.Join(" | ", multi.Children.Select(c => c == multi.CurrentPage ? "[" + OneLine(c.Title) + "]" : OneLine(c.Title))));
            if (Application.Current.MainPage is Shell shell && shell.CurrentItem != null && Application.Current.MainPage.Navigation.ModalStack.Count == 0
                && shell.CurrentItem.Items.Count > 1 && Shell.GetTabBarIsVisible(page))
                text.AppendLine("tabs: " + string.Join(" | ", shell.CurrentItem.Items.Select(s => s == shell.CurrentItem.CurrentItem ? "[" + s.Title + "]" : s.Title)));
        }

        /// <summary>A title on one line: a line break shows as a space.</summary>
        public static string OneLine(string title) => title == null ? null : System.Text.RegularExpressions.Regex.Replace(title, @"\s*\n\s*", " ");

        /// <summary>The view a template-drawn tabbed page (STabbedPage) shows above its tabs, over the page of a tab.</summary>
        static View Header(Page page) => (page.Parent as QuadaFen.Controls.STabbedPage)?.Header;

        /// <summary>The x:Names of a page's elements (the fields the XAML gives the page class).</summary>
        public static Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            for (var type = page.GetType(); type != null && type != typeof(Page); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element element && !names.ContainsKey(element))
                        names[element] = field.Name;
            if (page.Parent is Controls.STabbedPage tabbed)
                foreach (var name in Names(tabbed))
                    names.TryAdd(name.Key, name.Value);
            return names;
        }

        public static IEnumerable<Element> Children(Element element)
        {
            if (element is ListView || element is ItemsView)
                return Enumerable.Empty<Element>();
            // A tab of an STabbedPage is shown under the tabbed page's header.
            if (element is Page && element.Parent is Controls.STabbedPage tabbed && tabbed.Header != null)
                return new Element[] { tabbed.Header }.Concat(((IElementController)element).LogicalChildren);
            return ((IElementController)element).LogicalChildren;
        }

        /// <summary>The elements on screen, topmost layer first, each layer in tree order.</summary>
        public static IEnumerable<(Element Element, string Name, Page Layer)> Shown()
        {
            var layers = Layers();
            layers.Reverse();
            foreach (var layer in layers)
            {
                if (Header(layer) is View header && header.IsVisible)
                {
                    var headerNames = Names((Page)layer.Parent);
                    foreach (var element in new Element[] { header }.Concat(Descendants(header)))
                        yield return (element, headerNames.TryGetValue(element, out var name) ? name : null, layer);
                }
                var names = Names(layer);
                foreach (var element in Descendants(layer))
                    yield return (element, names.TryGetValue(element, out var name) ? name : null, layer);
            }
        }

        static IEnumerable<Element> Descendants(Element root)
        {
            foreach (var child in Children(root))
            {
                if (child is VisualElement visual && !visual.IsVisible)
                    continue;
                yield return child;
                foreach (var below in Descendants(child))
                    yield return below;
            }
        }

        /// <summary>
        /// The element on the topmost layer (a popup covers the page under it) with this x:Name,
        /// else the one that shows this text (or a span of it), else the page's toolbar item with this text, else the
        /// first view of this kind that has no x:Name (e.g. "Switch", "Entry").
        /// </summary>
        public static Element Find(string nameOrText)
        {
            var top = Layers().LastOrDefault();
            if (top == null)
                return null;
            var shown = Shown().Where(s => s.Layer == top).ToList();
            return shown.FirstOrDefault(s => s.Name == nameOrText).Element
                ?? shown.FirstOrDefault(s => ShownText(s.Element) == nameOrText).Element
                ?? LinkLabel(nameOrText)
                ?? (Element)ToolbarItems(top).FirstOrDefault(t => ToolbarText(t) == nameOrText)
                ?? shown.FirstOrDefault(s => s.Name == null && s.Element.GetType().Name == nameOrText).Element
                ?? Nth(shown.Select(s => s.Element), nameOrText);
        }

        /// <summary>The label on the topmost layer with a span that shows this text and reacts to a tap.</summary>
        public static Label LinkLabel(string text)
        {
            var top = Layers().LastOrDefault();
            return Shown().Where(s => s.Layer == top).Select(s => s.Element).OfType<Label>()
                .FirstOrDefault(label => label.FormattedText?.Spans.Any(span => span.Text == text && span.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) == true);
        }

        /// <summary>"Entry#2": the second Entry (of that type or one derived from it) on the layer, in printed order.</summary>
        static Element Nth(IEnumerable<Element> shown, string typeAndNumber)
        {
            var parts = typeAndNumber.Split('#');
            if (parts.Length != 2 || !int.TryParse(parts[1], out var n) || n < 1)
                return null;
            bool Is(Type type) => type != null && (type.Name == parts[0] || Is(type.BaseType));
            return shown.Where(e => Is(e.GetType())).Skip(n - 1).FirstOrDefault();
        }

        /// <summary>The toolbar items the navigation bar shows over a page: its own and its containers'.</summary>
        public static IEnumerable<ToolbarItem> ToolbarItems(Page page)
        {
            for (var p = page; p != null && !(p is Shell); p = p.Parent as Page)
                foreach (var item in p.ToolbarItems)
                    yield return item;
        }

        /// <summary>A toolbar item's text, or the name of its icon.</summary>
        public static string ToolbarText(ToolbarItem item) => string.IsNullOrEmpty(item.Text) ? Source(item.IconImageSource) : item.Text;

        /// <summary>The text an element shows: its text, or for an image (button) its image's name.</summary>
        public static string ShownText(Element element)
        {
            switch (element)
            {
                case Label label: return LabelText(label);
                case Button button: return button.Text;
                case RadioButton radio: return radio.Content?.ToString();
                case ImageButton imageButton: return Source(imageButton.Source);
                case Image image: return Source(image.Source);
                case Span span: return span.Text;
                default: return null;
            }
        }

        public static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text;
        }

        public static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return null;
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font: return font.Glyph;
                default: return "(" + source.GetType().Name + ")";
            }
        }

        /// <summary>The items of a list (ListView, CollectionView …), flattened when grouped.</summary>
        public static List<object> Items(Element list)
        {
            IEnumerable source = list is ItemsView<Cell> listView ? listView.ItemsSource : (list as ItemsView)?.ItemsSource;
            var items = new List<object>();
            if (source == null)
                return items;
            bool grouped = (list as ListView)?.IsGroupingEnabled == true || (list as GroupableItemsView)?.IsGrouped == true;
            foreach (var item in source)
            {
                if (grouped && item is IEnumerable group && !(item is string))
                    items.AddRange(group.Cast<object>());
                else
                    items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// The view a list shows for its item: for a ListView the cell it makes (parented to it, so
        /// the template's bindings work as on the phone); else the template made for the item.
        /// </summary>
        public static Element Row(Element list, int index, object item)
        {
            if (list is ListView listView)
            {
                var templated = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                if (!listView.IsGroupingEnabled)
                    return templated[index];
                int offset = index;
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    if (offset < group.Count)
                        return group[offset];
                    offset -= group.Count;
                }
                return null;
            }
            var template = (list as ItemsView)?.ItemTemplate;
            if (template == null)
                return new Label { Text = item?.ToString() };
            var content = template.SelectDataTemplate(item, list).CreateContent();
            var element = content is ViewCell cell ? cell.View : (Element)content;
            element.BindingContext = item;
            element.Parent = list;
            return element;
        }

        /// <summary>The texts a row shows, in tree order.</summary>
        public static string RowText(Element row)
        {
            if (row is TextCell textCell)
                return string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
            var root = row is ViewCell viewCell ? viewCell.View : row;
            if (root == null)
                return "";
            var texts = new List<string>();
            if (ShownText(root) is string own && root is Label)
                texts.Add(own);
            texts.AddRange(Descendants(root).OfType<Label>().Select(LabelText));
            return string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t)));
        }

        class Printer
        {
            readonly StringBuilder text;
            readonly Dictionary<Element, string> names;

            public Printer(StringBuilder text, Page page)
            {
                this.text = text;
                names = Names(page);
            }

            string Name(Element element) => names.TryGetValue(element, out var name) ? " " + name : "";

            public void Walk(Element element)
            {
                foreach (var child in Children(element))
                    Show(child);
            }

            /// <summary>The element, if visible, and those below it.</summary>
            public void Show(Element child)
            {
                if (child is VisualElement visual && !visual.IsVisible)
                    return;
                var line = Line(child);
                if (line != null)
                    text.AppendLine(line);
                if (child is ListView || child is ItemsView)
                    PrintRows(child);
                Walk(child);
            }

            void PrintRows(Element list)
            {
                var items = Items(list);
                for (int i = 0; i < items.Count; i++)
                    text.AppendLine($"  {i}: {RowText(Row(list, i, items[i]))}");
            }

            string Line(Element element)
            {
                switch (element)
                {
                    case Label label:
                        var labelText = LabelText(label);
                        return string.IsNullOrEmpty(labelText) ? null : "Label" + Name(label) + ": " + labelText;
                    case Button button:
                        return $"Button{Name(button)}: {button.Text}{(button.IsEnabled ? "" : " (disabled)")}";
                    case ImageButton imageButton:
                        return $"ImageButton{Name(imageButton)}: {Source(imageButton.Source)}{(imageButton.IsEnabled ? "" : " (disabled)")}";
                    case Entry entry:
                        return $"Entry{Name(entry)}: {FieldText(entry.Text, entry.Placeholder, entry.IsPassword)}";
                    case Editor editor:
                        return $"Editor{Name(editor)}: {FieldText(editor.Text, editor.Placeholder, false)}";
                    case SearchBar searchBar:
                        return $"SearchBar{Name(searchBar)}: {FieldText(searchBar.Text, searchBar.Placeholder, false)}";
                    case CheckBox checkBox:
                        return $"CheckBox{Name(checkBox)}: {(checkBox.IsChecked ? "[x]" : "[ ]")}";
                    case Switch toggle:
                        return $"Switch{Name(toggle)}: {(toggle.IsToggled ? "on" : "off")}";
                    case RadioButton radio:
                        return $"RadioButton{Name(radio)}: {(radio.IsChecked ? "(o)" : "( )")} {radio.Content}";
                    case Picker picker:
                        return $"Picker{Name(picker)}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(" + picker.Title + ")")}";
                    case DatePicker datePicker:
                        return $"DatePicker{Name(datePicker)}: {datePicker.Date.ToString(datePicker.Format)}";
                    case TimePicker timePicker:
                        return $"TimePicker{Name(timePicker)}: {DateTime.Today.Add(timePicker.Time).ToString(timePicker.Format)}";
                    case Image image:
                        var source = Source(image.Source);
                        return source == null ? null : "Image" + Name(image) + ": " + source;
                    case WebView webView:
                        return $"WebView{Name(webView)}: {BrowserUrl(webView) ?? (webView.Source as UrlWebViewSource)?.Url ?? (webView.Source is HtmlWebViewSource ? "(html)" : "")}";
                    case ListView _:
                    case ItemsView _:
                        return $"List{Name(element)}:";
                    default:
                        return null;
                }
            }

            static string FieldText(string value, string placeholder, bool isPassword)
            {
                if (string.IsNullOrEmpty(value))
                    return "(" + placeholder + ")";
                return isPassword ? new string('•', value.Length) : value;
            }
        }
    }
}
