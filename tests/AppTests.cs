/*
 * Each test starts the app on its own Handset, since xUnit creates a new instance of the class per
 * test, and Dispose stops it; the tests check the first page's buttons and where the back button
 * leads.
 */
using Device;
using TwinsOrNotRobot;
using Xunit;


public class AppTests : IDisposable
{
    private readonly Handset phone = Handset.Start(() => new App());


    public void Dispose() => phone.Stop();

    [Fact]
    public void StartsOnImageSelectPage()
    {
        Assert.Contains("page: ImageSelectPage", phone.Started);
        Assert.Contains("AddFormBingButton: Button", phone.Started);
        Assert.Contains("AddFromPhoto: Button", phone.Started);
    }

    [Fact]
    public void BackButtonReturnsFromBingImagePageThenLeavesTheApp()
    {
        Assert.Contains("page: BingImagePage", phone.Do("tap AddFormBingButton"));
        Assert.Contains("page: ImageSelectPage", phone.Do("back"));
        Assert.Contains("the phone leaves the app", phone.Do("back"));
    }
}
