/*
 * Nothing is drawn or laid out here, unlike on a real screen: the screen is a text listing of the
 * visible page's elements, open popups, dialogs, progress, notifications and opened URIs, and
 * typed commands act on listed elements through Xamarin.Forms calls rather than touch events, run
 * on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using Android.App;
using Firebase.Iid;
using Firebase.Messaging;
using Education.Droid;
using Newtonsoft.Json.Linq;
using Syncfusion.SfBarcode.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;
using Application = Xamarin.Forms.Application;

namespace DeviceHost
{
    /// <summary>
    /// The screen and the user's hands: prints what is shown and carries out the typed input.
    /// </summary>
    public class Device
    {
        private class HostDialog
        {
            public string Kind;
            public string Text;
            public string[] Buttons;
            public TaskCompletionSource<string> Answer;
        }

        private readonly List<HostDialog> _dialogs = new List<HostDialog>();
        private readonly List<string> _opened = new List<string>();
        private readonly List<Element> _numbered = new List<Element>();
        private Page _visible;

        public Task<string> Ask(string kind, string text, params string[] buttons)
        {
            var dialog = new HostDialog { Kind = kind, Text = text, Buttons = buttons, Answer = new TaskCompletionSource<string>() };
            lock (_dialogs)
                _dialogs.Add(dialog);
            return dialog.Answer.Task;
        }

        public void Opened(string uri)
        {
            lock (_opened)
                _opened.Add(uri);
        }

        private static T OnUi<T>(Func<T> func)
        {
            T result = default(T);
            HeadlessPlatform.MainThread.Run(() => result = func()).Wait();
            return result;
        }

        private static void OnUi(Action action) => HeadlessPlatform.MainThread.Run(action).Wait();

        /// <summary>Waits until the UI thread has been idle for a moment (at most 5 s).</summary>
        private static void Settle()
        {
            var idleSince = DateTime.Now;
            var end = DateTime.Now.AddSeconds(5);
            while (DateTime.Now < end)
            {
                if (!HeadlessPlatform.MainThread.IsIdle)
                    idleSince = DateTime.Now;
                else if (DateTime.Now - idleSince > TimeSpan.FromMilliseconds(300))
                    return;
                Thread.Sleep(20);
            }
        }

        private static Page VisiblePage()
        {
            Page page = Application.Current?.MainPage;
            while (true)
            {
                var modal = page?.Navigation?.ModalStack?.LastOrDefault();
                if (modal != null && modal != page)
                    page = modal;
                else if (page is IPageContainer<Page> container && container.CurrentPage != null)
                    page = container.CurrentPage;
                else
                    return page;
            }
        }

        /// <summary>Sends disappearing to the page that was shown and appearing to the one shown now.</summary>
        private void UpdateVisiblePage()
        {
            var page = VisiblePage();
            if (page == _visible)
                return;
            _visible?.SendDisappearing();
            if (Application.Current?.MainPage is Page root && root != page && (_visible == null || !IsWithin(_visible, root)))
            {
                root.IsPlatformEnabled = true;
                root.SendAppearing();
            }
            _visible = page;
            if (page == null)
                return;
            // The page is on the screen now, as a renderer would attach it: what it queued for the
            // platform (alerts) is carried out.
            page.IsPlatformEnabled = true;
            page.SendAppearing();
        }

        private static bool IsWithin(Element element, Element ancestor)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e == ancestor)
                    return true;
            return false;
        }

        public void Print()
        {
            Settle();
            Console.WriteLine(Screen());
            Console.Out.Flush();
        }

        private string Screen()
        {
            var text = OnUi(() =>
            {
                // Appearing and disappearing are sent only here, when the screen is listed, not at
                // the moment navigation changes the page as on Android.
                UpdateVisiblePage();
                _numbered.Clear();
                var screen = new StringBuilder("=== screen\n");
                var page = VisiblePage();
                screen.AppendLine($"page: {page?.GetType().Name} \"{page?.Title}\"");
                if (page is ContentPage content)
                    Describe(content.Content, screen, 1);
                foreach (var popup in SfPopupLayout.OpenPopups)
                {
                    screen.AppendLine("popup:");
                    if (popup.Displayed != null)
                        Describe(popup.Displayed, screen, 1);
                }
                foreach (var dialog in HeadlessPlatform.OpenDialogs)
                {
                    if (dialog is AlertArguments alert)
                        screen.AppendLine($"alert: \"{alert.Title}\" \"{alert.Message}\" buttons: {string.Join(" | ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}");
                    else if (dialog is ActionSheetArguments sheet)
                        screen.AppendLine($"actionsheet: \"{sheet.Title}\" buttons: {string.Join(" | ", sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null))}");
                }
                return screen;
            });
            lock (_dialogs)
                foreach (var dialog in _dialogs)
                    text.AppendLine($"{dialog.Kind}: \"{dialog.Text}\" buttons: {string.Join(" | ", dialog.Buttons)}");
            var window = Xamarin.Essentials.Platform.CurrentActivity?.Window;
            if (window != null && window.Attributes.ScreenBrightness >= 0)
                text.AppendLine($"brightness: {window.Attributes.ScreenBrightness.ToString(CultureInfo.InvariantCulture)}");
            foreach (var progress in UserDialogs.ShownProgress)
                text.AppendLine($"progress: \"{progress.Title}\"");
            foreach (var posted in NotificationManager.Current?.Posted ?? new List<KeyValuePair<int, Notification>>())
                text.AppendLine($"notification {posted.Key}: \"{posted.Value.Title}\" \"{posted.Value.Text}\"");
            lock (_opened)
                foreach (var uri in _opened)
                    text.AppendLine($"opened: {uri}");
            text.Append("=== end");
            return text.ToString();
        }

        private static string Quote(string text) => "\"" + (text ?? string.Empty).Replace("\n", "\\n") + "\"";

        private static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label: return label.Text ?? label.FormattedText?.ToString();
                case Button button: return button.Text;
                case Entry entry: return entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                case Editor editor: return editor.Text;
                case ToggleButton toggle: return toggle.Text;
                case Picker picker: return picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : picker.Title;
                case SfBarcode barcode: return barcode.Text;
                case WebView web when web.Source is HtmlWebViewSource html:
                    return Regex.Replace(Regex.Replace(html.Html ?? string.Empty, "<br ?/?>", "\n"), "<[^>]*>", string.Empty).Trim();
            }
            return null;
        }

        private static bool IsTappable(Element element) =>
            element is Button || element is ImageButton || element is Switch || element is ToggleButton || element is SfSwitch
            || (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any());

        private void Describe(Element element, StringBuilder screen, int depth)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            var line = Line(element);
            if (line != null)
            {
                _numbered.Add(element);
                var id = string.IsNullOrEmpty(element.StyleId) || element.StyleId == element.GetType().Name ? string.Empty : " #" + element.StyleId;
                screen.AppendLine($"{new string(' ', depth * 2)}[{_numbered.Count}] {line}{id}");
                depth++;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Describe(child, screen, depth);
        }

        private static string Line(Element element)
        {
            var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : string.Empty;
            switch (element)
            {
                case Label label: return string.IsNullOrEmpty(TextOf(label)) ? null : "Label " + Quote(TextOf(label));
                case Button button: return "Button " + Quote(button.Text) + disabled;
                case ImageButton image: return "ImageButton " + Quote((image.Source as FileImageSource)?.File) + disabled;
                case Entry entry: return "Entry " + Quote(TextOf(entry)) + (string.IsNullOrEmpty(entry.Placeholder) ? string.Empty : " placeholder " + Quote(entry.Placeholder)) + disabled;
                case Editor editor: return "Editor " + Quote(editor.Text) + disabled;
                case Switch toggle: return "Switch " + (toggle.IsToggled ? "on" : "off") + disabled;
                case SfSwitch toggle: return "Switch " + (toggle.IsOn == true ? "on" : "off") + disabled;
                case ToggleButton check: return "CheckBox " + Quote(check.Text) + (check.IsChecked == true ? " checked" : " unchecked") + disabled;
                case Picker picker: return "Picker " + Quote(TextOf(picker)) + " items: " + string.Join(" | ", picker.Items) + disabled;
                case DatePicker date: return "DatePicker " + date.Date.ToString("yyyy-MM-dd") + disabled;
                case TimePicker time: return "TimePicker " + time.Time.ToString(@"hh\:mm") + disabled;
                case SfBarcode barcode: return "QRCode " + Quote(barcode.Text);
                case CarouselViewControl carousel: return $"Carousel slide {carousel.Position + 1} of {carousel.Count}";
                case ZXingScannerView _: return "Scanner";
                case WebView web: return "WebView " + Quote(TextOf(web));
                case Image image when image.Source is FileImageSource file: return "Image " + Quote(file.File);
                case Image image when image.Source != null: return "Image";
            }
            return IsTappable(element) ? "Tappable" : null;
        }

        /// <summary>The element a word names: its number, #StyleId, or its text (exact, else contained).</summary>
        private Element Find(string target)
        {
            if (int.TryParse(target, out var number))
                return number >= 1 && number <= _numbered.Count ? _numbered[number - 1] : null;
            if (target.StartsWith("#"))
                return _numbered.FirstOrDefault(e => e.StyleId == target.Substring(1));
            var text = target.Trim('"');
            return _numbered.FirstOrDefault(e => TextOf(e) == text) ?? _numbered.FirstOrDefault(e => TextOf(e)?.Contains(text) == true);
        }

        private static (string First, string Remainder) Split(string text)
        {
            text = text.Trim();
            if (text.StartsWith("\""))
            {
                var end = text.IndexOf('"', 1);
                return (text.Substring(0, end + 1), text.Substring(end + 1).Trim());
            }
            var space = text.IndexOf(' ');
            return space < 0 ? (text, string.Empty) : (text.Substring(0, space), text.Substring(space + 1).Trim());
        }

        public void Execute(string line)
        {
            var (command, rest) = Split(line);
            try
            {
                switch (command)
                {
                    case "screen": break;
                    case "wait": Wait(rest); return;
                    case "tap": Tap(rest); break;
                    case "type": Type(rest); break;
                    case "pick": Pick(rest); break;
                    case "answer": Answer(rest.Trim('"')); break;
                    case "photo": Answer(null, rest); break;
                    case "back": Back(); break;
                    case "pull": OnUi(() => (Find(rest) is Element e ? Ancestor<SfPullToRefresh>(e) : null)?.Pull()); break;
                    case "swipe": Swipe(rest); break;
                    case "scan": Scan(rest); break;
                    case "push": Push(rest); break;
                    case "token": Token(rest); break;
                    case "notification": OnUi(() => NotificationManager.Current.Tap(int.Parse(rest))); break;
                    default: Console.WriteLine("unknown command; " + Help); break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
            Print();
        }

        private const string Help = "commands: screen, wait TEXT [SECONDS], tap X, type X TEXT, pick X ITEM, answer BUTTON, photo FILE, back, pull X, swipe X left|right, scan FILE, push JSON, token TOKEN, notification ID, quit (X: number, #StyleId or \"text\")";

        private static T Ancestor<T>(Element element) where T : Element
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is T found)
                    return found;
            return null;
        }

        /// <summary>Prints the screen once TEXT shows on it, or after the time (default 20 s) with "=== timeout".</summary>
        private void Wait(string rest)
        {
            var (text, seconds) = Split(rest);
            text = text.Trim('"');
            var end = DateTime.Now.AddSeconds(string.IsNullOrEmpty(seconds) ? 20 : double.Parse(seconds, CultureInfo.InvariantCulture));
            while (DateTime.Now < end)
            {
                Settle();
                var screen = Screen();
                if (screen.Contains(text))
                {
                    Console.WriteLine(screen);
                    return;
                }
                Thread.Sleep(100);
            }
            Console.WriteLine("=== timeout");
            Print();
        }

        private void Tap(string target)
        {
            OnUi(() =>
            {
                // The tap goes to the named element or its nearest ancestor that is a button, a
                // switch or has tap recognisers, rather than to whatever lies under a touch point;
                // a disabled element on that way ends the tap without an error.
                var element = Find(target) ?? throw new Exception("nothing to tap: " + target);
                for (var e = element; e != null; e = e.Parent)
                {
                    if (e is VisualElement visual && !visual.IsEnabled)
                        return;
                    switch (e)
                    {
                        case Button button: button.SendClicked(); return;
                        case ImageButton image: ((IButtonController)image).SendClicked(); return;
                        case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return;
                    }
                    var taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps?.Count > 0)
                    {
                        foreach (var tap in taps)
                            tap.SendTapped((View)e);
                        return;
                    }
                }
                throw new Exception("not tappable: " + target);
            });
        }

        private void Type(string rest)
        {
            var (target, text) = Split(rest);
            text = text.Trim('"');
            OnUi(() =>
            {
                switch (Find(target))
                {
                    // The text is set in one step, so TextChanged fires once with the whole text
                    // and Completed is never raised, unlike typing key by key on a device.
                    case Entry entry: entry.Text = text; break;
                    case Editor editor: editor.Text = text; break;
                    case DatePicker date: date.Date = DateTime.Parse(text, CultureInfo.InvariantCulture); break;
                    case TimePicker time: time.Time = TimeSpan.Parse(text, CultureInfo.InvariantCulture); break;
                    default: throw new Exception("no text input: " + target);
                }
            });
        }

        private void Pick(string rest)
        {
            var (target, item) = Split(rest);
            item = item.Trim('"');
            OnUi(() =>
            {
                var picker = Find(target) as Picker ?? throw new Exception("no list: " + target);
                var index = picker.Items.IndexOf(item);
                // The index is set directly, with no selection dialog as Android's picker opens;
                // an item that is not in the list is read as an index number.
                picker.SelectedIndex = index >= 0 ? index : int.Parse(item);
            });
        }

        /// <summary>Presses a button of the oldest open dialog; a photo dialog takes a file instead.</summary>
        private void Answer(string button, string file = null)
        {
            HostDialog hostDialog;
            lock (_dialogs)
                hostDialog = _dialogs.FirstOrDefault(d => file == null ? d.Buttons.Contains(button) : d.Kind == "photo");
            if (hostDialog != null)
            {
                lock (_dialogs)
                    _dialogs.Remove(hostDialog);
                hostDialog.Answer.SetResult(file ?? (hostDialog.Kind == "photo" ? null : button));
                return;
            }
            var answered = OnUi(() => HeadlessPlatform.OpenDialogs.Any(d => HeadlessPlatform.Answer(d, button)));
            if (!answered)
                throw new Exception("no dialog has the button " + button);
        }

        private void Back()
        {
            OnUi(() =>
            {
                var dialog = HeadlessPlatform.OpenDialogs.LastOrDefault();
                if (dialog is AlertArguments alert)
                {
                    HeadlessPlatform.Answer(alert, alert.Cancel ?? alert.Accept);
                    return;
                }
                if (dialog is ActionSheetArguments sheet)
                {
                    HeadlessPlatform.Answer(sheet, sheet.Cancel);
                    return;
                }
                var popup = SfPopupLayout.OpenPopups.LastOrDefault();
                if (popup != null)
                {
                    popup.Dismiss();
                    return;
                }
                var page = VisiblePage();
                if (page != null && (page.SendBackButtonPressed() || Application.Current.MainPage.SendBackButtonPressed()))
                    return;
                // If neither page handles back and only one page is on the stack, nothing happens,
                // whereas on Android the back key would then leave the activity.
                if (page?.Navigation.NavigationStack.Count > 1)
                    page.Navigation.PopAsync();
            });
        }

        private void Swipe(string rest)
        {
            var (target, direction) = Split(rest);
            OnUi(() =>
            {
                var carousel = (Find(target) is Element e ? Ancestor<CarouselViewControl>(e) : null) ?? throw new Exception("no carousel: " + target);
                carousel.Swipe(direction == "left");
            });
        }

        /// <summary>The camera sees the image for two frames in a row, before anything the first one starts has run.</summary>
        private void Scan(string file)
        {
            OnUi(() =>
            {
                var scanner = _numbered.OfType<ZXingScannerView>().FirstOrDefault() ?? throw new Exception("no scanner on the screen");
                // Unlike a live camera, no further frame follows these calls; only the first
                // call's result decides whether the miss is printed.
                var found = scanner.Scan(file.Trim('"'));
                scanner.Scan(file.Trim('"'));
                if (!found)
                    Console.WriteLine("scanner: no code found");
            });
        }

        /// <summary>Delivers a push message, {"from":…, "data":{…}, "notification":{"title":…,"body":…}}, to the messaging service.</summary>
        private static void Push(string json)
        {
            var push = JObject.Parse(json);
            var data = push["data"]?.ToObject<Dictionary<string, string>>();
            var notification = push["notification"] is JObject n ? new RemoteMessage.Notification((string)n["title"], (string)n["body"]) : null;
            // Every message reaches OnMessageReceived, as if the app were in the foreground; on
            // Android a message with a notification payload goes to the system tray instead while
            // the app is in the background.
            var service = new MyFirebaseMessagingService();
            service.OnCreate();
            Task.Run(() => service.OnMessageReceived(new RemoteMessage((string)push["from"], data, notification))).Wait();
            Thread.Sleep(500);
        }

        private static void Token(string token)
        {
            FirebaseInstanceId.Instance.Token = token;
            new MyFirebaseIIDService().OnTokenRefresh();
        }
    }
}
