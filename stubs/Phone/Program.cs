// Stands in for the phone's screen and touch: the device that starts the app as Android does and
// turns typed commands (one a line on standard input) into taps, typing, keys, network switches
// and push messages, printing what is on the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using MileageBook.Approval.Forms.Connection;
using MileageBook.Approval.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;

namespace Phone
{
    static class Program
    {
        const string EndMarker = "--- end ---";
        static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(10);

        static bool inBackground;
        static int errorsShown;

        static int Main(string[] args)
        {
            if (args.Length > 0)
                ConnectionManager.ServerAddress = args[0];

            // Android gives every app its personal folder; here it is the one under $HOME that
            // .NET names for SpecialFolder.Personal, made if missing (else the path comes back empty).
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);

            AndroidPhone.Start();
            Step(() => AndroidPhone.Launch(typeof(MileageBookApprovalApp.App).Assembly));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (line == "quit")
                    break;
                Step(() => Execute(line));
            }

            Console.Out.Flush();
            // The main thread of the app is not ours to stop: leave the process as the phone is
            // switched off.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// Runs one command, lets the app's queued work run until it is idle, then prints the
        /// screen and the end marker.
        /// </summary>
        static void Step(Action command)
        {
            var output = new StringBuilder();
            try
            {
                command();
            }
            catch (Exception e)
            {
                output.AppendLine("error: " + MessageOf(e));
            }
            // As a person waits while a spinner turns, the phone waits (within the bound) until
            // the screen shows none.
            var deadline = DateTime.UtcNow + MaxWait;
            AndroidPhone.RunUntilIdle(MaxWait);
            while (DateTime.UtcNow < deadline && ShowsBusy())
            {
                Thread.Sleep(50);
                AndroidPhone.RunUntilIdle(deadline - DateTime.UtcNow);
            }

            try
            {
                // The map views hand out their maps on the main queue, before the screen is read.
                AndroidPhone.Run(AskShownMaps);
                AndroidPhone.Run(() =>
                {
                    lock (AndroidPhone.Errors)
                    {
                        while (errorsShown < AndroidPhone.Errors.Count)
                            output.AppendLine("error: " + MessageOf(AndroidPhone.Errors[errorsShown++]));
                    }
                    WriteScreen(output);
                });
            }
            catch (Exception e)
            {
                output.AppendLine("error: " + MessageOf(e));
            }
            Console.Write(output.ToString());
            Console.WriteLine(EndMarker);
        }

        static bool ShowsBusy()
        {
            bool busy = false;
            try
            {
                AndroidPhone.Run(() =>
                {
                    var page = inBackground ? null : ShownPage();
                    busy = page != null && Walk(page).Any(e => e is ActivityIndicator indicator && indicator.IsRunning || e is ListView list && list.IsRefreshing);
                });
            }
            catch (Exception)
            {
            }
            return busy;
        }

        static string MessageOf(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            return OneLine(e.GetType().Name + ": " + e.Message);
        }

        static void Execute(string line)
        {
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();

            switch (verb)
            {
                case "screen":
                    return;
                case "home":
                    AndroidPhone.Run(AndroidPhone.Home);
                    inBackground = true;
                    return;
                case "resume":
                    AndroidPhone.Run(AndroidPhone.Resume);
                    inBackground = false;
                    return;
                case "offline":
                    AndroidPhone.Run(() => AndroidPhone.Online = false);
                    return;
                case "online":
                    AndroidPhone.Run(() => AndroidPhone.Online = true);
                    return;
                case "push":
                    AndroidPhone.Run(() => AndroidPhone.Push(rest));
                    return;
            }

            if (inBackground)
                throw new InvalidOperationException("the app is in the background (resume it first)");

            switch (verb)
            {
                case "answer":
                    AndroidPhone.Run(() => AndroidPhone.Answer(Unquote(rest)));
                    return;
                case "back":
                    AndroidPhone.Run(AndroidPhone.Back);
                    return;
            }

            if (AndroidPhone.OpenAlert != null || AndroidPhone.OpenActionSheet != null)
                throw new InvalidOperationException("a dialog is open (answer it first)");

            switch (verb)
            {
                case "tap":
                    AndroidPhone.Run(() => Tap(rest));
                    return;
                case "type":
                    AndroidPhone.Run(() => Type(rest));
                    return;
                case "pick":
                    AndroidPhone.Run(() => Pick(Unquote(rest)));
                    return;
                case "refresh":
                    AndroidPhone.Run(Refresh);
                    return;
                case "swipe":
                    if (rest != "right")
                        throw new ArgumentException("only 'swipe right' is known");
                    AndroidPhone.Run(SwipeRight);
                    return;
                default:
                    throw new ArgumentException("unknown command: " + verb);
            }
        }

