/*
 * Lets the user type a query, runs an image search on a pool thread, and fills a horizontal strip
 * of images with the result thumbnails. Scrolling the strip turns the horizontal offset into
 * selectIndex, which moves an indicator and shows the selected result's host text. searchResult is
 * written by the search task and read by the scroll and use-picture handlers. The FaceEntity
 * received on navigation gets the selected full-size URL and is passed on to OnePhotoPage.
 */
using System;
using Windows.ApplicationModel.Resources;
using Windows.Storage;
using Microsoft.ProjectOxford.Face;
using Microsoft.ProjectOxford.Face.Contract;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;
using Windows.Storage.Streams;
using Newtonsoft.Json;
using System.Text;
using Windows.Web.Http;
using Windows.UI.Xaml.Media.Imaging;
using System.Threading.Tasks;
using Windows.UI.Popups;
using System.Linq;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI.Input;
using HowOld.Common;
using Windows.UI.Core;
using TwinsOrNotRobot.Helper;
using System.Globalization;

namespace TwinsOrNotRobot
{
    /// <summary>
    /// 可用于自身或导航至 Frame 内部的空白页。
    /// </summary>
    public sealed partial class BingImagePage : Page
    {
        /// <summary>
        /// Width of one strip slot; the offset-to-index division and the initial scroll position
        /// both depend on it.
        /// </summary>
        private const double ImageWidth = 250;

        private int selectIndex;

        /// <summary>
        /// Null until a search returns; a later search that throws leaves the previous array in
        /// place.
        /// </summary>
        private BingSearchResult[] searchResult;

        private NavigationHelper navigationHelper;

        /// <summary>
        /// Entity received in OnNavigatedTo; Button_Click_UsePic fills its image and forwards it.
        /// </summary>
        private FaceEntity face;

        private ResourceLoader rsLoader = new ResourceLoader();

        public BingImagePage()
        {
            this.InitializeComponent();

            // 此页的导航辅助帮助程序
            navigationHelper = new NavigationHelper(this);
            // Both handlers below are empty, so no page state is saved or restored between
            // sessions.
            navigationHelper.LoadState += NavigationHelper_LoadState;
            navigationHelper.SaveState += NavigationHelper_SaveState;
        }

        /// <summary>
        /// 获取与此 <see cref="Page"/> 关联的 <see cref="NavigationHelper"/>。
        /// </summary>
        public NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        #region 导航支持

        /// <summary>
        /// 填充页面时调用。
        /// </summary>
        /// <param name="sender">事件的来源；通常为 <see cref="NavigationHelper"/></param>
        /// <param name="e">事件数据，其中既提供在最初请求此页时传递给
        /// <see cref="Frame.Navigate(Type, Object)"/> 的导航参数，又提供
        /// 此页在以前会话期间保留的状态的
        /// 字典。首次访问页面时，该状态将为空。</param>
        private void NavigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
        }

