// Stands in for the Android host: starts the real App on the host platform, sends the page lifecycle a
// phone would, prints the current page as a numbered list of what a user sees, and carries out typed
// actions on it. Alerts, action sheets, prompts and an opened picker are answered by the next line.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using TelmeVia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TelmeVia.Host;

public sealed class AppHost
{
    static readonly HttpWatch http = new();
    readonly UiThread ui = new();
    readonly List<(Element Element, string Text)> elements = new();
    readonly Dictionary<Element, Element> parents = new();
    readonly HashSet<Picker> hookedPickers = new();
    List<Page> shown = new();
    object dialog;

    public PhoneServices Phone { get; } = new();

    public App App { get; private set; }

    /// <summary>
    /// Sets up Xamarin.Forms on the host platform, registers the phone's services, creates the App
    /// through its own constructor and sends it the start, as a phone's MainActivity would.
    /// </summary>
    public string Start()
    {
        ui.Invoke(() =>
        {
            var platform = new HostPlatform(ui);
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            DependencyService.RegisterSingleton<IToastService>(Phone);
            DependencyService.RegisterSingleton<IPhoneCallService>(Phone);
            DependencyService.RegisterSingleton<IUpdateAppService>(Phone);
            DependencyService.RegisterSingleton<IDeviceService>(Phone);
            DependencyService.RegisterSingleton<IUserContactsService>(Phone);
            DependencyService.RegisterSingleton<IProxyInfoProvider>(Phone);
            // A phone starts the app in a new process: no page of an earlier run still listens.
            ((IDictionary)typeof(MessagingCenter).GetField("_subscriptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MessagingCenter.Instance)).Clear();
            // On a phone the Android platform answers these signals with native dialogs; here the
            // arguments are only kept, the screen lists them, and the next typed line answers them
            // through Answer.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, Open);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, Open);
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, Open);
            App = new App();
            App.SendStart();
        });
        return Screen();
    }

    /// <summary>
    /// Opens a dialog that a page of this host's app asked for.
    /// </summary>
    void Open(Page page, object args)
    {
        Element root = page;
        while (root.Parent != null)
        {
            root = root.Parent;
        }
        if (root == App)
        {
            dialog = args;
        }
    }

    /// <summary>
    /// Carries out one typed action (or answers the open dialog with it; "show" only shows), waits
    /// until the app is idle and returns the screen.
    /// </summary>
    public string Do(string line)
    {
        line = line.Trim();
        string reply = null;
        if (dialog != null && line != "show")
        {
            ui.Invoke(() => Answer(line));
        }
        else
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.Length > 0 ? parts[0] : "show";
            var target = parts.Length > 1 ? parts[1] : null;
            var rest = parts.Length > 2 ? parts[2] : "";
            if (verb is "tap" or "enter" or "toggle" or "refresh" or "more" && rest != "")
            {
                // These name only an element, and a text may hold spaces.
                target += " " + rest;
            }
            if (verb == "wait")
            {
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(target ?? "1", CultureInfo.InvariantCulture)));
            }
            else
            {
                reply = ui.Invoke(() => Act(verb, target, rest));
            }
        }
        var screen = Screen();
        return reply == null ? screen : reply + "\n" + screen;
    }

    string Act(string verb, string target, string rest)
    {
        switch (verb)
        {
            case "show":
                return null;
            case "tab":
                var tabbed = Current().OfType<TabbedPage>().Last();
                tabbed.CurrentPage = tabbed.Children[int.Parse(target)];
                return null;
            case "back":
                var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
                if (modal != null)
                {
                    if (!modal.SendBackButtonPressed())
                    {
                        _ = App.MainPage.Navigation.PopModalAsync();
                    }
                }
                else if (!App.MainPage.SendBackButtonPressed())
                {
                    // A phone would pass the back press on to the activity and leave the app; here
                    // nothing changes beyond the message.
                    return "(the app would close)";
                }
                return null;
            case "sleep":
                App.SendSleep();
                return null;
            case "resume":
                App.SendResume();
                return null;
            case "refresh":
                Near<RefreshView>(target).IsRefreshing = true;
                return null;
            case "more":
                var list = Near<ItemsView>(target);
                var count = ((IEnumerable)list.ItemsSource)?.Cast<object>().Count() ?? 0;
                // Both events are raised whatever RemainingItemsThreshold is, even at its default
                // of -1, and without any scrolling, where a phone's renderer raises them only as
                // the list is scrolled near its end.
                list.SendRemainingItemsThresholdReached();
                list.SendScrolled(new ItemsViewScrolledEventArgs { LastVisibleItemIndex = Math.Max(0, count - 1) });
                return null;
        }
        var element = Find(target);
        switch (verb)
        {
            case "tap":
                if (element is Button button && button.IsEnabled)
                {
                    ((IButtonController)button).SendClicked();
                    return null;
                }
                var tapped = Ancestry(element).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                if (tapped == null)
                {
                    return "(nothing to tap there)";
                }
                if (!tapped.IsEnabled)
                {
                    return "(disabled)";
                }
                tapped.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tapped);
                return null;
            case "swipe":
                var direction = Enum.Parse<SwipeDirection>(rest, true);
                var swiped = Ancestry(element).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any(g => g.Direction.HasFlag(direction)));
                if (swiped == null)
                {
                    return "(nothing to swipe there)";
                }
                swiped.GestureRecognizers.OfType<SwipeGestureRecognizer>().First(g => g.Direction.HasFlag(direction)).SendSwiped(swiped, direction);
                return null;
            case "type":
                ((dynamic)element).Text = rest;
                return null;
            case "enter":
                if (element is SearchBar searchBar)
                {
                    ((ISearchBarController)searchBar).OnSearchButtonPressed();
                }
                else
                {
                    ((Entry)element).SendCompleted();
                }
                return null;
            case "pick":
                if (element is DatePicker datePicker)
                {
                    datePicker.Date = DateTime.Parse(rest, CultureInfo.InvariantCulture);
                }
                else
                {
                    ((Picker)element).SelectedIndex = int.Parse(rest);
                }
                return null;
            case "toggle":
                if (element is Switch toggle)
                {
                    toggle.IsToggled = !toggle.IsToggled;
                }
                else
                {
                    ((CheckBox)element).IsChecked = !((CheckBox)element).IsChecked;
                }
                return null;
        }
        return "(unknown action " + verb + ")";
    }

    void Answer(string line)
    {
        var open = dialog;
        dialog = null;
        switch (open)
        {
            case AlertArguments alert:
                alert.SetResult(alert.Accept != null && line != alert.Cancel && line != "2");
                break;
            case ActionSheetArguments sheet:
                var buttons = sheet.Buttons.ToList();
                sheet.SetResult(int.TryParse(line, out var n) && n >= 1 && n <= buttons.Count ? buttons[n - 1] : line);
                break;
            case PromptArguments prompt:
                prompt.SetResult(line == prompt.Cancel ? null : line);
                break;
            case Picker picker:
                // A line that is neither a number nor an item gives IndexOf's -1 and clears the
                // selection, where dismissing a phone's picker dialog leaves the selection as it
                // was.
                picker.SelectedIndex = int.TryParse(line, out var index) ? index : picker.Items.IndexOf(line);
                break;
        }
    }

    /// <summary>
    /// The element and those it stands in, innermost first (a list's rows stand in the list).
    /// </summary>
    IEnumerable<Element> Ancestry(Element element)
    {
        for (var e = element; e != null; e = parents.TryGetValue(e, out var parent) ? parent : e.Parent)
        {
            yield return e;
        }
    }

    T Near<T>(string target) where T : Element =>
        target == null
            ? elements.Select(e => e.Element).OfType<T>().First()
            : Ancestry(Find(target)).OfType<T>().FirstOrDefault() ?? throw new InvalidOperationException("no " + typeof(T).Name + " at " + target);

    /// <summary>
    /// The element with that number in the last listing, or the one whose text is exactly that
    /// ("quoted" when the text is a number).
    /// </summary>
    public Element Find(string target)
    {
        if (int.TryParse(target, out var number) && number >= 1 && number <= elements.Count)
        {
            return elements[number - 1].Element;
        }
        if (target.Length > 1 && target.StartsWith('"') && target.EndsWith('"'))
        {
            target = target[1..^1];
        }
        var matches = elements.Where(e => Texts(e.Element).Contains(target)).Select(e => e.Element).ToList();
        if (matches.Count > 1)
        {
            matches = matches.Where(e => e is Button || e is InputView || e is Picker || e is Switch || e is CheckBox
                || (e as View)?.GestureRecognizers.Count > 0).ToList();
        }
        return matches.Count == 1 ? matches[0] : throw new InvalidOperationException($"{matches.Count} elements match \"{target}\"");
    }

    static IEnumerable<string> Texts(Element e) => e switch
    {
        Label label => new[] { label.Text ?? label.FormattedText?.ToString() },
        Button button => new[] { button.Text },
        Entry entry => new[] { entry.Text, entry.Placeholder },
        SearchBar bar => new[] { bar.Text, bar.Placeholder },
        Editor editor => new[] { editor.Text, editor.Placeholder },
        Picker picker => new[] { picker.Title, picker.SelectedItem == null ? null : picker.ItemDisplayBinding == null ? picker.SelectedItem.ToString() : picker.Items[picker.SelectedIndex] },
        _ => Array.Empty<string>(),
    };

    /// <summary>
    /// The pages on screen, outermost first: the main page, the modal on top, and inside them the
    /// navigation stack's current page and a tabbed page's current tab.
    /// </summary>
    List<Page> Current()
    {
        var pages = new List<Page>();
        var page = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
        if (page != App.MainPage)
        {
            pages.Add(App.MainPage);
        }
        while (page != null)
        {
            pages.Add(page);
            page = page switch
            {
                NavigationPage nav => nav.CurrentPage,
                TabbedPage tabs => tabs.CurrentPage,
                _ => null,
            };
        }
        return pages;
    }

    /// <summary>
    /// Waits until the app has nothing left to do: no work queued on the UI thread or the thread
    /// pool, no request under way, the pages on screen told they appear, for a tenth of a second in
    /// a row.
    /// </summary>
    void Settle()
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        var quietSince = DateTime.UtcNow;
        while (DateTime.UtcNow < deadline)
        {
            if (ui.Idle && http.Idle && ThreadPool.PendingWorkItemCount == 0 && !ui.Invoke(UpdateShown))
            {
                if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(100))
                {
                    return;
                }
            }
            else
            {
                quietSince = DateTime.UtcNow;
            }
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Sends Appearing to pages that came on screen and Disappearing to those that left; true when
    /// anything changed.
    /// </summary>
    bool UpdateShown()
    {
        var now = Current();
        var changed = false;
        foreach (var page in shown.Where(p => !now.Contains(p)).Reverse())
        {
            page.SendDisappearing();
            changed = true;
        }
        foreach (var page in now.Where(p => !shown.Contains(p)))
        {
            // A phone's renderers enable the page and send Appearing and Disappearing; here they
            // follow only from comparing the pages on screen while Settle runs, so a page pushed
            // and popped between two checks hears neither.
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            changed = true;
        }
        shown = now;
        return changed;
    }

    /// <summary>
    /// Waits for the app to be idle, then lists the screen; the list's numbers are what actions name.
    /// </summary>
    public string Screen()
    {
        Settle();
        return ui.Invoke(() =>
        {
            elements.Clear();
            parents.Clear();
            var text = new StringBuilder();
            var pages = Current();
            var top = pages.Last();
            var tabs = pages.OfType<TabbedPage>().LastOrDefault();
            text.AppendLine("== " + top.Title + " ==");
            if (tabs != null)
            {
                text.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select((c, i) => i + ":" + c.Title + (c == tabs.CurrentPage ? "*" : ""))));
            }
            var titleView = pages.Select(NavigationPage.GetTitleView).LastOrDefault(v => v != null);
            if (titleView != null)
            {
                Walk(titleView, null, text, 0);
                text.AppendLine("--");
            }
            if (top is ContentPage content && content.Content != null)
            {
                Walk(content.Content, null, text, 0);
            }
            switch (dialog)
            {
                case AlertArguments alert:
                    text.AppendLine($"!! {alert.Title}: {alert.Message} [{alert.Accept}]" + (alert.Cancel == null ? "" : $" [{alert.Cancel}]"));
                    break;
                case ActionSheetArguments sheet:
                    text.AppendLine($"!! {sheet.Title}: " + string.Join(" ", sheet.Buttons.Select((b, i) => $"{i + 1}.[{b}]")) + $" [{sheet.Cancel}]");
                    break;
                case PromptArguments prompt:
                    text.AppendLine($"!! {prompt.Title}: {prompt.Message} (type the answer, or {prompt.Cancel})");
                    break;
                case Picker picker:
                    text.AppendLine($"!! {picker.Title}: " + string.Join(" ", picker.Items.Select((item, i) => $"{i}.[{item}]")));
                    break;
            }
            return text.ToString();
        });
    }

    void Add(Element element, Element parent, string text, StringBuilder output, int depth)
    {
        elements.Add((element, text));
        if (parent != null)
        {
            parents[element] = parent;
        }
        output.Append(new string(' ', depth * 2)).Append(elements.Count).Append(". ").AppendLine(Show(text));
    }

    /// <summary>
    /// Icon-font glyphs (private-use characters) are shown by their code, e.g. &lt;e643&gt;.
    /// </summary>
    static string Show(string text) =>
        string.Concat((text ?? "").Select(c => c >= '\ue000' && c <= '\uf8ff' ? $"<{(int)c:x4}>" : c.ToString()));

    void Walk(Element element, Element parent, StringBuilder output, int depth)
    {
        if (element is Picker opened && hookedPickers.Add(opened))
        {
            // Only a Focus() call from the app opens a picker as a dialog here; a "tap" on a
            // picker never opens it, unlike a touch on a phone.
            opened.FocusChangeRequested += (s, e) => { if (e.Focus) dialog = opened; };
        }
        // Only IsVisible hides an element: with no layout, views that a phone's screen would clip,
        // scroll away or cover are still listed and can be acted on.
        if (element is VisualElement visual && !visual.IsVisible)
        {
            return;
        }
        if (parent != null && !parents.ContainsKey(element))
        {
            parents[element] = parent;
        }
        var tappable = (element as View)?.GestureRecognizers.Count > 0;
        switch (element)
        {
            case Label label:
                var labelText = label.FormattedText?.ToString() ?? label.Text;
                if (!string.IsNullOrEmpty(labelText))
                {
                    Add(label, parent, labelText + (tappable ? " (tap)" : ""), output, depth);
                }
                return;
            case Button button:
                Add(button, parent, "[" + button.Text + "]", output, depth);
                return;
            case Entry entry:
                Add(entry, parent, $"<entry {entry.Placeholder}: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text)}>" + (entry.IsEnabled ? "" : " (disabled)"), output, depth);
                return;
            case SearchBar bar:
                Add(bar, parent, $"<search {bar.Placeholder}: {bar.Text}>", output, depth);
                return;
            case Editor editor:
                Add(editor, parent, $"<editor {editor.Placeholder}: {editor.Text}>", output, depth);
                return;
            case Picker picker:
                Add(picker, parent, $"<picker {picker.Title}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")}> ({string.Join(" | ", picker.Items)})", output, depth);
                return;
            case DatePicker date:
                Add(date, parent, $"<date {date.Date.ToString(date.Format)}>", output, depth);
                return;
            case Switch toggle:
                Add(toggle, parent, "<switch " + (toggle.IsToggled ? "on>" : "off>"), output, depth);
                return;
            case CheckBox check:
                Add(check, parent, check.IsChecked ? "[x]" : "[ ]", output, depth);
                return;
            case Slider slider:
                Add(slider, parent, $"<slider {slider.Value:0}/{slider.Maximum:0}>", output, depth);
                return;
            case WebView web:
                Add(web, parent, "<web " + (web.Source as UrlWebViewSource)?.Url + ">", output, depth);
                return;
            case RefreshView refresh:
                Add(refresh, parent, "<refreshable>", output, depth);
                Walk(refresh.Content, refresh, output, depth + 1);
                return;
            case ItemsView items:
                // Every item gets a row, made anew from the template at each listing, where a
                // phone realizes only rows in view and reuses them; state a row holds outside its
                // binding does not last from one screen to the next.
                var rows = ((IEnumerable)items.ItemsSource)?.Cast<object>().ToList() ?? new List<object>();
                if (items is StructuredItemsView { Header: View header })
                {
                    Walk(header, items, output, depth);
                }
                Add(items, parent, $"<list {rows.Count} rows>", output, depth);
                if (rows.Count == 0 && items.EmptyView is string empty)
                {
                    output.Append(new string(' ', depth * 2 + 2)).AppendLine(empty);
                }
                foreach (var row in rows)
                {
                    Walk(Row(items.ItemTemplate, row), items, output, depth + 1);
                }
                if (items is StructuredItemsView { Footer: View footer })
                {
                    Walk(footer, items, output, depth);
                }
                return;
            case ListView listView:
                var cells = ((IEnumerable)listView.ItemsSource)?.Cast<object>().ToList() ?? new List<object>();
                Add(listView, parent, $"<list {cells.Count} rows>", output, depth);
                foreach (var cell in cells)
                {
                    Walk(Row(listView.ItemTemplate, cell), listView, output, depth + 1);
                }
                return;
            case TableView table:
                foreach (var cell in table.Root.SelectMany(section => section))
                {
                    Walk(cell, table, output, depth);
                }
                return;
            case ViewCell viewCell:
                Walk(viewCell.View, viewCell, output, depth);
                return;
            case TextCell textCell:
                Add(textCell, parent, textCell.Text + " " + textCell.Detail, output, depth);
                return;
            case Image or BoxView or FFImageLoading.Forms.CachedImage when tappable:
                Add(element, parent, "[image] (tap)", output, depth);
                return;
            case ContentView contentView:
                Walk(contentView.Content, element, output, depth);
                return;
            case ScrollView scroll:
                Walk(scroll.Content, element, output, depth);
                return;
            case Layout<View> layout:
                foreach (var child in layout.Children.ToList())
                {
                    Walk(child, element, output, depth);
                }
                return;
        }
    }

    /// <summary>
    /// One row of a list, made from its template with the item as BindingContext.
    /// </summary>
    static Element Row(DataTemplate template, object item)
    {
        if (template is DataTemplateSelector selector)
        {
            template = selector.SelectTemplate(item, null);
        }
        var row = template == null ? new Label { Text = item?.ToString() } : (Element)template.CreateContent();
        row.BindingContext = item;
        return row;
    }
}
