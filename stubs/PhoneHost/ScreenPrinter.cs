// Stand-in for the phone (host part only): renders the current page as text and acts on its numbered targets.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace PhoneHost;

public static class ScreenPrinter
{
    static readonly ConditionalWeakTable<object, View> ItemViews = new();
    static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!;

    /// <summary>The page on top: a modal, a pushed page, or the current ShellContent's page (created here if no renderer did yet).</summary>
    public static Page? CurrentPage(Window window)
    {
        if (window.Page?.Navigation.ModalStack.LastOrDefault() is { } modal) return modal;
        if (window.Page is Shell { CurrentItem.CurrentItem: { } section })
            return section.Navigation.NavigationStack.LastOrDefault(p => p != null) ?? ((IShellContentController)section.CurrentItem).GetOrCreateContent();
        return window.Page is NavigationPage nav ? nav.CurrentPage : window.Page;
    }

    /// <summary>Shows the current page's visible elements; entries, buttons, tap targets and list items get numbers.</summary>
    public static Screen Print(Window window, string? dialog)
    {
        var (screen, page, shell) = (new Screen(), CurrentPage(window), window.Page as Shell);
        screen.Lines.Add($"== {(shell != null ? $"{shell.GetType().Name} {shell.CurrentState?.Location} | " : "")}{page?.GetType().Name} \"{page?.Title}\" ==");
        if (shell?.CurrentItem is { Items.Count: > 1 } tabs)
            screen.Lines.Add("tabs: " + string.Join("  ", tabs.Items.Select((t, i) => $"({i + 1}) {t.Title}{(t == tabs.CurrentItem ? "*" : "")}")));
        if (page != null) screen.Walk(page, screen.Lines);
        if (dialog != null) screen.Lines.Add($"!! dialog: {dialog}  (the next line is the answer)");
        return screen;
    }

    /// <summary>Switches the current Shell item (the TabBar) to tab <paramref name="n"/>.</summary>
    public static void Tab(Window window, int n)
    {
        var bar = (window.Page as Shell)?.CurrentItem ?? throw new InvalidOperationException("no tabs on this screen");
        bar.CurrentItem = n >= 1 && n <= bar.Items.Count ? bar.Items[n - 1] : throw new ArgumentException($"no tab {n}");
    }

    public sealed class Screen
    {
        readonly List<object> _targets = new();
        RefreshView? _refresh;
        internal readonly List<string> Lines = new();
        public string Text => string.Join(Environment.NewLine, Lines);

        int Add(object target) { _targets.Add(target); return _targets.Count; }
        static string Clean(string? s) => Regex.Replace(s ?? "", @"[\uE000-\uF8FF]+", "[icon]").ReplaceLineEndings(" ").Trim();
        static string LabelText(Label l) => Clean(l.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : l.Text);
        static IEnumerable<Element> Children(Element e) => ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>();
        static IEnumerable<string> Texts(Element e) => e is VisualElement { IsVisible: false } ? []
            : e is Label l ? [LabelText(l)] : Children(e).SelectMany(Texts);

        internal void Walk(Element e, List<string> output)
        {
            if (e is VisualElement { IsVisible: false }) return; // IsVisible is read after bindings and DataTriggers applied
            switch (e)
            {
                case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    output.Add($"[{Add(v)}] tap \"{string.Join(" ", Texts(v))}\"");
                    return;
                case Label l:
                    if (LabelText(l) is { Length: > 0 } text) output.Add(text);
                    return;
                case Entry en:
                    var value = string.IsNullOrEmpty(en.Text) ? "(empty)" : en.IsPassword ? new string('*', en.Text.Length) : en.Text;
                    output.Add($"[{Add(en)}] entry{(string.IsNullOrEmpty(en.Placeholder) ? "" : $" \"{en.Placeholder}\"")} = {value}");
                    return;
                case Button b:
                    output.Add($"[{Add(b)}] button \"{Clean(b.Text)}\"{(b.IsEnabled ? "" : " (disabled)")}");
                    return;
                case RefreshView r:
                    _refresh ??= r;
                    output.Add(r.IsRefreshing ? "(refreshing...)" : "(pull to refresh: `refresh`)");
                    break;
                case CollectionView cv:
                    WalkItems(cv, output);
                    return;
            }
            foreach (var child in Children(e)) Walk(child, output);
        }

        void WalkItems(CollectionView cv, List<string> output)
        {
            // Only the Header, an EmptyView that is an element or a string, and the items are
            // printed here. A MAUI CollectionView also shows its Footer and renders a header or
            // empty view that is not a view through its template.
            WalkLoose(cv.Header, output);
            // Every item gets a view and is printed, and IsGrouped is not read. A MAUI
            // CollectionView realizes views only for items scrolled into sight, and when grouped
            // it treats each item as a group with its own header.
            var items = cv.ItemsSource?.Cast<object>().ToList() ?? [];
            if (items.Count == 0) WalkLoose(cv.EmptyView, output);
            foreach (var item in items)
            {
                // One view per item, as a renderer makes, parented to the list so RelativeSource bindings resolve.
                if (!ItemViews.TryGetValue(item, out var view) || view.Parent != cv)
                {
                    var template = cv.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(item, cv) : cv.ItemTemplate;
                    view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                    view.BindingContext = item;
                    view.Parent = cv;
                    ItemViews.AddOrUpdate(item, view);
                }
                var selected = cv.SelectedItem == item || cv.SelectedItems?.Contains(item) == true ? "*" : "";
                var head = cv.SelectionMode == SelectionMode.None ? "- " : $"[{Add(new ItemTarget(cv, item))}]{selected} select: ";
                var parts = new List<string>();
                Walk(view, parts);
                output.Add("  " + head + string.Join(" | ", parts));
            }
        }

        void WalkLoose(object? content, List<string> output)
        {
            if (content is Element el) Walk(el, output);
            else if (content is string s) output.Add(Clean(s));
        }

        T Target<T>(int n, string verb) where T : class =>
            n >= 1 && n <= _targets.Count && _targets[n - 1] is T t ? t : throw new ArgumentException($"no [{n}] to {verb} on this screen");

        public void Type(int n, string text) => Target<Entry>(n, "type into").Text = text;

        /// <summary>A button is clicked as a platform does (Command and Clicked); a tap target's recognizers get the internal SendTapped.</summary>
        public void Tap(int n)
        {
            var target = Target<View>(n, "tap");
            if (!target.IsEnabled) throw new InvalidOperationException($"[{n}] is disabled");
            if (target is Button b) ((IButtonController)b).SendClicked();
            else foreach (var tap in target.GestureRecognizers.OfType<TapGestureRecognizer>()) SendTapped.Invoke(tap, [target, null]);
        }

        /// <summary>Setting SelectedItem makes MAUI raise SelectionChanged and run SelectionChangedCommand.</summary>
        public void Select(int n)
        {
            var (cv, item) = Target<ItemTarget>(n, "select");
            // In Multiple mode each select adds the item again, even if it is already selected,
            // whereas tapping a selected item in MAUI deselects it.
            if (cv.SelectionMode == SelectionMode.Multiple) cv.SelectedItems.Add(item);
            else cv.SelectedItem = item;
        }

        /// <summary>Setting IsRefreshing makes the RefreshView run its Command, as a pull does.</summary>
        public void Refresh() => (_refresh ?? throw new InvalidOperationException("nothing to refresh on this screen")).IsRefreshing = true;

        sealed record ItemTarget(CollectionView List, object Item);
    }
}