        // ---------------------------------------------------------------- what is shown

        /// <summary>
        /// The page on the screen: the top modal page, else the navigation stack's top page, else
        /// MainPage; a NavigationPage shows its CurrentPage.
        /// </summary>
        static Page ShownPage()
        {
            var main = Xamarin.Forms.Application.Current?.MainPage;
            if (main == null)
                return null;
            var page = main.Navigation.ModalStack.LastOrDefault()
                ?? main.Navigation.NavigationStack.LastOrDefault()
                ?? main;
            while (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                page = navigationPage.CurrentPage;
            return page;
        }

        static bool HasNavigationBar(Page page)
        {
            return page.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(page);
        }

        /// <summary>A list row: its cell, whether it is a group header, and where it stands.</summary>
        struct Row
        {
            public Cell Cell;
            public bool IsHeader;
            public int Group;
            public int Index;
        }

        /// <summary>
        /// The rows of a list, each cell made from its template with its item; as on Android, none
        /// unless the list's native list view has an adapter.
        /// </summary>
        static IEnumerable<Row> Rows(ListView listView)
        {
            if ((AndroidPhone.GetRenderer(listView) as ViewRenderer<ListView, Android.Widget.ListView>)?.Control?.Adapter == null)
                yield break;
            // Every row is listed, where a phone's list view lays out only the rows that fit on
            // the screen and needs scrolling for the rest.
            var items = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            if (!listView.IsGroupingEnabled)
            {
                for (int i = 0; i < items.Count; i++)
                    yield return new Row { Cell = items[i], Index = i };
                yield break;
            }
            for (int g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                if (group.HeaderContent != null)
                    yield return new Row { Cell = group.HeaderContent, IsHeader = true, Group = g, Index = -1 };
                for (int i = 0; i < group.Count; i++)
                    yield return new Row { Cell = group[i], Group = g, Index = i };
            }
        }

        static IEnumerable<Element> Children(Element element)
        {
            if (element is ListView listView)
                return Rows(listView).Select(r => (Element)r.Cell);
            if (element is ViewCell viewCell)
                return viewCell.View == null ? Enumerable.Empty<Element>() : new Element[] { viewCell.View };
            return ((IElementController)element).LogicalChildren;
        }

        /// <summary>
        /// IsVisible alone decides here; on a phone an element is also hidden when it is scrolled
        /// away, covered, transparent or of zero size.
        /// </summary>
        static bool IsShown(Element element)
        {
            return !(element is VisualElement visual) || visual.IsVisible;
        }

        /// <summary>Every visible element under root (root included), in screen order.</summary>
        static IEnumerable<Element> Walk(Element root)
        {
            if (root == null || !IsShown(root))
                yield break;
            yield return root;
            foreach (var child in Children(root).ToList())
                foreach (var element in Walk(child))
                    yield return element;
        }

        static string FileOf(ImageSource source)
        {
            return (source as FileImageSource)?.File;
        }

        static string TextOf(Label label)
        {
            return OneLine(label.FormattedText != null ? label.FormattedText.ToString() : label.Text);
        }

        static string OneLine(string text)
        {
            return text == null ? "" : Regex.Replace(text, @"\s+", " ").Trim();
        }

        /// <summary>The nearest of element and its parents that takes a tap gesture.</summary>
        static View TapTarget(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return view;
            }
            return null;
        }

        // ---------------------------------------------------------------- screen

