/*
 * A footer control that shows social sharing links chosen by the current culture, fetches share
 * counts in the background, and navigates the host page onward. The constructor shows one set of
 * share buttons for each culture group. Tap handlers either pass a fixed URL to the system
 * launcher or toggle the QR overlay. On load, a worker thread fills the two static count fields
 * through ShareHelper, then returns to the UI dispatcher to show or collapse the count badges.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using TwinsOrNotRobot.Helper;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using System.Globalization;

namespace TwinsOrNotRobot
{
    public sealed partial class PageBottomControl : UserControl
    {
        /// <summary>
        /// Static, so one assignment serves every instance; FindMore_Tapped reads its Frame, so it
        /// must be non-null before that button is tapped.
        /// </summary>
        public static Page hostPage { get; set; }

        /// <summary>
        /// Static caches of the last fetched counts, shared by all instances and written from a
        /// background thread in UserControl_Loaded; null or whitespace means there is no count to
        /// show.
        /// </summary>
        public static string facebookCount;
        public static string twitterCount;

        public PageBottomControl()
        {
            this.InitializeComponent();
            // Any culture whose English name contains "English", e.g. "English (United States)",
            // gets the Facebook and Twitter buttons and count labels; every other culture gets the
            // five other share buttons instead. Controls not set here keep the visibility the XAML
            // gives them.
            CultureInfo culture = CultureInfo.CurrentCulture;
            if (culture.EnglishName.Contains("English")) {
                FacebookShare.Visibility = Visibility.Visible;
                TwitterShare.Visibility = Visibility.Visible;
                FacebookCount.Visibility = Visibility.Visible;
                TwitterCount.Visibility = Visibility.Visible;
            }
            else {
                QZoneShare.Visibility = Visibility.Visible;
                WeiboShare.Visibility = Visibility.Visible;
                WeixinShare.Visibility = Visibility.Visible;
                TingShare.Visibility = Visibility.Visible;
                RenRenShare.Visibility = Visibility.Visible;
            }
        }

        private async void FacebookShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // LaunchUriAsync hands the share page to the default browser; the app itself posts
            // nothing.
            await Windows.System.Launcher.LaunchUriAsync(new Uri("https://www.facebook.com/sharer/sharer.php?sdk=joey&u=http%3A%2F%2Ftwinsornot.net%2F&display=popup&ref=plugin&src=share_button"));
        }

        private async void TwitterShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri("https://twitter.com/intent/tweet?original_referer=http%3A%2F%2Freferer-host.example%3A21517%2F&text=The%20%23HowSimilarRobot%20guesses%20how%20similar%20are%20you%20using%20Machine%20Learning.&tw_p=tweetbutton&url=http%3A%2F%2FTwinsOrNot.net"));
        }

        private async void QZoneShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Like the other share handlers, this sends a fixed, pre-encoded query string, so
            // nothing from the user's own result goes into it.
            await Windows.System.Launcher.LaunchUriAsync(new Uri("http://sns.qzone.qq.com/cgi-bin/qzshare/cgi_qzshare_onekey?url=http%3A%2F%2Fwww.TwinsOrNot.net&title=%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC&appkey=&pics=https%3A%2F%2Ftwinsornot.blob.core.windows.net%2Fimages%2Ftwinsornot_result_ch.jpg&summary=%23%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC%23%E7%81%AB%E7%88%86%E4%BD%A0%E7%9A%84%E4%B8%96%E7%95%8C%2C%20%E8%AF%95%E8%AF%95%E4%BD%A0%E4%BB%AC%E6%9C%89%E5%A4%9A%E5%83%8F"));
        }

        private async void WeiboShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri("http://service.t.sina.com.cn/share/share.php?url=http%3A%2F%2Fwww.TwinsOrNot.net&appkey=&title=%23%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC%23%E7%81%AB%E7%88%86%E4%BD%A0%E7%9A%84%E4%B8%96%E7%95%8C%2C%20%E8%AF%95%E8%AF%95%E4%BD%A0%E4%BB%AC%E6%9C%89%E5%A4%9A%E5%83%8F&pic=https%3A%2F%2Ftwinsornot.blob.core.windows.net%2Fimages%2Ftwinsornot_result_ch.jpg&ralateUid=&searchPic=false"));
        }

        private async void DownloadShare_Tapped(object sender, TappedRoutedEventArgs e)
        {

        }

        private void FindMore_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Navigation goes through the host page's Frame because this UserControl is not itself
            // a Page and has no Frame.
            hostPage.Frame.Navigate(typeof(TheMagicPage));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Captured on the UI thread before Task.Run, because CoreWindow.GetForCurrentThread
            // returns null on a worker thread and UI elements may only be changed through this
            // dispatcher.
            var uiDispacther = CoreWindow.GetForCurrentThread().Dispatcher;
            Task.Run(() =>
            {
                try
                {
                    // Both calls run off the UI thread; if GetLikes throws, GetTweets is skipped
                    // and twitterCount keeps whatever value it already had.
                    facebookCount = ShareHelper.GetLikes();
                    twitterCount = ShareHelper.GetTweets();
                }
                catch
                {
                    // On failure, each badge whose count is still blank is collapsed, while a
                    // count left from an earlier load stays visible.
                    uiDispacther.RunAsync(CoreDispatcherPriority.Normal, () =>
                 {
                     if (string.IsNullOrWhiteSpace(facebookCount))
                     {
                         FacebookCountBorder.Visibility = Visibility.Collapsed;
                     }
                     if (string.IsNullOrWhiteSpace(twitterCount))
                     {
                         TwitterCountBorder.Visibility = Visibility.Collapsed;
                     }
                 });
                }

            // Queued after the try/catch whether or not fetching threw, so each non-blank count
            // gets its badge shown with its text; e.g. facebookCount "42" makes
            // FacebookCountBorder visible and sets FacebookCount to 42.
            uiDispacther.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                if (!string.IsNullOrWhiteSpace(facebookCount))
                {
                    FacebookCountBorder.Visibility = Visibility.Visible;
                    FacebookCount.Text = facebookCount;
                }

                if (!string.IsNullOrWhiteSpace(twitterCount))
                {
                    TwitterCountBorder.Visibility = Visibility.Visible;
                    TwitterCount.Text = twitterCount;
                }
            });
            });
        }

        private async void WeixinShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The QR overlay stays up until QrBorder_Tapped collapses it.
            QrBorder.Visibility = Visibility.Visible;
        }

        private async void TingShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri("http://v.t.qq.com/share/share.php?url=http%3A%2F%2Fwww.TwinsOrNot.net&title=%23%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC%23%E7%81%AB%E7%88%86%E4%BD%A0%E7%9A%84%E4%B8%96%E7%95%8C%2C%20%E8%AF%95%E8%AF%95%E4%BD%A0%E4%BB%AC%E6%9C%89%E5%A4%9A%E5%83%8F&pic=https%3A%2F%2Ftwinsornot.blob.core.windows.net%2Fimages%2Ftwinsornot_result_ch.jpg"));
        }

        private async void RenRenShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri("http://widget.renren.com/dialog/share?resourceUrl=http%3A%2F%2Fwww.TwinsOrNot.net&title=%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC&appkey=&pic=https%3A%2F%2Ftwinsornot.blob.core.windows.net%2Fimages%2Ftwinsornot_result_ch.jpg&content=%23%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC%23%E7%81%AB%E7%88%86%E4%BD%A0%E7%9A%84%E4%B8%96%E7%95%8C%2C%20%E8%AF%95%E8%AF%95%E4%BD%A0%E4%BB%AC%E6%9C%89%E5%A4%9A%E5%83%8F&message="));
        }

        private void QrBorder_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // A tap anywhere on the overlay dismisses it.
            QrBorder.Visibility = Visibility.Collapsed;

        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
