// Stand-in for the phone's screen and touch: prints the visible page as text, with a number on each
// thing that can be tapped, and turns taps, typing and picks into the events a phone would raise.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace Phone
{
    public class Screen
    {
        private static readonly Dictionary<string, string> IconNames = typeof(Client.Mobile.Ui.GIcon).GetFields()
            .Concat(typeof(Client.Mobile.Ui.FAIcon).GetFields())
            .Where(f => f.IsLiteral)
            .GroupBy(f => (string)f.GetRawConstantValue())
            .ToDictionary(g => g.Key, g => g.First().Name);

        private readonly PhoneHost _phone;
        private readonly HashSet<Cell> _appeared = new HashSet<Cell>();
        private List<(object Element, Action Tap)> _targets = new List<(object, Action)>();
        private string _printed;
        private Timer _timer;

        public Screen(PhoneHost phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// Prints the screen soon, if it then differs from what was printed last.
        /// </summary>
        public void Changed()
        {
            _timer?.Dispose();
            _timer = new Timer(_ => _phone.MainThread.BeginInvoke(PrintIfChanged), null, 300, Timeout.Infinite);
        }

        public void PrintIfChanged()
        {
            var text = Render();
            if (text == _printed) return;
            _printed = text;
            _phone.Print(text);
        }

        public IEnumerable<Page> VisiblePages()
        {
            for (var page = Application.Current?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
            {
                yield return page;
            }
        }

        public T Find<T>() where T : Element => Descendants(VisiblePages().LastOrDefault()).OfType<T>().FirstOrDefault();

        private static IEnumerable<Element> Descendants(Element element)
        {
            if (element == null) yield break;
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren.SelectMany(Descendants))
            {
                yield return child;
            }
        }

        /// <summary>
        /// The visible page as text; numbers the things that can be tapped.
        /// </summary>
        public string Render()
        {
            var targets = new List<(object, Action)>();
            var text = new StringBuilder();
            var pages = VisiblePages().ToList();
            var page = pages.LastOrDefault();
            text.AppendLine("==================================================");
            if (pages.FirstOrDefault() is TabbedPage tabs)
            {
                text.AppendLine("tabs: " + string.Join("  ", tabs.Children.Select((t, i) =>
                    $"{i}:{TabName(t)}{(t == tabs.CurrentPage ? "*" : "")}")));
            }

            if (page != null)
            {
                text.AppendLine($"# {page.Title}");
                foreach (var item in page.ToolbarItems)
                {
                    Add(targets, text, 0, $"[{item.Text ?? (item.IconImageSource as FileImageSource)?.File}]", item, () => ((IMenuItemController)item).Activate());
                }

                Walk(page, 0, text, targets);
            }

            lock (_phone.Alerts)
            {
                foreach (var alert in _phone.Alerts)
                {
                    text.AppendLine($"!! {alert.Title}: {alert.Message}  [{(alert.Accept == null ? alert.Cancel + " = ok" : alert.Accept + " = yes, " + alert.Cancel + " = no")}]");
                }
            }

            _targets = targets;
            return text.ToString().TrimEnd();
        }

        private void Walk(Element element, int depth, StringBuilder text, List<(object, Action)> targets)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            switch (element)
            {
                case ListView list:
                    RenderList(list, depth, text, targets);
                    return;
                case TableView table:
                    var model = ((ITableViewController)table).Model;
                    for (var section = 0; section < table.Root.Count; section++)
                    {
                        for (var row = 0; row < table.Root[section].Count; row++)
                        {
                            var cell = table.Root[section][row];
                            var (s, r) = (section, row);
                            Add(targets, text, depth, RowText(cell), cell, () => model.RowSelected(s, r));
                        }
                    }

                    return;
                case Label label:
                    var labelText = Text(label);
                    var tap = label.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null) Add(targets, text, depth, labelText, label, () => tap.SendTapped(label));
                    else if (!string.IsNullOrWhiteSpace(labelText)) text.AppendLine(new string(' ', depth * 2) + labelText);
                    return;
                case Button button:
                    Add(targets, text, depth, $"<{button.Text}>", button, button.SendClicked);
                    return;
                case SearchBar search:
                    Add(targets, text, depth, $"search: [{search.Text}] ({search.Placeholder})", search, null);
                    return;
                case Entry entry:
                    Add(targets, text, depth, $"entry: [{entry.Text}]", entry, null);
                    return;
                case Picker picker:
                    var chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                    Add(targets, text, depth, $"picker: {chosen}  choices: "
                        + string.Join(", ", picker.Items.Select((t, i) => $"{i}={t}")), picker, null);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning) text.AppendLine(new string(' ', depth * 2) + "(working...)");
                    return;
                case Image image:
                    text.AppendLine(new string(' ', depth * 2) + $"[picture: {Describe(image.Source)}]");
                    return;
                case ZXing.Net.Mobile.Forms.ZXingScannerView scanner:
                    text.AppendLine(new string(' ', depth * 2) + $"[camera: {(scanner.IsScanning && scanner.IsAnalyzing ? "scanning, use scan FILE.png" : "paused")}]");
                    return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, depth, text, targets);
            }
        }

        private void RenderList(ListView list, int depth, StringBuilder text, List<(object, Action)> targets)
        {
            if (list.HeaderElement != null) Walk(list.HeaderElement, depth, text, targets);
            if (list.IsPullToRefreshEnabled)
            {
                Add(targets, text, depth, list.IsRefreshing ? "(refreshing...)" : "(pull to refresh)", list, list.SendRefreshing);
            }

            var items = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    text.AppendLine(new string(' ', depth * 2) + $"-- {(group.HeaderContent as TextCell)?.Text} --");
                    for (var i = 0; i < group.Count; i++)
                    {
                        var (gi, ii, cell) = (g, i, group[i]);
                        RenderCell(cell, depth, text, targets, () => list.NotifyRowTapped(gi, ii, cell));
                    }
                }
            }
            else
            {
                for (var i = 0; i < items.Count; i++)
                {
                    var (index, cell) = (i, items[i]);
                    RenderCell(cell, depth, text, targets, () => list.NotifyRowTapped(index, cell));
                }
            }

            if (items.Count == 0) text.AppendLine(new string(' ', depth * 2) + "(empty list)");
        }

        private void RenderCell(Cell cell, int depth, StringBuilder text, List<(object, Action)> targets, Action tap)
        {
            // Every row of the list is made into a cell and sent Appearing when the screen is
            // rendered, where a phone's ListView makes and shows cells only as they scroll into
            // view; here each cell gets Appearing once, the first time it is rendered, and never
            // Disappearing.
            if (_appeared.Add(cell))
            {
                try
                {
                    cell.SendAppearing();
                }
                catch (Exception e)
                {
                    _phone.Print("[app error] " + e.Message);
                }
            }

            Add(targets, text, depth, RowText(cell), cell, tap);
            if (cell is ViewCell viewCell)
            {
                foreach (var nested in Descendants(viewCell.View).Where(d => d is ListView || d is Button || d is Picker))
                {
                    Walk(nested, depth + 2, text, targets);
                }
            }
        }

        private static string RowText(Cell cell)
        {
            if (cell is TextCell textCell) return textCell.Text;
            var view = (cell as ViewCell)?.View;
            var nestedLists = Descendants(view).OfType<ListView>().SelectMany(l => Descendants(l).Skip(1)).ToList();
            return string.Join(" | ", Descendants(view)
                .Where(d => !nestedLists.Contains(d) && d is Label && IsShown((VisualElement)d))
                .Select(d => Text((Label)d))
                .Where(t => !string.IsNullOrWhiteSpace(t)));
        }

        private static bool IsShown(VisualElement element)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsVisible) return false;
            }

            return true;
        }

        private static string TabName(Page tab)
        {
            var title = (tab as NavigationPage)?.CurrentPage.Title ?? tab.Title;
            return string.IsNullOrEmpty(title) ? (tab.IconImageSource as FileImageSource)?.File : title;
        }

        private static string Text(Label label)
        {
            var text = label.FormattedText?.ToString() ?? label.Text ?? "";
            return IconNames.TryGetValue(text, out var icon) ? $"[{icon}]" : text;
        }

        private static string Describe(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case StreamImageSource _: return "photo";
                default: return source == null ? "none" : source.GetType().Name;
            }
        }

        private static void Add(List<(object, Action)> targets, StringBuilder text, int depth, string label, object element, Action tap)
        {
            targets.Add((element, tap));
            text.AppendLine($"{new string(' ', depth * 2)}{targets.Count}) {label}");
        }

        private (object Element, Action Tap) Target(int number)
        {
            if (number < 1 || number > _targets.Count) throw new ArgumentException($"nothing numbered {number} on the screen");
            return _targets[number - 1];
        }

        public void Tap(int number)
        {
            var (element, tap) = Target(number);
            if (tap != null) tap();
            else if (element is VisualElement visual) visual.Focus();
        }

        /// <summary>
        /// Sets the whole text in one assignment, so TextChanged fires once with the final text,
        /// where typing on a phone changes it one character at a time; no keyboard opens and
        /// Completed is never sent.
        /// </summary>
        public void Type(int number, string text)
        {
            switch (Target(number).Element)
            {
                case InputView input: input.Text = text; break;
                default: throw new ArgumentException($"{number} takes no text");
            }
        }

        public void Pick(int number, int index)
        {
            // Sets SelectedIndex straight from the command, with no picker dialog for the user to
            // choose from.
            if (!(Target(number).Element is Picker picker)) throw new ArgumentException($"{number} is not a picker");
            picker.SelectedIndex = index;
        }
    }
}