        static void WriteScreen(StringBuilder output)
        {
            if (inBackground)
            {
                output.AppendLine("home: the app is in the background");
            }
            else
            {
                var page = ShownPage();
                if (page != null)
                {
                    output.AppendLine("page: " + page.GetType().Name);
                    if (HasNavigationBar(page))
                    {
                        if (!string.IsNullOrEmpty(page.Title))
                            output.AppendLine("title: " + OneLine(page.Title));
                        foreach (var item in page.ToolbarItems)
                            output.AppendLine("toolbar: [" + OneLine(item.Text) + "]");
                    }
                    WriteElements(page, output);
                }

                var alert = AndroidPhone.OpenAlert;
                if (alert != null)
                    output.AppendLine("dialog: " + OneLine(alert.Title) + " | " + OneLine(alert.Message) + " |" + Buttons(alert.Accept, alert.Cancel));
                var sheet = AndroidPhone.OpenActionSheet;
                if (sheet != null)
                    output.AppendLine("dialog: " + OneLine(sheet.Title) + " |  |" + Buttons((sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).ToArray()));
            }

            foreach (var notification in AndroidPhone.PostedNotifications)
                output.AppendLine("notification: " + OneLine(notification.Title) + " | " + OneLine(notification.Text));
            foreach (var intent in AndroidPhone.StartedIntents)
                output.AppendLine("opened: " + (intent.Data != null ? intent.Data.ToString() : intent.ToString()));
        }

        static string Buttons(params string[] buttons)
        {
            return string.Concat(buttons.Where(b => b != null).Select(b => " [" + OneLine(b) + "]"));
        }

        static void WriteElements(Element root, StringBuilder output)
        {
            if (root == null || !IsShown(root))
                return;

            if (root is ListView listView)
            {
                if (listView.IsRefreshing)
                    output.AppendLine("busy: refreshing");
                foreach (var row in Rows(listView).ToList())
                {
                    var parts = new List<string>();
                    foreach (var element in Walk(row.Cell))
                    {
                        var line = Describe(element);
                        if (line != null)
                            parts.Add(line.Substring(line.IndexOf(": ") + 2));
                    }
                    if (row.Cell is TextCell textCell)
                        parts.AddRange(new[] { OneLine(textCell.Text), OneLine(textCell.Detail) }.Where(t => t.Length > 0));
                    output.AppendLine("  " + (row.IsHeader ? "group: " : "row: ") + string.Join(" | ", parts));
                }
                return;
            }

            var description = Describe(root);
            if (description != null)
                output.AppendLine(description);
            if (root is Map map)
                WriteMap(map, output);

            foreach (var child in Children(root).ToList())
                WriteElements(child, output);
        }

