// Stand-in for the phone platform's XAML UI: elements as property bags with events, a Frame with a
// back stack and page cache, and images decoded with StbImageSharp. No layout and no renderer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Device;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace Windows.UI.Xaml
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum FocusState { Unfocused, Pointer, Keyboard, Programmatic }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString() => $"{Left:0.##},{Top:0.##},{Right:0.##},{Bottom:0.##}";
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DependencyObject
    {
        /// <summary>
        /// This is always the dispatcher of the device's UI window, whichever thread created the
        /// object. On the platform, each object answers with the dispatcher of the thread that
        /// created it.
        /// </summary>
        public CoreDispatcher Dispatcher => Handset.Current.Ui.Window.Dispatcher;
        internal virtual void AddChild(object child) { }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public event TappedEventHandler Tapped;
        internal UIElement Parent;
        internal virtual IEnumerable<UIElement> Kids => Enumerable.Empty<UIElement>();
        internal bool CanTap => Tapped != null;
        internal void Tap() => Tapped?.Invoke(this, new TappedRoutedEventArgs());
        internal static T Adopt<T>(UIElement parent, T child) where T : class { if (child is UIElement e) e.Parent = parent; return child; }
    }

    public class FrameworkElement : UIElement
    {
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        /// <summary>No layout: the set size, else the parent's, else a phone screen of 480 x 800.</summary>
        public double ActualWidth => !double.IsNaN(Width) ? Width : (Parent as FrameworkElement)?.ActualWidth ?? 480;
        public double ActualHeight => !double.IsNaN(Height) ? Height : (Parent as FrameworkElement)?.ActualHeight ?? 800;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public event RoutedEventHandler Loaded;
        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public sealed class Window
    {
        public static Window Current => Handset.Current.Window;
        public UIElement Content { get; set; }
        /// <summary>
        /// This does nothing here, while on the platform Activate shows the window and dismisses
        /// the splash screen.
        /// </summary>
        public void Activate() { }
    }

    public class Application
    {
        public static Application Current => Handset.Current.App;
        protected internal virtual void OnLaunched(LaunchActivatedEventArgs args) { }
        protected internal virtual void OnActivated(IActivatedEventArgs args) { }
        public static void LoadComponent(object component, Uri resourceLocator) => XamlReader.Load(component, resourceLocator);

        /// <summary>Starts the stand-in phone with the app and hands it the commands typed on standard input.</summary>
        public static void Start(Func<Application> create) => Handset.RunConsole(create);
    }
}

namespace Windows.UI.Xaml.Input
{
    public sealed class TappedRoutedEventArgs : RoutedEventArgs { }
    public delegate void TappedEventHandler(object sender, TappedRoutedEventArgs e);

    public sealed class KeyRoutedEventArgs : RoutedEventArgs
    {
        internal KeyRoutedEventArgs(Windows.System.VirtualKey key) { Key = key; }
        public Windows.System.VirtualKey Key { get; }
    }
    public delegate void KeyEventHandler(object sender, KeyRoutedEventArgs e);
}

