using System.Runtime.InteropServices;
using TwinsOrNotRobot;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Xunit;

/// <summary>A photo from the web image search.</summary>
public class SearchTests : PhoneTest
{
    public SearchTests(Services services) : base(services) { }

    private string Search(string query) => Do("type SearchTextBox " + query, "key SearchTextBox Enter");

    [Fact]
    public void SearchFillsTheStripAndTheChosenImageIsDetectedByUrl()
    {
        Do("tap AddFormBingButton");
        var shown = Search("cat");
        // Slot i shows thumbnail i-1, so slot 1 is cat00 and slot 10 is cat09; only ten of the
        // twelve drawn cat images are expected in the strip.
        for (int i = 1; i <= 10; i++) Assert.Contains($"SearchReaultPanel/{i}: Image source={services.Url}/thumbnails/cat{i - 1:00}.png", shown);
        Assert.Contains("+ UsePicButton", shown);
        Assert.Contains("+ ImageHost: TextBlock \"" + new Uri(services.Url).Authority + "\"", shown);
        Assert.Contains("+ ScrollBar: Border width=20 margin=62,0,0,0", Do("scroll sc 500"));
        shown = Do("tap UsePicButton");
        Assert.Contains("navigate: OnePhotoPage", shown);
        Assert.Contains("stepTwoTip: StackPanel", shown);
        // The face is detected from the full-size URL under /images, not from the thumbnail URL
        // shown in the strip.
        Assert.Equal(services.Url + "/images/cat02.png", App.faceLeft.image);
        Assert.NotNull(App.faceLeft.faceSelected);
    }

    [Fact]
    public void BlankQueryDoesNothingAndAFailedSearchShowsTheNetworkDialog()
    {
        Do("tap AddFormBingButton");
        Assert.DoesNotContain("SearchReaultPanel", Search(""));
        // Changing the variable after the app has started still affects the next search, which
        // shows the host is read for each request.
        Environment.SetEnvironmentVariable("SERVICE_HOST", "http://127.0.0.1:9");
        var shown = Search("cat");
        Assert.Contains("dialog: Network not available.", shown);
        Assert.DoesNotContain("pbRequest", shown);
        Assert.DoesNotContain("UsePicButton", shown);
    }

    [Fact]
    public void AFailedDetectionByUrlOffersRetry()
    {
        Do("tap AddFormBingButton");
        Search("cat");
        Environment.SetEnvironmentVariable("SERVICE_HOST", "http://127.0.0.1:9");
        var shown = Do("tap UsePicButton");
        Assert.Contains("TipTextBlock: TextBlock \"Something went wrong. Please try again.\"", shown);
        Assert.Contains("RetryButton: Button", shown);
    }

    [Fact]
    public void ResultPhotoIsReplacedFromTheSearch()
    {
        Compare();
        Do("tap ImageR", "tap AddFormBingButtonR");
        Assert.DoesNotContain("crash", Search("dogs")); // one result, the strip centred on an empty slot
        Assert.DoesNotContain("crash", Do("tap UsePicButton"));
        // dogs.png was drawn with two dark squares.
        Do("scroll sc 0");
        Do("tap UsePicButton", "tap ImageZone/2");
        var shown = Do("tap GoButton");
        Assert.Contains("page: ResultPage", shown);
        Assert.Contains("ImageR: Image source=" + services.Url + "/images/dogs.png", shown);
        Assert.Contains("gridRight/1: Border", shown);
    }

    [DllImport("libc", SetLastError = true)] private static extern int unshare(int flags);
    [DllImport("libc", SetLastError = true)] private static extern int setns(IntPtr fd, int nstype);
    /// <summary>
    /// Linux flag for unshare and setns that selects the network namespace.
    /// </summary>
    private const int NewNetworkNamespace = 0x40000000;

    /// <summary>The UI thread, which asks whether there is a network, is moved into a network namespace
    /// with no interface (the network is missing), then back (it is back).</summary>
    [Fact]
    public void NetworkBannerShowsWithoutNetworkAndHidesOnceItIsBack()
    {
        Do("tap AddFormBingButton");
        // Namespaces belong to threads, so this handle for the test thread is replaced below by
        // the UI thread's own handle.
        var home = File.OpenHandle("/proc/thread-self/ns/net");
        // Blocks the test until the action has run on the UI thread, where the app checks for a
        // network.
        void OnUiThread(Action action) => Window.Current.Content.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => action()).GetAwaiter().GetResult();
        OnUiThread(() => { home = File.OpenHandle("/proc/thread-self/ns/net"); Assert.Equal(0, unshare(NewNetworkNamespace)); });
        Assert.Contains("+ brNetworkNotFound: Border\n", Search("cat"));
        // The output has no line for the banner, so tapping it while still offline leaves it
        // shown.
        Assert.DoesNotContain("brNetworkNotFound", Do("tap brNetworkNotFound"));
        OnUiThread(() => Assert.Equal(0, setns(home.DangerousGetHandle(), NewNetworkNamespace)));
        Assert.Contains("- brNetworkNotFound", Do("tap brNetworkNotFound"));
        // Cuts the network again with a new empty namespace, so the banner must come back on the
        // next search.
        OnUiThread(() => Assert.Equal(0, unshare(NewNetworkNamespace)));
        Assert.Contains("+ brNetworkNotFound: Border\n", Search("cat"));
    }
}