        /// <summary>One line for what a person sees of this element alone, or null.</summary>
        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    var text = TextOf(label);
                    return text.Length == 0 ? null : "label: " + text;
                case Entry entry:
                    return "entry: " + Field(entry.Placeholder, entry.IsPassword ? new string('•', (entry.Text ?? "").Length) : entry.Text);
                case Editor editor:
                    return "entry: " + Field(editor.Placeholder, editor.Text);
                case Button button:
                    var caption = OneLine(button.Text);
                    if (caption.Length == 0)
                        caption = FileOf(button.ImageSource) ?? "";
                    return "button: [" + caption + "]" + (button.IsEnabled ? "" : " (disabled)");
                case ImageButton imageButton:
                    return "button: [" + FileOf(imageButton.Source) + "]" + (imageButton.IsEnabled ? "" : " (disabled)");
                case Image image:
                    return TapTarget(image) != null && FileOf(image.Source) != null ? "image: [" + FileOf(image.Source) + "]" : null;
                case WebView webView:
                    var html = (webView.Source as HtmlWebViewSource)?.Html;
                    // Only the HTML's text is read, with tags, styles and scripts stripped. A
                    // phone's web view would lay out the page and run its scripts, and would load
                    // a URL source, which is printed here as it is.
                    var shown = html != null ? OneLine(System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, @"<(style|script)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]*>", " "))) : (webView.Source as UrlWebViewSource)?.Url;
                    return string.IsNullOrEmpty(shown) ? null : "web: " + shown;
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "busy: ..." : null;
            }
            return null;
        }

        static string Field(string placeholder, string value)
        {
            return (string.IsNullOrEmpty(placeholder) ? "" : OneLine(placeholder) + " ") + "= " + (value ?? "");
        }

        /// <summary>The Google map each shown map element's view handed out.</summary>
        static readonly Dictionary<Map, GoogleMap> googleMaps = new Dictionary<Map, GoogleMap>();

        sealed class MapReady : Java.Lang.Object, IOnMapReadyCallback
        {
            readonly Map map;

            public MapReady(Map map)
            {
                this.map = map;
            }

            public void OnMapReady(GoogleMap googleMap)
            {
                googleMaps[map] = googleMap;
            }
        }

        /// <summary>Asks the map view of each map on the screen for its map, as an app would.</summary>
        static void AskShownMaps()
        {
            var page = inBackground ? null : ShownPage();
            if (page == null)
                return;
            foreach (var map in Walk(page).OfType<Map>().Where(m => !googleMaps.ContainsKey(m)))
            {
                var renderer = AndroidPhone.GetRenderer(map) as ViewRenderer<Xamarin.Forms.View, Android.Views.View>;
                (renderer?.Control as MapView)?.GetMapAsync(new MapReady(map));
            }
        }

        /// <summary>The route (its lines' points) and markers the platform's map holds.</summary>
        static void WriteMap(Map map, StringBuilder output)
        {
            if (!googleMaps.TryGetValue(map, out var googleMap))
                return;
            var lines = googleMap.Polylines.Where(l => l.Visible && l.Points.Count > 0).ToList();
            if (lines.Count == 0)
                output.AppendLine("map: no route");
            foreach (var line in lines)
            {
                var points = line.Points;
                output.AppendLine("map: route " + points.Count + " points " + Point(points[0]) + " -> " + Point(points[points.Count - 1]));
            }
            foreach (var marker in googleMap.Markers)
                output.AppendLine("marker: " + OneLine(marker.Title) + " | " + OneLine(marker.Snippet));
        }

        static string Point(LatLng point)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.######}, {1:0.######})", point.Latitude, point.Longitude);
        }

        // ---------------------------------------------------------------- commands

        static Page PageOnScreen()
        {
            return ShownPage() ?? throw new InvalidOperationException("no page is shown");
        }

        /// <summary>"text [n]": the text (may be quoted) and the 1-based match number.</summary>
        static (string Text, int N) TextAndNumber(string rest)
        {
            var match = Regex.Match(rest, @"^(.*\S)\s+(\d+)$");
            if (match.Success && !(rest.StartsWith("\"") && rest.EndsWith("\"")))
                return (Unquote(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
            return (Unquote(rest), 1);
        }

        static string Unquote(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
                return text.Substring(1, text.Length - 2);
            return text;
        }

        static void Tap(string rest)
        {
            var (text, n) = TextAndNumber(rest);
            var page = PageOnScreen();
            var targets = new List<Action>();

            if (HasNavigationBar(page))
            {
                foreach (var item in page.ToolbarItems.Where(i => OneLine(i.Text) == text))
                    targets.Add(((IMenuItemController)item).Activate);
            }

            foreach (var element in Walk(page))
            {
                switch (element)
                {
                    case Button button:
                        if (OneLine(button.Text) == text || FileOf(button.ImageSource) == text)
                            targets.Add(button.SendClicked);
                        break;
                    case ImageButton imageButton:
                        if (FileOf(imageButton.Source) == text)
                            targets.Add(imageButton.SendClicked);
                        break;
                    case Label label:
                        if (TextOf(label) == text)
                            AddTapTarget(label, targets);
                        break;
                    case Image image:
                        if (FileOf(image.Source) == text)
                            AddTapTarget(image, targets);
                        break;
                }
            }

            if (targets.Count == 0)
                throw new InvalidOperationException("nothing to tap shows '" + text + "'");
            if (n < 1 || n > targets.Count)
                throw new InvalidOperationException("'" + text + "' shows " + targets.Count + " time(s), not " + n);
            // The chosen target is invoked directly: a button's click, a toolbar item's activation
            // or a view's tap recognizers, with no touch events through the native views as on a
            // phone.
            targets[n - 1]();
        }

        static void AddTapTarget(Element element, List<Action> targets)
        {
            var view = TapTarget(element);
            if (view == null)
                return;
            // Each tap recognizer fires on this one tap, so a recognizer that asks for two or more
            // taps fires too, unlike on a phone.
            targets.Add(() =>
            {
                foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    gesture.SendTapped(view);
            });
        }

        /// <summary>
        /// "placeholder text": the field with that placeholder (the longest that fits, or quoted;
        /// "" or no known placeholder at all picks the one field that has none).
        /// </summary>
        static void Type(string rest)
        {
            var fields = Walk(PageOnScreen()).OfType<InputView>().Where(f => f is Entry || f is Editor).ToList();
            InputView field;
            string text;

            var quoted = Regex.Match(rest, "^\"([^\"]*)\"\\s?(.*)$", RegexOptions.Singleline);
            if (quoted.Success)
            {
                var placeholder = quoted.Groups[1].Value;
                field = fields.FirstOrDefault(f => (f.Placeholder ?? "") == placeholder)
                    ?? throw new InvalidOperationException("no field shows the placeholder '" + placeholder + "'");
                text = quoted.Groups[2].Value;
            }
            else
            {
                field = fields
                    .Where(f => !string.IsNullOrEmpty(f.Placeholder) && (rest == f.Placeholder || rest.StartsWith(f.Placeholder + " ")))
                    .OrderByDescending(f => f.Placeholder.Length)
                    .FirstOrDefault();
                if (field != null)
                {
                    text = rest.Substring(field.Placeholder.Length).TrimStart();
                }
                else
                {
                    var unnamed = fields.Where(f => string.IsNullOrEmpty(f.Placeholder)).ToList();
                    if (unnamed.Count != 1)
                        throw new InvalidOperationException("no field shows a placeholder that '" + rest + "' starts with");
                    field = unnamed[0];
                    text = rest;
                }
            }

            if (!field.IsEnabled)
                throw new InvalidOperationException("the field is not enabled");

            // The whole text is set in one assignment between focus and unfocus. A phone keyboard
            // changes the field one character at a time, and each change raises its own
            // TextChanged.
            AndroidPhone.Focus(field, true);
            field.Text = text;
            AndroidPhone.Focus(field, false);
        }

        static void Pick(string text)
        {
            foreach (var listView in Walk(PageOnScreen()).OfType<ListView>().ToList())
            {
                foreach (var row in Rows(listView).Where(r => !r.IsHeader).ToList())
                {
                    var shown = Walk(row.Cell).Select(Describe).Where(d => d != null);
                    if (row.Cell is TextCell textCell)
                        shown = shown.Concat(new[] { textCell.Text ?? "", textCell.Detail ?? "" });
                    if (shown.Any(s => s.Contains(text)))
                    {
                        // The row's tap goes to the Forms list directly, not through the native
                        // list view's item click as a finger's tap would.
                        listView.NotifyRowTapped(row.Group, row.Index, row.Cell);
                        return;
                    }
                }
            }
            throw new InvalidOperationException("no list row shows '" + text + "'");
        }

        /// <summary>Pulls the shown list down, as the platform's refresh layout reports it.</summary>
        static void Refresh()
        {
            var listView = Walk(PageOnScreen()).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled)
                ?? throw new InvalidOperationException("no list on the screen can be pulled to refresh");
            if (listView.IsRefreshing)
                return;
            ((IListViewController)listView).SendRefreshing();
        }

        /// <summary>
        /// A fast finger movement to the right, given as a down/up pair of touch events to the
        /// outermost swipe-handling view of the page that has a renderer.
        /// </summary>
        static void SwipeRight()
        {
            var page = PageOnScreen();
            var queue = new Queue<Element>(new Element[] { page });
            while (queue.Count > 0)
            {
                var element = queue.Dequeue();
                if (!IsShown(element))
                    continue;
                if ((element is MBStackLayout || element is MBRelativeLayout) && AndroidPhone.GetRenderer((VisualElement)element) is var renderer && renderer != null)
                {
                    long downTime = Environment.TickCount64;
                    // Only a down and an up are sent, with no moves between them, which is all the
                    // gesture detector here reads. That is 300 px right and 10 px down in 100 ms,
                    // so 3000 and 100 pixels per second.
                    renderer.View.DispatchTouchEvent(MotionEvent.Obtain(downTime, downTime, MotionEventActions.Down, 40, 400, 0));
                    renderer.View.DispatchTouchEvent(MotionEvent.Obtain(downTime, downTime + 100, MotionEventActions.Up, 340, 410, 0));
                    return;
                }
                foreach (var child in Children(element))
                    queue.Enqueue(child);
            }
            throw new InvalidOperationException("nothing on the screen takes a swipe");
        }
    }
}