namespace Windows.UI.Xaml.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh }
    public enum NavigationCacheMode { Disabled, Required, Enabled }

    public sealed class NavigationEventArgs
    {
        internal NavigationEventArgs(object parameter, NavigationMode mode) { Parameter = parameter; NavigationMode = mode; }
        public object Parameter { get; }
        public NavigationMode NavigationMode { get; }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        /// <summary>
        /// The parent is set without any check. The platform throws when an element that already
        /// has a parent is added to another collection.
        /// </summary>
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, UIElement.Adopt(owner, item)); }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> Kids => Children;
        internal override void AddChild(object child) => Children.Add((UIElement)child);
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class Border : FrameworkElement
    {
        private UIElement child;
        public UIElement Child { get => child; set => child = Adopt(this, value); }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        internal override IEnumerable<UIElement> Kids => child == null ? base.Kids : new[] { child };
        internal override void AddChild(object c) => Child = (UIElement)c;
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public event RoutedEventHandler GotFocus;
        public event KeyEventHandler KeyDown;

        /// <summary>
        /// GotFocus is raised at once and true is returned in every case, ignoring IsEnabled and
        /// Visibility. The platform returns false when the control cannot take focus.
        /// </summary>
        public bool Focus(FocusState value)
        {
            GotFocus?.Invoke(this, new RoutedEventArgs());
            return true;
        }

        internal void Key(Windows.System.VirtualKey key) => KeyDown?.Invoke(this, new KeyRoutedEventArgs(key));
    }

    public class ContentControl : Control
    {
        private object content;
        public object Content { get => content; set => content = Adopt(this, value); }
        internal override IEnumerable<UIElement> Kids => content is UIElement e ? new[] { e } : base.Kids;
        internal override void AddChild(object c) => Content = c;
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        internal bool CanClick => Click != null;
        internal void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class Button : ButtonBase { }
    public class HyperlinkButton : ButtonBase { }
    public class AppBarButton : Button { }

    public class UserControl : Control
    {
        private UIElement content;
        public UIElement Content { get => content; set => content = Adopt(this, value); }
        internal override IEnumerable<UIElement> Kids => content == null ? base.Kids : new[] { content };
        internal override void AddChild(object c) => Content = (UIElement)c;
    }

    public class AppBar : ContentControl { }

    public class CommandBar : AppBar
    {
        public CommandBar() { PrimaryCommands = new UIElementCollection(this); }
        public UIElementCollection PrimaryCommands { get; }
        internal override IEnumerable<UIElement> Kids => PrimaryCommands;
        internal override void AddChild(object c) => PrimaryCommands.Add((UIElement)c);
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        /// <summary>
        /// This event is declared but never raised here, while the platform raises it when the
        /// selected text changes.
        /// </summary>
        public event RoutedEventHandler SelectionChanged;
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string text = "";
        public event TextChangedEventHandler TextChanged;
        public string Text
        {
            get => text;
            // TextChanged is raised synchronously on every set, even when the text stays the same,
            // and null is stored as "". The platform raises TextChanged asynchronously and only
            // when the text actually changes.
            set { text = value ?? ""; TextChanged?.Invoke(this, new TextChangedEventArgs()); }
        }
    }

    public class ProgressBar : Control { }
    public class ProgressRing : Control { }
    public class SymbolIcon : FrameworkElement { }

    public class Image : FrameworkElement
    {
        private ImageSource source;
        public event RoutedEventHandler ImageOpened;

        /// <summary>An image raises its own ImageOpened once its bitmap has opened.</summary>
        public ImageSource Source
        {
            get => source;
            set
            {
                source = value;
                if (value is Media.Imaging.BitmapSource bitmap) bitmap.WhenOpened(() => { if (source == bitmap) ImageOpened?.Invoke(this, new RoutedEventArgs()); });
            }
        }
    }

    public sealed class ScrollViewerViewChangedEventArgs : EventArgs { }

    public class ScrollViewer : ContentControl
    {
        public double HorizontalOffset { get; private set; }
        public event EventHandler<ScrollViewerViewChangedEventArgs> ViewChanged;

        /// <summary>Moves the view; ViewChanged follows on the dispatcher, as on the platform.</summary>
        public bool ChangeView(double? horizontalOffset, double? verticalOffset, float? zoomFactor)
        {
            // Only the horizontal offset moves, floored at 0 with no upper bound because there is
            // no content extent. The vertical offset and zoom factor are ignored, while the
            // platform clamps to the scrollable extent and applies all three.
            HorizontalOffset = Math.Max(0, horizontalOffset ?? HorizontalOffset);
            Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => ViewChanged?.Invoke(this, new ScrollViewerViewChangedEventArgs()));
            return true;
        }
    }

    public class Page : UserControl
    {
        public Frame Frame { get; internal set; }
        public NavigationCacheMode NavigationCacheMode { get; set; }
        private AppBar bottomAppBar;
        public AppBar BottomAppBar { get => bottomAppBar; set => bottomAppBar = Adopt(this, value); }
        internal override IEnumerable<UIElement> Kids => bottomAppBar == null ? base.Kids : base.Kids.Append(bottomAppBar);
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
    }

    public sealed class PageStackEntry
    {
        internal PageStackEntry(Type type, object parameter) { SourcePageType = type; Parameter = parameter; }
        public Type SourcePageType { get; }
        public object Parameter { get; }
    }

    public class Frame : ContentControl
    {
        private readonly Dictionary<Type, Page> cache = new Dictionary<Type, Page>();
        private object parameter;
        public IList<PageStackEntry> BackStack { get; } = new List<PageStackEntry>();
        public bool CanGoBack => BackStack.Count > 0;

        public bool Navigate(Type sourcePageType) => Navigate(sourcePageType, null);
        public bool Navigate(Type sourcePageType, object parameter) => Go(sourcePageType, parameter, NavigationMode.New);

        public void GoBack()
        {
            var entry = BackStack[BackStack.Count - 1];
            BackStack.RemoveAt(BackStack.Count - 1);
            Go(entry.SourcePageType, entry.Parameter, NavigationMode.Back);
        }

        /// <summary>As on the platform: OnNavigatedFrom of the old page, OnNavigatedTo of the new one,
        /// then Loaded on its elements; a page whose cache mode is not Disabled is reused.</summary>
        private bool Go(Type type, object parameter, NavigationMode mode)
        {
            var old = Content as Page;
            if (!cache.TryGetValue(type, out var page)) page = (Page)Activator.CreateInstance(type);
            // Required and Enabled both keep one page per type for good. On the platform, Enabled
            // pages share a cache bounded by the frame's CacheSize and can be dropped from it.
            if (page.NavigationCacheMode != NavigationCacheMode.Disabled) cache[type] = page; else cache.Remove(type);
            if (old != null)
            {
                if (mode == NavigationMode.New) BackStack.Add(new PageStackEntry(old.GetType(), this.parameter));
                old.OnNavigatedFrom(new NavigationEventArgs(parameter, mode));
            }
            page.Frame = this;
            Content = page;
            Handset.Current.Navigated(type, mode);
            this.parameter = parameter;
            page.OnNavigatedTo(new NavigationEventArgs(parameter, mode));
            Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => { if (Content == page) Handset.RaiseLoaded(page); });
            // Navigation always reports success here, while the platform's Navigate returns false
            // when the navigation is cancelled.
            return true;
        }
    }
}