        /// <summary>
        /// 在将要销毁页面时保留状态
        /// </summary>
        /// <param name="sender">事件的来源；通常为 <see cref="NavigationHelper"/></param>
        /// <param name="e">事件数据，其中提供要使用可序列化状态填充的空字典。</param>
        private void NavigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
        }

        #endregion
        /// <summary>
        /// 调用以将页面插入到框架中。
        /// </summary>
        /// <param name="e">描述如何访问该页的事件数据。
        /// 通常用于配置页。</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            navigationHelper.OnNavigatedTo(e);
            // A parameter of any other type leaves face as it was.
            if (e.Parameter is FaceEntity)
            {
                face = e.Parameter as FaceEntity;
            }
        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            navigationHelper.OnNavigatedFrom(e);
        }
        private void sc_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            // The offset is truncated to a slot index, e.g. 600 / 250 gives 2, which moves the
            // indicator to a left margin of 12 + 2 * 25 = 62.
            selectIndex = (int)(sc.HorizontalOffset / ImageWidth);
            ScrollBar.Margin = new Thickness(12 + selectIndex * 25, 0, 0, 0);
            ScrollBar.Visibility = Visibility.Visible;
            if (searchResult == null || selectIndex >= searchResult.Count())
            {
                ImageHost.Visibility = Visibility.Collapsed;
            }
            else
            {
                ImageHost.Visibility = Visibility.Visible;
                // Only the text before the first '/' is shown, so a value like host/path/pic shows
                // host; a value without '/' is shown whole.
                if (searchResult[selectIndex].OriginImageUrl.Contains('/'))
                {
                    ImageHost.Text = searchResult[selectIndex].OriginImageUrl.Split('/')[0];
                }
                else
                {
                    ImageHost.Text = searchResult[selectIndex].OriginImageUrl;
                }
            }
        }

        /// <summary>
        /// Static clients are shared by every page instance; this one adds the zh-CN market, the
        /// one below sets no market.
        /// </summary>
        private static ImageSearchClient imageSearchCNClient = new ImageSearchClient("https://www.bing.com/api/v3/images/search?appid=YOUR_BING_APP_ID&mkt=zh-CN&safeSearch=Moderate");

        private static ImageSearchClient imageSearchClient = new ImageSearchClient("https://www.bing.com/api/v3/images/search?appid=YOUR_BING_APP_ID&safeSearch=Moderate");

        private async void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // The banner only informs; the search below still runs when the network check fails.
            if(!Utility.IsNetworkAvailable())
            {
                brNetworkNotFound.Opacity = 1;
                brNetworkNotFound.Visibility = Visibility.Visible;
            }
            if (!string.IsNullOrWhiteSpace(SearchTextBox.Text))
            {
                // Copies the page's own visibility, which shows the progress bar while the page is
                // visible.
                pbRequest.Visibility = this.Visibility;
                // Captured here on the UI thread because the work below runs on a pool thread and
                // must send every control update back through this dispatcher.
                var dispatcher = CoreWindow.GetForCurrentThread().Dispatcher;
                string searchContent = SearchTextBox.Text;
                await Task.Run(async () =>
                {
                    try
                    {
                        var culture = CultureInfo.CurrentCulture;
                        // Cultures whose English name contains English use the market-free client;
                        // every other culture uses the zh-CN client.
                        if (culture.EnglishName.Contains("English"))
                        {
                            this.searchResult = await imageSearchClient.SearchImages(searchContent);
                        }
                        else
                        {
                            this.searchResult = await imageSearchCNClient.SearchImages(searchContent);
                        }
                    }
                    catch (Exception)
                    {
                        // The dialog is queued without awaiting, so execution falls through to the
                        // update below, which still hides the progress bar.
                        dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => 
                        {
                            MessageDialog msg = new MessageDialog(rsLoader.GetString("networkNotFoundTip"));
                            msg.ShowAsync();
                        });
                    }
                    await dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        if (this.searchResult != null)
                        {
                            // Filling starts at child 1 and stops when the index reaches Count -
                            // 1, so the first and last children never get a result; with 7
                            // children at most 5 results land in children 1 to 5, and fewer
                            // results end the loop early.
                            int searchResultIndex = 1;
                            foreach (var result in this.searchResult)
                            {
                                BitmapImage bitImage = new BitmapImage();
                                bitImage.UriSource = new Uri(result.ScrollImageUrl, UriKind.Absolute);
                                (this.SearchReaultPanel.Children[searchResultIndex++] as Image).Source = bitImage;
                                if (searchResultIndex == this.SearchReaultPanel.Children.Count - 1)
                                    break;
                            }
                            // With 7 children this is 250 * 7 / 2 - 250 = 875 - 250 = 625, which
                            // sc_ViewChanged truncates to selectIndex 2.
                            this.sc.ChangeView(ImageWidth * this.SearchReaultPanel.Children.Count / 2 - ImageWidth, null, null);
                            // The use-picture button appears only once a search has produced an
                            // array.
                            this.UsePicButton.Visibility = this.Visibility;
                        }
                        this.pbRequest.Visibility = Visibility.Collapsed;
                    });
                });
            }
        }

        private void brNetworkNotFound_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The banner stays until a tap finds the network available again.
            if(Utility.IsNetworkAvailable())
            {
                this.brNetworkNotFound.Visibility = Visibility.Collapsed;
            }
        }

        private void TipTextBlock_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Swaps the hint text for the editable search box.
            SearchTextBox.Visibility = Visibility.Visible;
            SearchTipTextBlock.Visibility = Visibility.Collapsed;
        }

        private void Button_Click_UsePic(object sender, RoutedEventArgs e)
        {
            // The URL string is stored in the object-typed image field, and the same FaceEntity
            // passed in is handed on to OnePhotoPage. An empty slot has nothing to use.
            if (selectIndex >= this.searchResult.Count())
                return;
            // Stores the full-size MainImageUrl, not the ScrollImageUrl thumbnail shown in the
            // strip.
            face.image = this.searchResult[selectIndex].MainImageUrl;
            this.Frame.Navigate(typeof(OnePhotoPage), face);
        }

        private void SearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void SearchTextBox_KeyDown(object sender, Windows.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                // Enter reuses the search path; the handler reads neither sender nor arguments, so
                // nulls are passed, and being async void it returns at its first await.
                SearchButton_Click(null, null);
            }
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing hides the hint and brings the box to full opacity.
            SearchTipTextBlock.Visibility = Visibility.Collapsed;
            SearchTextBox.Opacity = 1;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Keyboard focus on load lets the user type a query straight away.
            SearchTextBox.Focus(Windows.UI.Xaml.FocusState.Keyboard);
        }
    }
}
