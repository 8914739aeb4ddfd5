// Stand-in for the phone platform's UI core (window, dispatcher), dialogs, launcher, back button,
// activation and resources. Not the real runtime: the device prints what a phone would show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Device;
using Windows.Foundation;
using Windows.Security.Authentication.Web;
using Windows.Storage;

namespace Windows.UI
{
    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority { Normal = 0 }
    public delegate void DispatchedHandler();

    public sealed class CoreDispatcher
    {
        internal CoreDispatcher(UiThread thread) { Thread = thread; }
        internal UiThread Thread { get; }
        /// <summary>
        /// The priority is ignored, while the platform orders queued callbacks by it.
        /// </summary>
        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback) => Async.From(Thread.Run(() => agileCallback()));
    }

    public sealed class CoreWindow
    {
        internal CoreWindow(CoreDispatcher dispatcher) { Dispatcher = dispatcher; }
        public CoreDispatcher Dispatcher { get; }

        /// <summary>The window of the UI thread; null on any other thread.</summary>
        public static CoreWindow GetForCurrentThread() => UiThread.Current?.Window;
    }
}

namespace Windows.UI.Popups
{
    public interface IUICommand { }

    public sealed class MessageDialog
    {
        private readonly string content;
        public MessageDialog(string content) { this.content = content; }

        public IAsyncOperation<IUICommand> ShowAsync()
        {
            Handset.Current.Say("dialog: " + content);
            // the user closes it on the UI thread's next turn, as ShowAsync returns while it is open
            return Async.From(Handset.Current.Ui.Run(() => { }).ContinueWith(t => (IUICommand)null));
        }
    }
}

namespace Windows.System
{
    public enum VirtualKey { Enter = 13 }

    public static class Launcher
    {
        /// <summary>
        /// Nothing is launched, and the result is always true. The platform returns false when no
        /// app could handle the URI.
        /// </summary>
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            Handset.Current.Say("launch: " + uri.OriginalString);
            return Async.Done(true);
        }
    }
}

namespace Windows.Phone.UI.Input
{
    public sealed class BackPressedEventArgs { public bool Handled { get; set; } }

    public static class HardwareButtons
    {
        public static event EventHandler<BackPressedEventArgs> BackPressed;

        internal static bool Press()
        {
            var args = new BackPressedEventArgs();
            BackPressed?.Invoke(null, args);
            return args.Handled;
        }

        internal static void Reset() => BackPressed = null;
    }
}

namespace Windows.ApplicationModel.Core
{
    public sealed class CoreApplicationView
    {
        public event TypedEventHandler<CoreApplicationView, Activation.IActivatedEventArgs> Activated;
        internal void Raise(Activation.IActivatedEventArgs args) => Activated?.Invoke(this, args);
    }

    public static class CoreApplication
    {
        public static CoreApplicationView GetCurrentView() => Handset.Current.View;
    }
}

namespace Windows.ApplicationModel.Activation
{
    public interface IActivatedEventArgs { }

    public sealed class LaunchActivatedEventArgs : IActivatedEventArgs { }

    public sealed class FileOpenPickerContinuationEventArgs : IActivatedEventArgs
    {
        internal FileOpenPickerContinuationEventArgs(IReadOnlyList<StorageFile> files) { Files = files; }
        public IReadOnlyList<StorageFile> Files { get; }
    }

    public sealed class WebAuthenticationBrokerContinuationEventArgs : IActivatedEventArgs
    {
        internal WebAuthenticationBrokerContinuationEventArgs(WebAuthenticationResult result) { WebAuthenticationResult = result; }
        public WebAuthenticationResult WebAuthenticationResult { get; }
    }

    /// <summary>Another app (here the WeChat stand-in) opening this one through a URI.</summary>
    public sealed class ProtocolActivatedEventArgs : IActivatedEventArgs
    {
        public ProtocolActivatedEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }
}

namespace Windows.Security.Authentication.Web
{
    public enum WebAuthenticationStatus { Success, UserCancel }

    public sealed class WebAuthenticationResult
    {
        internal WebAuthenticationResult(string data, WebAuthenticationStatus status) { ResponseData = data; ResponseStatus = status; }
        public string ResponseData { get; }
        public WebAuthenticationStatus ResponseStatus { get; }
    }

    public static class WebAuthenticationBroker
    {
        /// <summary>Opens the phone's sign-in page; the device's "signin" command signs in, "back" cancels,
        /// and the app is continued with the result.</summary>
        public static void AuthenticateAndContinue(Uri requestUri, Uri callbackUri) => Handset.Current.OpenSignIn(requestUri, callbackUri);
    }
}

namespace Windows.ApplicationModel.Resources
{
    /// <summary>Reads the app's Strings/en-US/Resources.resw.</summary>
    public sealed class ResourceLoader
    {
        private static Dictionary<string, string> strings;

        internal static Dictionary<string, string> Strings => strings ??= XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Strings", "en-US", "Resources.resw"))
            .Root.Elements("data").ToDictionary(d => (string)d.Attribute("name"), d => (string)d.Element("value"));

        public string GetString(string resource) => Strings.TryGetValue(resource.Replace('/', '.'), out var value) ? value : "";
    }
}