namespace Windows.UI.Xaml.Media
{
    public class Brush { }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() => Color.ToString();
    }

    public class ImageSource { }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        private List<Action> opened = new List<Action>();
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        internal byte[] Bgra;
        internal bool IsOpen;

        public void SetSource(IRandomAccessStream streamSource) => Open(streamSource.AsStream());

        public IAsyncAction SetSourceAsync(IRandomAccessStream streamSource)
        {
            SetSource(streamSource);
            return Async.Done(true);
        }

        internal void WhenOpened(Action action)
        {
            if (IsOpen) Handset.Current.Ui.Run(action); else opened.Add(action);
        }

        internal void SetPixels(int width, int height, byte[] bgra)
        {
            PixelWidth = width;
            PixelHeight = height;
            Bgra = bgra;
        }

        /// <summary>Decodes the image (from the stream's position to its end), then raises the opened
        /// events on the dispatcher.</summary>
        internal void Open(Stream stream)
        {
            var image = StbImageSharp.ImageResult.FromStream(stream, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            var data = image.Data;
            for (int i = 0; i + 3 < data.Length; i += 4) (data[i], data[i + 2]) = (data[i + 2], data[i]);
            SetPixels(image.Width, image.Height, data);
            IsOpen = true;
            OnOpened();
            foreach (var action in opened) Handset.Current.Ui.Run(action);
            opened.Clear();
        }

        internal virtual void OnOpened() { }
    }

    public sealed class BitmapImage : BitmapSource
    {
        private Uri uriSource;
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public event RoutedEventHandler ImageOpened;

        /// <summary>Loads the image from the app's package (ms-appx), a file or the web, off the UI thread.</summary>
        public Uri UriSource
        {
            get => uriSource;
            set
            {
                uriSource = value;
                var ui = Handset.Current.Ui;
                Handset.Track(Task.Run(async () =>
                {
                    byte[] bytes;
                    if (value.Scheme == "ms-appx") bytes = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, Uri.UnescapeDataString(value.AbsolutePath).TrimStart('/')));
                    else if (value.IsFile) bytes = File.ReadAllBytes(value.LocalPath);
                    else using (var client = new HttpClient()) bytes = await client.GetByteArrayAsync(value);
                    await ui.Run(() => { if (uriSource == value) Open(new MemoryStream(bytes)); });
                }));
            }
        }

        internal override void OnOpened() => Handset.Current.Ui.Run(() => ImageOpened?.Invoke(this, new RoutedEventArgs()));
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight) { SetPixels(pixelWidth, pixelHeight, new byte[pixelWidth * pixelHeight * 4]); }
        /// <summary>BGRA8 pixels, row by row.</summary>
        public IBuffer PixelBuffer => new Storage.Streams.Buffer(Bgra);
    }

    /// <summary>No renderer: gives blank pixels of the element's size.</summary>
    public sealed class RenderTargetBitmap : ImageSource
    {
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        public IAsyncAction RenderAsync(UIElement element)
        {
            PixelWidth = (int)((FrameworkElement)element).ActualWidth;
            PixelHeight = (int)((FrameworkElement)element).ActualHeight;
            return Async.Done(true);
        }

        public IAsyncOperation<IBuffer> GetPixelsAsync() => Async.Done<IBuffer>(new Storage.Streams.Buffer(new byte[PixelWidth * PixelHeight * 4]));
    }
}
