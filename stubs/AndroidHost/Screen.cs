// Stand-in for the device's display and touch screen: shows a Xamarin.Forms page as lines of text, and sends taps and typed text to the elements that show them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace AndroidHost
{
    /// <summary>
    /// The page as text, one line per element that shows something: the page title, labels, entries
    /// and editors ({placeholder} text), buttons ([ text ]), switches, check boxes, pickers, list items
    /// ("- " before an item's first line) and web pages, skipping what is not visible. Taps and typed
    /// text go to the elements the lines show. Call on the main thread.
    /// </summary>
    public static class Screen
    {
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        private static readonly ConditionalWeakTable<Cell, object> _appeared = new ConditionalWeakTable<Cell, object>();
        private static VisualElement _focused;

        /// <summary>
        /// The page as lines of text.
        /// </summary>
        public static string Text(Page page)
        {
            return string.Join(System.Environment.NewLine, Lines(page).Select(l => l.Shown));
        }

        /// <summary>
        /// Taps what shows the text (of what responds to a tap, an exact match first, else the first that contains it; then the same of the rest): a button's
        /// Clicked and Command, the tap gesture of a label, span or image or of the nearest parent that
        /// has one, a list item's row tap or selection, a link of a web page. Throws when nothing
        /// tappable shows the text.
        /// </summary>
        public static void Tap(Page page, string text)
        {
            var targets = Lines(page).SelectMany(l => l.Targets).ToList();
            var target = targets.FirstOrDefault(t => t.Tap != null && string.Equals(t.Text, text, StringComparison.OrdinalIgnoreCase))
                ?? targets.FirstOrDefault(t => t.Tap != null && t.Text.Contains(text, StringComparison.OrdinalIgnoreCase))
                ?? targets.FirstOrDefault(t => string.Equals(t.Text, text, StringComparison.OrdinalIgnoreCase))
                ?? targets.FirstOrDefault(t => t.Text.Contains(text, StringComparison.OrdinalIgnoreCase));
            if (target == null)
            {
                throw new InvalidOperationException($"Nothing on the screen shows \"{text}\".");
            }

            if (target.Tap == null)
            {
                throw new InvalidOperationException($"\"{target.Text}\" does not respond to a tap.");
            }

            target.Tap();
        }

        /// <summary>
        /// Types into the field named by its placeholder (or a picker's title), x:Name or AutomationId:
        /// the text of an entry, editor or search bar, which first takes the focus as a tap gives it;
        /// the item of a picker shown as the text; "on" or "off" for a switch or check box. Throws
        /// when there is no such field.
        /// </summary>
        public static void Type(Page page, string field, string text)
        {
            var line = Lines(page).FirstOrDefault(l => l.Names.Any(n => string.Equals(n, field, StringComparison.OrdinalIgnoreCase)));
            switch (line?.Element)
            {
                case InputView input:
                    Focus(input);
                    // The text is set in one step, so TextChanged is raised at most once rather
                    // than once per keystroke as a device keyboard raises it, and the entry's
                    // Completed event is never raised here.
                    input.Text = text;
                    break;
                case Picker picker:
                    var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase)));
                    picker.SelectedIndex = index >= 0 ? index : throw new InvalidOperationException($"{field} has no item \"{text}\".");
                    break;
                case Switch toggle:
                    toggle.IsToggled = text == "on";
                    break;
                case CheckBox box:
                    box.IsChecked = text == "on";
                    break;
                default:
                    throw new InvalidOperationException($"There is no field \"{field}\" on the screen.");
            }
        }

        /// <summary>Moves the focus to the element, as the device does when a field is tapped.</summary>
        private static void Focus(VisualElement element)
        {
            if (_focused != element)
            {
                ((IElementController)_focused)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                _focused = element;
                ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            }
        }

        private static List<Line> Lines(Page page)
        {
            var lines = new List<Line>();
            if (page != null)
            {
                Walk(page, "", lines, new Dictionary<Element, Action>());
            }

            return lines;
        }

        private static void Walk(Element element, string indent, List<Line> lines, Dictionary<Element, Action> itemTaps)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            switch (element)
            {
                case NavigationPage navigation:
                    Walk(navigation.CurrentPage, indent, lines, itemTaps);
                    break;
                case TabbedPage tabbed:
                    Walk(tabbed.CurrentPage, indent, lines, itemTaps);
                    break;
                case FlyoutPage flyout:
                    Walk(flyout.IsPresented ? flyout.Flyout : flyout.Detail, indent, lines, itemTaps);
                    break;
                case Page page:
                    lines.Add(new Line($"== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} =="));
                    foreach (var item in page.ToolbarItems)
                    {
                        lines.Add(new Line($"{indent}[ {item.Text} ]", item.Text, ((IMenuItemController)item).Activate));
                    }

                    WalkChildren(page, indent, lines, itemTaps);
                    break;
                case Label label:
                    AddLabel(label, indent, lines, itemTaps);
                    break;
                case Button button:
                    var buttonText = string.IsNullOrEmpty(button.Text) ? IconName(button, button.ImageSource) : button.Text;
                    lines.Add(new Line($"{indent}[ {buttonText} ]{(button.IsEnabled ? "" : " (disabled)")}", buttonText, button.IsEnabled ? button.SendClicked : (Action)null) { Element = button });
                    break;
                case ImageButton imageButton:
                    var iconText = IconName(imageButton, imageButton.Source);
                    lines.Add(new Line($"{indent}[ {iconText} ]", iconText, imageButton.IsEnabled ? ((IButtonController)imageButton).SendClicked : (Action)null));
                    break;
                case Image image:
                    var imageTap = TapOf(image, itemTaps);
                    if (imageTap != null)
                    {
                        var imageText = IconName(image, image.Source);
                        lines.Add(new Line($"{indent}[ {imageText} ]", imageText, imageTap));
                    }

                    break;
                case InputView input:
                    var shown = input is Entry entry && entry.IsPassword ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    lines.Add(new Line($"{indent}{{{FieldName(input, input.Placeholder)}}} {shown}") { Element = input, Names = Names(input, input.Placeholder) });
                    break;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    lines.Add(new Line($"{indent}{{{FieldName(picker, picker.Title)}}} {selected} (v)") { Element = picker, Names = Names(picker, picker.Title) });
                    break;
                case Switch toggle:
                    lines.Add(new Line($"{indent}{{{FieldName(toggle, null)}}} {(toggle.IsToggled ? "on" : "off")}") { Element = toggle, Names = Names(toggle, null) });
                    break;
                case CheckBox box:
                    lines.Add(new Line($"{indent}{{{FieldName(box, null)}}} {(box.IsChecked ? "[x]" : "[ ]")}") { Element = box, Names = Names(box, null) });
                    break;
                case ProgressBar progress:
                    lines.Add(new Line($"{indent}(progress {progress.Progress:P0})"));
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        lines.Add(new Line($"{indent}(busy)"));
                    }

                    break;
                case ListView list:
                    WalkList(list, indent, lines, itemTaps);
                    break;
                case ItemsView items:
                    WalkItems(items, indent, lines, itemTaps);
                    break;
                case WebView web:
                    WebPage.Show(web, indent, lines);
                    break;
                case Grid grid:
                    foreach (var child in grid.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).ToList())
                    {
                        Walk(child, indent, lines, itemTaps);
                    }

                    break;
                default:
                    WalkChildren(element, indent, lines, itemTaps);
                    break;
            }
        }

        private static void WalkChildren(Element element, string indent, List<Line> lines, Dictionary<Element, Action> itemTaps)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, indent, lines, itemTaps);
            }
        }

        private static void AddLabel(Label label, string indent, List<Line> lines, Dictionary<Element, Action> itemTaps)
        {
            var spans = label.FormattedText?.Spans;
            var text = spans != null ? string.Concat(spans.Select(s => s.Text)) : label.TextType == TextType.Html ? WebPage.Plain(label.Text ?? "") : label.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            var line = new Line($"{indent}{text}", text, TapOf(label, itemTaps));
            foreach (var span in spans ?? Enumerable.Empty<Span>())
            {
                var gesture = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (gesture != null && !string.IsNullOrEmpty(span.Text))
                {
                    line.Targets.Insert(0, new Target(span.Text, () => gesture.SendTapped(label)));
                }
            }

            lines.Add(line);
        }

        private static void WalkList(ListView list, string indent, List<Line> lines, Dictionary<Element, Action> itemTaps)
        {
            if (list.Header is View header)
            {
                Walk(header, indent, lines, itemTaps);
            }

            var appearing = new List<Cell>();
            var cells = (IReadOnlyList<Cell>)list.TemplatedItems;
            for (var i = 0; i < cells.Count; i++)
            {
                if (!list.IsGroupingEnabled)
                {
                    var row = i;
                    AddItem(cells[i], () => list.NotifyRowTapped(row, cells[row]), indent, lines, itemTaps, appearing);
                    continue;
                }

                WalkCell(cells[i], indent, lines, itemTaps);
                var group = (IReadOnlyList<Cell>)((ITemplatedItemsList<Cell>)list.TemplatedItems).GetGroup(i);
                for (var j = 0; j < group.Count; j++)
                {
                    var (groupIndex, row) = (i, j);
                    AddItem(group[j], () => list.NotifyRowTapped(groupIndex, row, group[row]), indent, lines, itemTaps, appearing);
                }
            }

            if (list.Footer is View footer)
            {
                Walk(footer, indent, lines, itemTaps);
            }

            // As on the device, each row tells the list when it first comes into view.
            foreach (var cell in appearing)
            {
                // Every item row counts as in view here, so the last row appears on the first
                // render of the text. On a device, only rows scrolled into view raise
                // ItemAppearing.
                list.SendCellAppearing(cell);
            }
        }

        private static void AddItem(Cell cell, Action tap, string indent, List<Line> lines, Dictionary<Element, Action> itemTaps, List<Cell> appearing)
        {
            if (!_appeared.TryGetValue(cell, out _))
            {
                // Here a cell raises ItemAppearing once for as long as the cell lives. On a
                // device, ListView raises ItemAppearing again each time a row scrolls back into
                // view.
                _appeared.Add(cell, null);
                appearing.Add(cell);
            }

            itemTaps[cell] = cell.IsEnabled ? tap : null;
            var first = lines.Count;
            WalkCell(cell, indent + "  ", lines, itemTaps);
            MarkItem(lines, first, indent, cell.BindingContext, itemTaps[cell]);
        }

        private static void WalkCell(Cell cell, string indent, List<Line> lines, Dictionary<Element, Action> itemTaps)
        {
            switch (cell)
            {
                case TextCell text:
                    foreach (var value in new[] { text.Text, text.Detail }.Where(v => !string.IsNullOrEmpty(v)))
                    {
                        lines.Add(new Line($"{indent}{value}", value, TapOf(cell, itemTaps)));
                    }

                    break;
                case ViewCell view when view.View != null:
                    Walk(view.View, indent, lines, itemTaps);
                    break;
            }
        }

        private static void WalkItems(ItemsView items, string indent, List<Line> lines, Dictionary<Element, Action> itemTaps)
        {
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (source.Count == 0)
            {
                if (items.EmptyView is View emptyView)
                {
                    Walk(emptyView, indent, lines, itemTaps);
                }
                else if (items.EmptyView != null)
                {
                    lines.Add(new Line($"{indent}{items.EmptyView}"));
                }

                return;
            }

            // Views are made for every item in ItemsSource, not only for those a device would have
            // on screen. Nothing here raises CollectionView's Scrolled or
            // RemainingItemsThresholdReached events.
            var views = _itemViews.GetOrCreateValue(items);
            foreach (var item in source)
            {
                Action tap = null;
                if (items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
                {
                    // The tap only sets SelectedItem, whatever the selection mode. On a device, a
                    // tap in Multiple mode toggles the item in SelectedItems instead.
                    tap = () => selectable.SelectedItem = item;
                }

                var first = lines.Count;
                if (!views.TryGetValue(item, out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                    view = template?.CreateContent() as View;
                    if (view != null)
                    {
                        view.BindingContext = item;
                        view.Parent = items;
                        views[item] = view;
                    }
                }

                if (view != null)
                {
                    itemTaps[view] = tap;
                    Walk(view, indent + "  ", lines, itemTaps);
                }

                MarkItem(lines, first, indent, item, tap);
            }
        }

        private static void MarkItem(List<Line> lines, int first, string indent, object item, Action tap)
        {
            if (lines.Count == first)
            {
                var text = item?.ToString() ?? "";
                lines.Add(new Line($"{indent}  {text}", text, tap));
            }

            lines[first].Shown = $"{indent}- {lines[first].Shown.Substring(indent.Length + 2)}";
        }

        private static Action TapOf(Element element, Dictionary<Element, Action> itemTaps)
        {
            for (var current = element; current != null && !(current is Page); current = current.Parent)
            {
                var gesture = (current as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (gesture != null)
                {
                    var sender = (View)current;
                    return () => gesture.SendTapped(sender);
                }

                if (itemTaps.TryGetValue(current, out var itemTap))
                {
                    return itemTap;
                }
            }

            return null;
        }

        private static string IconName(VisualElement element, ImageSource source)
        {
            return element.AutomationId ?? element.StyleId ?? System.IO.Path.GetFileNameWithoutExtension((source as FileImageSource)?.File) ?? "image";
        }

        private static string FieldName(VisualElement element, string placeholder)
        {
            return string.IsNullOrEmpty(placeholder) ? element.AutomationId ?? element.StyleId ?? element.GetType().Name : placeholder;
        }

        private static string[] Names(VisualElement element, string placeholder)
        {
            var names = new[] { placeholder, element.StyleId, element.AutomationId }.Where(n => !string.IsNullOrEmpty(n)).ToArray();
            // A field with no name is typed into by the name the screen shows for it.
            return names.Length > 0 ? names : new[] { element.GetType().Name };
        }
    }
}
