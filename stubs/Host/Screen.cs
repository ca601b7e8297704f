// Stand-in for the phone platform (Android with Xamarin's renderers), which cannot run here:
// the phone's screen as text. It lists what the shown page holds, numbers each thing a finger
// could use, and runs one command a line against those numbers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace BrameBex.Host
{
    /// <summary>One line of the screen; Number and Element are set on things that take input.</summary>
    public class Line
    {
        public int Number;
        public Element Element;
        public string Text;
        public override string ToString() => Number > 0 ? $"{Number,3}  {Text}" : $"     {Text}";
    }

    public static class Screen
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static List<Line> last = new List<Line>();

        public const string Help = "commands: N (tap), N text (type), N k (pick item k), tab N, back, refresh, scan CODE, quit";

        /// <summary>Reads the shown page into lines. Call on the main thread.</summary>
        public static List<Line> Read()
        {
            var lines = new List<Line>();
            var pages = Platform.ShownPages();
            if (pages.Count == 0) return lines;
            foreach (var tabs in pages.OfType<TabbedPage>())
                Add(lines, null, "tabs: " + string.Join("  ", tabs.Children.Select((p, i) =>
                    (i + 1) + (p == tabs.CurrentPage ? " [" + p.Title + "]" : " " + p.Title))));
            var page = pages[pages.Count - 1];
            if (!string.IsNullOrEmpty(page.Title)) Add(lines, null, "== " + page.Title + " ==");
            foreach (var shown in pages)
                foreach (var item in shown.ToolbarItems)
                    Add(lines, item, "toolbar: " + item.Text);
            Walk(lines, page);
            if (Platform.ScannerOpen) Add(lines, null, "(camera scanner open: scan CODE, or back)");
            int number = 0;
            foreach (var line in lines)
                if (line.Element != null) line.Number = ++number;
            return lines;
        }

        public static void Print()
        {
            last = Platform.Invoke(Read);
            foreach (var line in last) Console.WriteLine(line);
        }

        /// <summary>Runs one command against the last printed screen; returns a message or null.</summary>
        public static string Run(string command)
        {
            var words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return null;
            var rest = words.Length > 1 ? words[1].Trim() : null;
            var alert = Platform.PendingAlert;
            if (alert != null)
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "1": case "yes": case "y": Platform.AnswerAlert(true); return null;
                    case "2": case "no": case "n": Platform.AnswerAlert(false); return null;
                }
                return $"answer the alert first: 1 = {alert.Accept}, 2 = {alert.Cancel}";
            }
            switch (words[0])
            {
                case "back": return Platform.Back() ? null : "(nothing to go back to: the phone would leave the app)";
                case "refresh": return Platform.Refresh() ? null : "(nothing to refresh here)";
                case "scan": return rest != null && Platform.Scan(rest) ? null : "(no scanner is open)";
                case "tab": return int.TryParse(rest, out var tab) && Platform.SelectTab(tab - 1) ? null : "(no such tab)";
            }
            if (!int.TryParse(words[0], out var n)) return Help;
            var line = last.FirstOrDefault(l => l.Number == n);
            if (line == null) return $"(there is no {n})";
            if (rest == null) return Platform.Tap(line.Element) ? null : "(nothing happens)";
            if (rest == "\"\"") rest = "";
            if (line.Element is Picker picker)
            {
                int k = int.TryParse(rest, out var i) ? i - 1 : Platform.Invoke(() => picker.Items.IndexOf(rest));
                return Platform.Pick(picker, k) ? null : "(no such item)";
            }
            return Platform.Type(line.Element, rest) ? null : "(cannot type there)";
        }

        static void Add(List<Line> lines, Element element, string text) =>
            lines.Add(new Line { Element = element, Text = text });

        static string Value(string text, string placeholder, bool password) =>
            string.IsNullOrEmpty(text) ? "(" + (string.IsNullOrEmpty(placeholder) ? "empty" : placeholder) + ")" : password ? new string('*', text.Length) : text;

        static bool Tappable(Element element) => Platform.TapTarget(element) != null;

        static void Walk(List<Line> lines, Element element)
        {
            if (element == null || element is VisualElement { IsVisible: false }) return;
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text)) Add(lines, label, label.Text + (Tappable(label) ? "  (tap)" : ""));
                    return;
                case Button button: Add(lines, button, "[" + button.Text + "]"); return;
                case Entry entry: Add(lines, entry, "entry: " + Value(entry.Text, entry.Placeholder, entry.IsPassword)); return;
                case SearchBar search: Add(lines, search, "search: " + Value(search.Text, search.Placeholder, false)); return;
                case Picker picker:
                    Add(lines, picker, $"picker {picker.Title}: {picker.SelectedItem ?? "-"}  (" +
                        string.Join(", ", picker.Items.Select((item, i) => $"{i + 1} {item}")) + ")");
                    return;
                case Switch toggle: Add(lines, toggle, "switch: " + (toggle.IsToggled ? "on" : "off")); return;
                case ActivityIndicator spinner: if (spinner.IsRunning) Add(lines, null, "(loading...)"); return;
                case ZXingScannerView camera: if (camera.IsScanning) Add(lines, null, "(camera scanning: scan CODE)"); return;
                case WebView web: Web(lines, web); return;
                case ListView list:
                    if (list.IsRefreshing) Add(lines, null, "(refreshing)");
                    foreach (var cell in list.TemplatedItems) AddCell(lines, cell);
                    return;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title)) Add(lines, null, "-- " + section.Title + " --");
                        foreach (var cell in section) AddCell(lines, cell);
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren) Walk(lines, child);
        }

        static void AddCell(List<Line> lines, Cell cell)
        {
            switch (cell)
            {
                case EntryCell entry: Add(lines, entry, (string.IsNullOrEmpty(entry.Label) ? "entry" : entry.Label) + ": " + Value(entry.Text, entry.Placeholder, false)); return;
                case SwitchCell toggle: Add(lines, toggle, toggle.Text + ": " + (toggle.On ? "on" : "off")); return;
                case TextCell text:
                    Add(lines, text, text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " — " + text.Detail));
                    return;
                case ViewCell viewCell:
                    var type = viewCell.GetType();
                    if (type.Name == "TextCell_WithRightAlignImage")
                    {
                        var ticked = Equals(type.GetProperty("ImageType").GetValue(viewCell), Enumerations.AccessoryType.Checkmark);
                        Add(lines, viewCell, type.GetProperty("Text").GetValue(viewCell) + (ticked ? "  ✓" : ""));
                        return;
                    }
                    var views = new List<Line>();
                    Walk(views, viewCell.View);
                    if (views.All(l => l.Element is Label label && !Tappable(label)))
                        Add(lines, viewCell, string.Join("  ", views.Select(l => l.Text)));
                    else
                        lines.AddRange(views);
                    return;
            }
        }

        static void Web(List<Line> lines, WebView web)
        {
            var url = (web.Source as UrlWebViewSource)?.Url;
            Add(lines, null, "web: " + url);
            if (url == null) return;
            string html;
            // The page is fetched here synchronously, waiting up to the client's 10-second
            // timeout, while Read runs on the main thread, so the whole screen waits for it; a
            // Xamarin.Forms WebView instead loads its source through the platform browser without
            // blocking the main thread.
            try { html = http.GetStringAsync(url).GetAwaiter().GetResult(); }
            catch (Exception e) { Add(lines, null, "  (the page did not load: " + e.Message + ")"); return; }
            // Scripts and styles are dropped and the rest is flattened to plain text lines, so no
            // script runs and no layout is applied, unlike a real WebView, which renders the page
            // and runs its scripts.
            html = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<(br|/p|/div|/tr|/li|/h[1-6]|/title|/table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<[^>]+>", " ");
            foreach (var text in WebUtility.HtmlDecode(html).Split('\n'))
            {
                var clean = Regex.Replace(text, @"\s+", " ").Trim();
                // Each text line is added with no element, so it gets no number and its links
                // cannot be followed, whereas a WebView lets the user tap links and navigate
                // within the page.
                if (clean.Length > 0) Add(lines, null, "  " + clean);
            }
        }
    }
}
