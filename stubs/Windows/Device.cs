// The stand-in phone (device): runs the app on one UI thread, takes taps as typed commands and
// prints the page and what changed. Not a real phone; see the README for its commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.Core;
using Windows.Phone.UI.Input;
using Windows.Security.Authentication.Web;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace Device
{
    /// <summary>The UI thread: a dispatcher queue and the SynchronizationContext of the app's awaits.</summary>
    internal sealed class UiThread : SynchronizationContext
    {
        [ThreadStatic] private static UiThread current;
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private int pending;
        public UiThread(Action<Exception> crash)
        {
            Window = new CoreWindow(new CoreDispatcher(this));
            new Thread(() =>
            {
                current = this;
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); } catch (Exception e) { crash(e); }
                    Interlocked.Decrement(ref pending);
                }
            }) { IsBackground = true, Name = "UI" }.Start();
        }

        public static UiThread Current => current;
        public CoreWindow Window { get; }
        public bool IsCurrent => current == this;
        public bool Busy => Volatile.Read(ref pending) > 0;

        public Task<bool> Run(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (queue.IsAddingCompleted) return done.Task; // the phone is off: nothing runs any more
            Interlocked.Increment(ref pending);
            try
            {
                queue.Add(() =>
                {
                    try { action(); done.SetResult(true); }
                    catch (Exception e) { done.SetException(e); throw; }
                });
            }
            catch (InvalidOperationException) { Interlocked.Decrement(ref pending); }
            return done.Task;
        }

        public override void Post(SendOrPostCallback d, object state) => Run(() => d(state));
        public override void Send(SendOrPostCallback d, object state) { if (IsCurrent) d(state); else Run(() => d(state)).Wait(); }
        public void Stop() => queue.CompleteAdding();
    }

    /// <summary>Counts the HTTP requests in flight, so that the device knows when the app is idle.</summary>
    internal sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public static int InFlight;
        public void OnNext(DiagnosticListener listener) { if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, (name, a, b) => true); }
        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key.EndsWith("HttpRequestOut.Start")) Interlocked.Increment(ref InFlight);
            else if (e.Key.EndsWith("HttpRequestOut.Stop")) Interlocked.Decrement(ref InFlight);
        }
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    public sealed class Handset
    {
        private static int operations;
        private readonly StringBuilder said = new StringBuilder();
        private readonly bool console;
        private Dictionary<string, string> shown = new Dictionary<string, string>();
        private object shownPage;
        private bool pickerOpen;
        private bool navigated;
        private Uri signInCallback;

        static Handset() { DiagnosticListener.AllListeners.Subscribe(new HttpWatch()); }

        private Handset(bool console)
        {
            this.console = console;
            DataFolder = Environment.GetEnvironmentVariable("PHONE_DATA") is string d && d != "" ? d : Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
            Ui = new UiThread(e => Say("crash: " + e));
        }

        public static Handset Current { get; private set; }
        /// <summary>Where the phone keeps the app's temporary folder and Saved Pictures (setting PHONE_DATA).</summary>
        public static string DataFolder { get; private set; }
        internal UiThread Ui { get; }
        internal Window Window { get; } = new Window();
        internal CoreApplicationView View { get; } = new CoreApplicationView();
        internal Application App { get; private set; }
        /// <summary>What the phone showed when the app started.</summary>
        public string Started { get; private set; }
        public bool Ended { get; private set; }

        /// <summary>Creates the window and the app, launches it and prints the page.</summary>
        public static Handset Start(Func<Application> create) => Start(create, false);

        private static Handset Start(Func<Application> create, bool console)
        {
            HardwareButtons.Reset();
            var phone = Current = new Handset(console);
            phone.Ui.Run(() => { phone.App = create(); phone.App.OnLaunched(new LaunchActivatedEventArgs()); });
            phone.Started = phone.Settle();
            return phone;
        }

        internal static void RunConsole(Func<Application> create)
        {
            var phone = Start(create, true);
            string line;
            while (!phone.Ended && (line = Console.ReadLine()) != null) phone.Do(line);
            phone.Stop();
        }

        public void Stop()
        {
            Ended = true;
            Ui.Stop();
            HardwareButtons.Reset();
        }

        /// <summary>Runs one command on the UI thread, waits until the app is idle and returns what it printed.</summary>
        public string Do(string command)
        {
            var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            if (console) Console.WriteLine("> " + command.Trim());
            string arg = words.Length > 1 ? words[1] : null, rest = words.Length > 2 ? words[2] : null;
            switch (words[0])
            {
                case "show": shown.Clear(); shownPage = null; break;
                case "tap": OnElement(arg, Tap); break;
                case "type": OnElement(arg, e => { if (e is TextBox box) box.Text = rest ?? ""; else Say("not a text box: " + arg); }); break;
                case "key": OnElement(arg, e => ((Control)e).Key(Enum.Parse<Windows.System.VirtualKey>(rest ?? "Enter", true))); break;
                case "scroll": OnElement(arg, e => ((ScrollViewer)e).ChangeView(double.Parse(rest ?? "0", CultureInfo.InvariantCulture), null, null)); break;
                case "pick": Pick(words.Length > 1 ? command.Trim().Substring(5).Trim() : null); break;
                case "back": Back(); break;
                case "signin": SignIn(true); break;
                case "wechat": Activate(new ProtocolActivatedEventArgs(new Uri("wechat:GetMessageFromWX?transaction=" + Guid.NewGuid().ToString("N") + "&username=wechat-user"))); break;
                case "quit": Ended = true; break;
                default: Say("commands: show, tap NAME, type NAME TEXT, key NAME Enter, scroll NAME OFFSET, pick [PATH], back, signin, wechat, quit"); break;
            }
            return Settle();
        }

        /// <summary>Hands the app an activation, as the phone does: to the view's Activated, then App.OnActivated.</summary>
        public void Activate(IActivatedEventArgs args) => Ui.Run(() => { View.Raise(args); App.OnActivated(args); });

        public void Say(string line)
        {
            lock (said) said.AppendLine(line);
            if (console) Console.WriteLine(line);
        }

        internal void Navigated(Type page, Windows.UI.Xaml.Navigation.NavigationMode mode)
        {
            navigated = true;
            Say("navigate: " + page.Name + (mode == Windows.UI.Xaml.Navigation.NavigationMode.Back ? " (back)" : ""));
        }

        internal void OpenPicker(IList<string> types)
        {
            pickerOpen = true;
            Say("picker: " + string.Join(" ", types));
        }

        internal void OpenSignIn(Uri request, Uri callback)
        {
            signInCallback = callback;
            Say("sign-in: " + request);
        }

        /// <summary>Counts a stand-in operation as pending until its task ends.</summary>
        internal static void Track(Task task)
        {
            Interlocked.Increment(ref operations);
            task.ContinueWith(t => Interlocked.Decrement(ref operations));
        }

        internal static void RaiseLoaded(UIElement element)
        {
            foreach (var kid in element.Kids.ToList()) RaiseLoaded(kid);
            (element as FrameworkElement)?.RaiseLoaded();
        }

        private void Pick(string path)
        {
            if (!pickerOpen) { Say("no picker is open"); return; }
            if (path != null && !File.Exists(path)) { Say("no such file: " + path); return; }
            pickerOpen = false;
            Activate(new FileOpenPickerContinuationEventArgs(path == null ? new StorageFile[0] : new[] { new StorageFile(path) }));
        }

        private void SignIn(bool accept)
        {
            if (signInCallback == null) { Say("no sign-in is open"); return; }
            var result = accept ? new WebAuthenticationResult(signInCallback + "?code=" + Guid.NewGuid().ToString("N"), WebAuthenticationStatus.Success)
                                : new WebAuthenticationResult("", WebAuthenticationStatus.UserCancel);
            signInCallback = null;
            Activate(new WebAuthenticationBrokerContinuationEventArgs(result));
        }

        private void Back()
        {
            if (signInCallback != null) { SignIn(false); return; }
            Ui.Run(() =>
            {
                if (!HardwareButtons.Press()) { Say("the phone leaves the app"); Ended = true; }
            }).ContinueWith(t => { });
        }

        private void Tap(UIElement e)
        {
            if (e is ButtonBase button && button.CanClick) button.RaiseClick();
            else if (e.CanTap) e.Tap();
            else Say("nothing happens");
        }

        private void OnElement(string key, Action<UIElement> action)
        {
            Ui.Run(() =>
            {
                var found = Elements().FirstOrDefault(x => x.Key == key);
                if (found.Element == null) Say("no such element: " + key);
                else if (!found.Visible) Say("not visible: " + key);
                else if (found.Element is Control c && !c.IsEnabled) Say("disabled: " + key);
                else action(found.Element);
            }).ContinueWith(t => { });
        }

        /// <summary>Waits until the dispatcher queue is empty and no stand-in operation, HTTP request or
        /// thread-pool work is pending for a short quiet time, then prints what changed on the page.</summary>
        private string Settle()
        {
            var quiet = Stopwatch.StartNew();
            var limit = Stopwatch.StartNew();
            while (quiet.ElapsedMilliseconds < 300 && limit.ElapsedMilliseconds < 30000)
            {
                if (Ui.Busy || Volatile.Read(ref operations) > 0 || Volatile.Read(ref HttpWatch.InFlight) > 0 || ThreadPool.PendingWorkItemCount > 0) quiet.Restart();
                Thread.Sleep(10);
            }
            var lines = new StringBuilder();
            Ui.Run(() =>
            {
                var page = (Window.Content as Frame)?.Content ?? Window.Content;
                var now = Elements().Where(x => x.Visible).GroupBy(x => x.Key).ToDictionary(g => g.Key, g => Describe(g.First().Element));
                if (page != shownPage || navigated)
                {
                    lines.AppendLine("page: " + page?.GetType().Name);
                    foreach (var item in now) lines.AppendLine("  " + item.Key + ": " + item.Value);
                }
                else
                {
                    foreach (var item in shown.Where(s => !now.ContainsKey(s.Key))) lines.AppendLine("- " + item.Key);
                    foreach (var item in now.Where(n => !shown.TryGetValue(n.Key, out var v) || v != n.Value)) lines.AppendLine("+ " + item.Key + ": " + item.Value);
                }
                shown = now;
                shownPage = page;
                navigated = false;
            }).Wait();
            if (console) Console.Write(lines);
            string output;
            lock (said) { output = said.ToString() + lines; said.Clear(); }
            return output;
        }

        private IEnumerable<(string Key, UIElement Element, bool Visible)> Elements()
        {
            var list = new List<(string, UIElement, bool)>();
            var page = (Window.Content as Frame)?.Content as UIElement ?? Window.Content;
            if (page != null) Walk(page, "", null, true, list);
            return list;
        }

        /// <summary>Named elements by name (inside a user control: Control.Name), unnamed children of a named
        /// panel as Panel/i, a user control placed on a page by its type name.</summary>
        private static void Walk(UIElement e, string prefix, string key, bool visible, List<(string, UIElement, bool)> list)
        {
            visible = visible && e.Visibility == Visibility.Visible;
            bool named = !string.IsNullOrEmpty((e as FrameworkElement)?.Name);
            if (named) key = prefix + ((FrameworkElement)e).Name;
            if (e is UserControl && !(e is Page)) { key ??= prefix + e.GetType().Name; prefix = key + "."; }
            if (key != null) list.Add((key, e, visible));
            int i = 0;
            foreach (var kid in e.Kids)
            {
                Walk(kid, prefix, e is Panel && named ? key + "/" + i : null, visible, list);
                i++;
            }
        }

        private static string Describe(UIElement e)
        {
            var d = new StringBuilder(e.GetType().Name);
            switch (e)
            {
                case TextBlock t: d.Append(" \"" + t.Text + "\""); break;
                case TextBox t: d.Append(" text=\"" + t.Text + "\""); break;
                case ContentControl c when c.Content is string s: d.Append(" \"" + s + "\""); break;
                case Image i when i.Source is BitmapImage b && b.UriSource != null: d.Append(" source=" + b.UriSource.OriginalString); break;
                case Image i when i.Source is BitmapSource b && b.IsOpen: d.Append($" source={b.PixelWidth}x{b.PixelHeight}"); break;
                case ScrollViewer s when s.HorizontalOffset != 0: d.Append(" offset=" + s.HorizontalOffset.ToString(CultureInfo.InvariantCulture)); break;
                case Border b:
                    if (!double.IsNaN(b.Width)) d.Append(" width=" + b.Width.ToString("0.##", CultureInfo.InvariantCulture));
                    if (!double.IsNaN(b.Height) && b.BorderBrush != null) d.Append(" height=" + b.Height.ToString("0.##", CultureInfo.InvariantCulture));
                    if (b.BorderBrush != null) d.Append(" border=" + b.BorderBrush);
                    break;
            }
            if (e is FrameworkElement f && (f.Margin.Left != 0 || f.Margin.Top != 0) && (e is Border || e is TextBlock)) d.Append(" margin=" + f.Margin);
            if (e.Opacity != 1) d.Append(" opacity=" + e.Opacity.ToString(CultureInfo.InvariantCulture));
            if (e is Control control && !control.IsEnabled) d.Append(" disabled");
            return d.ToString();
        }
    }
}
