/*
 * Reaches MainPage by finishing a comparison and tapping Try another, then Add a picture, and
 * drives its single-page flow, where controls are reported as added with + and removed with -
 * instead of as page navigations. Search bundles the steps of a picture search, and several tests
 * switch SERVICE_HOST to an address that does not answer, to check the error paths.
 */
using Xunit;

/// <summary>MainPage's one-page flow, reached by Try another, and the back button.</summary>
public class MainPageTests : PhoneTest
{
    public MainPageTests(Services services) : base(services) { }

    /// <summary>
    /// Compare runs the multi-page flow first, because these tests reach MainPage only through Try
    /// another on its result; the returned text is what Add a picture shows.
    /// </summary>
    private string OpenMainPage()
    {
        Compare();
        Do("tap TryAnotherButton");
        return Do("tap AddPicButton");
    }

    /// <summary>
    /// Do runs its steps in order; this one opens the picture search, taps the tip text, types the
    /// query into SearchTextBox and presses Enter there.
    /// </summary>
    private string Search(string query) => Do("tap AddFormBingButton", "tap SearchTipTextBlock", "type SearchTextBox " + query, "key SearchTextBox Enter");

    [Fact]
    public void PhotosFromThePhoneAreComparedOnOnePage()
    {
        Assert.Contains("+ AddFromPhoto: HyperlinkButton \"Choose a photo\"", OpenMainPage());
        // This bare pick names no file and leaves the first photo unchosen, since the step-two tip
        // only appears after one.png on the next line.
        Do("tap AddFromPhoto", "pick");
        Assert.Contains("+ stepTwoTip: TextBlock \"Now choose the second picture.\"", Pick("tap AddFromPhoto", "one.png"));
        var shown = Pick("tap AddFromPhoto", "small.png");
        Assert.Contains("+ ResultTextBolck: TextBlock \"100%\" margin=270,0,0,0", shown);
        Assert.Contains("+ ResultBar: Border width=330", shown);
        Assert.Matches("\\+ ResultInfo: TextBlock \"Perfect match \\(\\d+\\)\"", shown);
        Assert.Contains("+ ImageL: Image source=400x300", shown);
        Assert.Contains("+ ImageR: Image source=200x150", shown);
        Assert.Contains("+ FacebookCount: TextBlock \"  1.5K\"", shown);
        Assert.Contains("+ TwitterCount: TextBlock \"20\"", shown);
        Assert.StartsWith("launch: https://www.facebook.com/sharer/", Do("tap FacebookShare"));
    }

    [Fact]
    public void PicturesFromTheSearchAreComparedOnOnePage()
    {
        OpenMainPage();
        var shown = Search("cat");
        Assert.Contains("+ SearchResultImage: Image source=" + services.Url + "/thumbnails/cat00.png", shown);
        Assert.Contains("+ sc: ScrollViewer offset=420", shown);
        Assert.Contains("+ UsePicButton", shown);
        Assert.Contains("+ ScrollBar: Border width=40 margin=22.86,0,0,0", Do("scroll sc 240"));
        Assert.Contains("+ stepTwoTip", Do("tap UsePicButton"));
        // The second search is submitted without typing, and it offers Go because one picture is
        // already in use.
        Assert.Contains("+ BingGoButton", Do("tap AddFormBingButton", "key SearchTextBox Enter"));
        shown = Do("tap BingGoButton");
        Assert.Contains("+ ImageL: Image source=" + services.Url + "/images/cat02.png", shown);
        Assert.Contains("+ ImageR: Image source=" + services.Url + "/images/cat03.png", shown);
        Assert.Contains("+ ResultTextBolck: TextBlock \"100%\"", shown);
    }

    [Fact]
    public void ASearchWithFewResultsOrAFailedOneDoesNotCrash()
    {
        OpenMainPage();
        Assert.DoesNotContain("crash", Search("dogs")); // one result, the strip centred on an empty slot
        Assert.DoesNotContain("crash", Do("tap UsePicButton"));
        // From here on the service does not answer, and the search must show the network dialog
        // instead of crashing.
        Environment.SetEnvironmentVariable("SERVICE_HOST", "http://127.0.0.1:9");
        var shown = Do("key SearchTextBox Enter");
        Assert.Contains("dialog: Network not available.", shown);
        Assert.DoesNotContain("crash", shown);
    }

