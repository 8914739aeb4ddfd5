using Device;
using TwinsOrNotRobot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AppTests : IDisposable
{
    private readonly Handset phone = Handset.Start(() => new App());

    public void Dispose() => phone.Stop();

    [Fact]
    public void StartsOnImageSelectPage()
    {
        Assert.StartsWith("page: ImageSelectPage", phone.Started);
        Assert.Contains("AddFormBingButton: Button", phone.Started);
        Assert.Contains("AddFromPhoto: Button", phone.Started);
    }

    [Fact]
    public void BackButtonReturnsFromBingImagePageThenLeavesTheApp()
    {
        Assert.StartsWith("page: BingImagePage", phone.Do("tap AddFormBingButton"));
        Assert.StartsWith("page: ImageSelectPage", phone.Do("back"));
        Assert.Contains("the phone leaves the app", phone.Do("back"));
    }
}
