/*
 * Drives the multi-page face flow through the inherited helpers Do, Pick and Compare, which return
 * the text the phone shows, and asserts on lines of that text. The chosen faces live in the static
 * App.faceLeft and App.faceRight, which the tests also read directly. Some tests point
 * SERVICE_HOST at an address that does not answer partway through, to force a failing service
 * call.
 */
using TwinsOrNotRobot;
using Xunit;

/// <summary>The pages flow: detect, choose, compare.</summary>
public class FaceTests : PhoneTest
{
    public FaceTests(Services services) : base(services) { }

    [Fact]
    public void PhotoWithOneFaceIsCompressedDetectedAndAsksForTheSecond()
    {
        var shown = Pick("tap AddFromPhoto", "one.png");
        Assert.Contains("navigate: OnePhotoPage", shown);
        Assert.Contains("page: ImageSelectPage", shown);
        Assert.Contains("stepTwoTip: StackPanel", shown);
        Assert.Equal(new Windows.Foundation.Size(320, 240), App.faceLeft.imageSize);
        Assert.InRange(App.faceLeft.faceSelected.FaceRectangle.Height, 94, 98); // 120 pixels at 0.8
    }

    [Fact]
    public void SecondPhotoIsComparedOnResultPage()
    {
        var shown = Compare();
        Assert.Contains("page: ResultPage", shown);
        Assert.Contains("ResultTextBolck: TextBlock \"100%\"", shown);
        Assert.Contains("ResultBar: Border width=336", shown);
        Assert.Matches("ResultInfo: TextBlock \"Perfect match \\(\\d+\\)\"", shown);
        Assert.Contains("ImageL: Image source=400x300", shown);
        Assert.Contains("ImageR: Image source=200x150", shown);
        Assert.Contains("HelpImprove/0: HyperlinkButton", shown);
        // Back from the result returns to the select page, which still waits for the second photo,
        // as the step-two tip shows.
        shown = Do("back");
        Assert.Contains("navigate: ImageSelectPage (back)", shown);
        Assert.Contains("stepTwoTip: StackPanel", shown);
    }

    [Fact]
    public void UnlikeFacesFillThePartOfTheBarTheirConfidenceGives()
    {
        Pick("tap AddFromPhoto", "one.png");
        var shown = Pick("tap AddFromPhoto", "ring.png");
        Assert.Matches("ResultInfo: TextBlock \"Somewhat alike \\(\\d+\\)\"", shown);
        Assert.Contains("ResultTextBolck: TextBlock \"80%\" margin=178.8,0,0,0", shown);
        // 268.8 is 0.8 times 336, the width a 100% match gets in the comparison test above.
        Assert.Contains("ResultBar: Border width=268.8", shown);
    }

    [Fact]
    public void SeveralFacesAreChosenByTapThenCompared()
    {
        var shown = Pick("tap AddFromPhoto", "two.png");
        Assert.Contains("ImageZone/1: Border", shown);
        Assert.Contains("ImageZone/2: Border", shown);
        Assert.Contains("ChooseFace: TextBlock", shown);
        shown = Do("tap ImageZone/2");
        // The tapped zone is expected back with its border colour set, marking the chosen face;
        // with one side still open, Another is offered rather than Go.
        Assert.Contains("+ ImageZone/2: Border width=120 height=266.67 border=#FF2C7A95", shown);
        Assert.Contains("+ AnotherButton", shown);
        Assert.Contains("stepTwoTip: StackPanel", Do("tap AnotherButton"));
        // The same two-face photo is picked for the second side, and choosing a face there
        // completes the pair, so Go appears.
        Pick("tap AddFromPhoto", "two.png");
        Assert.Contains("+ GoButton", Do("tap ImageZone/1"));
        shown = Do("tap GoButton");
        Assert.Contains("page: ResultPage", shown);
        Assert.Contains("gridLeft/1: Border", shown);
        Assert.Contains("gridRight/1: Border", shown);
    }

    [Fact]
    public void NoFaceOffersAnotherAndAServiceFailureOffersRetry()
    {
        var shown = Pick("tap AddFromPhoto", "none.png");
        Assert.Contains("TipTextBlock: TextBlock \"No face found in this photo.\"", shown);
        Assert.Contains("AnotherButton: Button", shown);
        Assert.Contains("page: ImageSelectPage", Do("tap AnotherButton"));
        // Port 9 on the loopback address is not expected to answer, so the next detection fails;
        // the variable is process-wide and stays set for the rest of this test.
        Environment.SetEnvironmentVariable("SERVICE_HOST", "http://127.0.0.1:9");
        shown = Pick("tap AddFromPhoto", "one.png");
        Assert.Contains("TipTextBlock: TextBlock \"Something went wrong. Please try again.\"", shown);
        Assert.Contains("RetryButton: Button", shown);
        Assert.Contains("page: ImageSelectPage", Do("tap RetryButton"));
    }

    [Fact]
    public void ResultPhotoIsReplacedFromThePhone()
    {
        Pick("tap AddFromPhoto", "one.png");
        Pick("tap AddFromPhoto", "two.png");
        Do("tap ImageZone/1");
        Do("tap GoButton");
        Assert.Contains("+ LeftImageSelect", Do("tap ImageL"));
        var shown = Pick("tap AddFromPhotoL", "small.png");
        Assert.Contains("page: ResultPage", shown);
        // small.png shows as 200x150, as in MainPageTests, and only the left side takes it while
        // the right keeps its photo.
        Assert.Contains("ImageL: Image source=200x150", shown);
        Assert.Contains("ImageR: Image source=400x300", shown);
    }

    [Fact]
    public void HelpImproveSubmitsTheLocalPhotosAndCancelCloses()
    {
        Compare();
        Assert.Contains("+ SubmitPhoto", Do("tap HelpImprove/0"));
        Assert.Contains("- SubmitPhoto", Do("tap CancelPhoto"));
        Do("tap HelpImprove/0");
        Assert.Contains("- HelpImprove", Do("tap SubmitPhoto"));
        // Names are matched by their ending, so any prefix before uploadImgL.jpg and
        // uploadImgR.jpg is allowed.
        var uploads = Directory.GetFiles(services["uploads"]).Select(Path.GetFileName).ToList();
        Assert.Contains(uploads, f => f.EndsWith("uploadImgL.jpg"));
        Assert.Contains(uploads, f => f.EndsWith("uploadImgR.jpg"));
    }

    [Fact]
    public void TryAnotherOpensMainPageWithBothFacesCleared()
    {
        Compare();
        var shown = Do("tap TryAnotherButton");
        Assert.Contains("page: MainPage", shown);
        Assert.Contains("AddPicButton: HyperlinkButton \"Add a picture\"", shown);
        // Try another clears both static faces, so the next flow starts with neither side chosen.
        Assert.Null(App.faceLeft);
        Assert.Null(App.faceRight);
    }
}