    [Fact]
    public void SeveralFacesAreChosenAndNoFaceRetriesTheChoice()
    {
        OpenMainPage();
        var shown = Pick("tap AddFromPhoto", "two.png");
        Assert.Contains("+ ChooseFace", shown);
        Assert.Contains("+ ImageZone/2: Border width=95", shown);
        Assert.Contains("+ AnotherButton", Do("tap ImageZone/1"));
        Assert.Contains("+ stepTwoTip", Do("tap AnotherButton"));
        shown = Pick("tap AddFromPhoto", "none.png");
        Assert.Contains("+ TipTextBlock: TextBlock \"No face found in this photo.\"", shown);
        Assert.Contains("+ RetryButton", shown);
        Assert.Contains("+ stepTwoTip", Do("tap RetryButton"));
        Pick("tap AddFromPhoto", "two.png");
        // Choosing a face in the second two-face photo completes the pair and offers Go.
        Assert.Contains("+ GoButton", Do("tap ImageZone/2"));
        shown = Do("tap GoButton");
        Assert.Contains("+ gridLeft/1: Border width=120 height=60", shown);
        Assert.Contains("+ gridRight/1: Border width=120 height=60", shown);
    }

    [Fact]
    public void AFailedDetectionOfTheFirstSearchPictureOffersToChooseItAgain()
    {
        OpenMainPage();
        Search("cat");
        // The search succeeded before the host was switched, so only the detection of the chosen
        // picture fails; Retry goes back to the first choice, with no step-two tip.
        Environment.SetEnvironmentVariable("SERVICE_HOST", "http://127.0.0.1:9");
        var shown = Do("tap UsePicButton");
        Assert.Contains("+ TipTextBlock: TextBlock \"Something went wrong. Please try again.\"", shown);
        shown = Do("tap RetryButton");
        Assert.Contains("+ AddFromPhoto", shown);
        Assert.DoesNotContain("stepTwoTip", shown);
    }

    [Fact]
    public void TryAnotherStartsOverAndAResultPhotoIsChosenAgain()
    {
        OpenMainPage();
        Compare();
        Assert.Contains("+ LeftImageSelect", Do("tap ImageL"));
        Pick("tap AddFromPhotoL", "small.png");
        // The show step reads the screen after the replacement: both sides are now 200x150, and
        // the score stays 100%.
        var shown = Do("show");
        Assert.Contains("ImageL: Image source=200x150", shown);
        Assert.Contains("ImageR: Image source=200x150", shown);
        Assert.Contains("ResultTextBolck: TextBlock \"100%\"", shown);
        shown = Do("tap TryAnotherButton");
        Assert.Contains("- ResultZone", shown);
        Assert.Contains("+ AddPicButton", shown);
    }

    [Fact]
    public void HelpImproveSubmitsAndTheImproveNoteOpensAndCloses()
    {
        OpenMainPage();
        Assert.Contains("+ ImproveBorder: Border", Do("tap PSContent"));
        Assert.Contains("- ImproveBorder", Do("tap ImproveBorder"));
        Compare();
        // CreateDirectory returns the folder whether or not it exists yet, and counting first lets
        // the test ignore files already there; a submit must add exactly two.
        int before = Directory.CreateDirectory(services["uploads"]).GetFiles().Length;
        Assert.Contains("+ SubmitPhoto", Do("tap HelpImprove/0"));
        Assert.Contains("- HelpImprove", Do("tap SubmitPhoto"));
        Assert.Equal(before + 2, Directory.GetFiles(services["uploads"]).Length);
    }

    [Fact]
    public void BackButtonStepsBackThroughTheStatesThenLeaves()
    {
        OpenMainPage();
        Compare();
        // Each back undoes one state: first the result goes and the step-two tip returns, then the
        // tip goes, then the Add a picture link returns, and only after that is the app left.
        var shown = Do("back");
        Assert.Contains("- ResultZone", shown);
        Assert.Contains("+ stepTwoTip", shown);
        Assert.Contains("- stepTwoTip", Do("back"));
        Assert.Contains("+ AddPicButton", Do("back"));
        Assert.Contains("the phone leaves the app", Do("back"));
    }
}
