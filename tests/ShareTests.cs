/*
 * Compares two phone photos, then taps each share button and checks what the handset prints: the
 * launched URL, the WeChat and Weibo traffic, dialogs and saved files. Services starts with 1500
 * likes and 20 tweets, and these reach the count text blocks. ShareTests runs under en-US and
 * ChineseShareTests under zh-CN. The culture decides which share buttons appear and which site URL
 * they carry.
 */
using Xunit;

/// <summary>Sharing and saving the result under an English culture.</summary>
public class ShareTests : PhoneTest
{
    public ShareTests(Services services) : base(services) { }

    [Fact]
    public void LinkSharesOpenTheirUrlsAndCountsAreShownShort()
    {
        var shown = Compare();
        // The --likes value 1500 is shown shortened as 1.5K; the --tweets value 20 is shown
        // unchanged.
        Assert.Contains("PageBottomControl.FacebookCount: TextBlock \"  1.5K\"", shown);
        Assert.Contains("PageBottomControl.TwitterCount: TextBlock \"20\"", shown);
        // The bottom control has no QZone button under en-US, but the result page's own QZoneShare
        // still launches.
        Assert.DoesNotContain("PageBottomControl.QZoneShare", shown);
        // The shared page URL is percent-encoded into the u parameter.
        Assert.StartsWith("launch: https://www.facebook.com/sharer/sharer.php?sdk=joey&u=http%3A%2F%2Flookalike.example%2F", Do("tap FacebookShare"));
        Assert.StartsWith("launch: https://twitter.com/intent/tweet?", Do("tap TwitterShare"));
        Assert.StartsWith("launch: http://sns.qzone.qq.com/", Do("tap QZoneShare"));
        Assert.StartsWith("launch: https://www.facebook.com/sharer/sharer.php?sdk=joey&u=http%3A%2F%2Ftwinsornot.net%2F", Do("tap PageBottomControl.FacebookShare"));
        Assert.StartsWith("launch: https://twitter.com/intent/tweet?", Do("tap PageBottomControl.TwitterShare"));
    }

    [Fact]
    public void WeChatGetsTheCapturedResultAndItsAnswerShowsTheDialog()
    {
        Compare();
        var shown = Do("tap WeixinShare");
        // The captured result is sent as an image with a separate thumbnail.
        Assert.Matches("wechat: send image \"How similar are we\\?\" \"The robot compared our faces.\" \\(\\d+ bytes, thumbnail \\d+ bytes\\) to scene 0", shown);
        Assert.Contains("dialog: 分享成功", shown);
        // The wechat command delivers the reply to a request identified by 32 hex digits.
        Assert.Matches("wechat: reply to [0-9a-f]{32}: text \"text\": \"this is a text\"", Do("wechat"));
    }

    [Fact]
    public void WeiboPostsTheCaptionAfterSignInAndGoesBack()
    {
        Compare();
        var shown = Do("tap WeiboShare");
        // The captured result shown for the caption is 480 by 800.
        Assert.Contains("ImageDisplay: Image source=480x800", shown);
        Assert.Contains("shareText_tbx: TextBox text=\"The robot guessed how similar we are.\"", shown);
        Do("type shareText_tbx Look at us");
        Assert.Contains("sign-in: https://api.weibo.com/oauth2/authorize?client_id=YOUR_WEIBO_APP_KEY", Do("tap accept_btn"));
        shown = Do("signin");
        // The posted file name contains only digits and dashes before .png.
        Assert.Matches("weibo: post \"Look at us\" with [-0-9]+.png \\(\\d+ bytes\\)", shown);
        Assert.Contains("dialog: Shared.", shown);
        Assert.Contains("page: ResultPage", shown);
    }

    [Fact]
    public void WeiboPostsTheDefaultTextForABlankCaptionAndAFailedSignInSaysSo()
    {
        Compare();
        // Types a blank caption, then opens sign-in.
        Do("tap WeiboShare", "type shareText_tbx  ", "tap accept_btn");
        // Going back from sign-in cancels it, reports UserCancel and shows accept_btn again.
        var shown = Do("back");
        Assert.Contains("dialog: Sign-in failed. UserCancel", shown);
        Assert.Contains("+ accept_btn: AppBarButton\n", shown);
        Do("tap accept_btn");
        // The blank caption is replaced by the default text.
        Assert.Contains("weibo: post \"The robot guessed how similar we are.\"", Do("signin"));
    }

    [Fact]
    public void DownloadCopiesTheCapturedResultIntoSavedPictures()
    {
        Compare();
        var saved = Path.Combine(services.Folder, "phone", "Pictures", "Saved Pictures");
        // Services is shared by the whole class, so earlier tests may already have saved files
        // here.
        int before = Directory.Exists(saved) ? Directory.GetFiles(saved).Length : 0;
        Do("tap DownloadShare");
        var files = Directory.GetFiles(saved, "*.png");
        Assert.Equal(before + 1, files.Length);
        // Each saved file must start with the PNG signature.
        Assert.All(files, f => Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(f).Take(4)));
    }
}

/// <summary>The shares of other cultures.</summary>
public class ChineseShareTests : PhoneTest
{
    /// <summary>
    /// zh-CN swaps the Facebook and Twitter shares for Chinese services.
    /// </summary>
    public ChineseShareTests(Services services) : base(services, "zh-CN") { }

    [Fact]
    public void LinkSharesOpenTheirUrlsAndWeChatShowsTheQrCode()
    {
        var shown = Compare();
        Assert.DoesNotContain("PageBottomControl.FacebookShare", shown);
        Assert.StartsWith("launch: http://service.t.sina.com.cn/share/share.php?url=http%3A%2F%2Fwww.TwinsOrNot.net", Do("tap PageBottomControl.WeiboShare"));
        Assert.StartsWith("launch: http://v.t.qq.com/share/share.php?url=http%3A%2F%2Fwww.TwinsOrNot.net", Do("tap PageBottomControl.TingShare"));
        Assert.StartsWith("launch: http://widget.renren.com/dialog/share?resourceUrl=http%3A%2F%2Fwww.TwinsOrNot.net", Do("tap PageBottomControl.RenRenShare"));
        Assert.StartsWith("launch: http://sns.qzone.qq.com/cgi-bin/qzshare/cgi_qzshare_onekey?url=http%3A%2F%2Fwww.TwinsOrNot.net", Do("tap PageBottomControl.QZoneShare"));
        // WeChat in the bottom control shows a QR code border, and tapping that border hides it
        // again.
        Assert.Contains("+ PageBottomControl.QrBorder: Border", Do("tap PageBottomControl.WeixinShare"));
        Assert.Contains("- PageBottomControl.QrBorder", Do("tap PageBottomControl.QrBorder"));
    }
}
