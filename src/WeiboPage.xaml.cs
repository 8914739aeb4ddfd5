/*
 * Shares an image to Weibo. The page receives a StorageFile as its navigation parameter, displays
 * it, and posts it to Weibo with the text the user enters. OnNavigatedTo loads the image and sets
 * the SDK's static app settings. The accept button then either posts right away or starts OAuth
 * login first. A login result comes back through client_LoginCallback, either directly or via
 * ContinueWebAuthentication after the web authentication broker returns. StartShare performs the
 * post and re-enables the inputs that the click handler disabled.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using WeiboSDKForWinRT;
using Windows.ApplicationModel.Resources;
using Windows.Storage.Streams;
namespace TwinsOrNotRobot
{
    public sealed partial class WeiboPage : Page,IWebAuthenticationContinuable
    {
        /// <summary>
        /// Forwards the page's navigation overrides and raises LoadState/SaveState, whose handlers
        /// on this page are empty.
        /// </summary>
        private HowOld.Common.NavigationHelper navigationHelper;
        private HowOld.Common.ObservableDictionary defaultViewModel = new HowOld.Common.ObservableDictionary();
        /// <summary>
        /// Set from the navigation parameter in OnNavigatedTo. The click handler checks it for
        /// null, and StartShare uploads the file from its Path.
        /// </summary>
        private StorageFile fileToShare;
        /// <summary>
        /// Supplies the localized strings looked up by key for the default text and for the result
        /// dialogs.
        /// </summary>
        private ResourceLoader resourceLoader = new ResourceLoader();
        public WeiboPage()
        {
            this.InitializeComponent();
            this.navigationHelper = new HowOld.Common.NavigationHelper(this);
            // The handlers are subscribed in the constructor so they are attached before the first
            // OnNavigatedTo reaches the helper.
            this.navigationHelper.LoadState += this.NavigationHelper_LoadState;
            this.navigationHelper.SaveState += this.NavigationHelper_SaveState;
        }
        /// <summary>
        /// Gets the <see cref="HowOld.Common.NavigationHelper"/> associated with this <see cref="Page"/>.
        /// </summary>
        public HowOld.Common.NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        /// <summary>
        /// 可将此项用于绑定到页的视图模型。
        /// </summary>
        public HowOld.Common.ObservableDictionary DefaultViewModel
        {
            get { return this.defaultViewModel; }
        }
        /// <summary>
        /// 使用在导航过程中传递的内容填充页。  在从以前的会话
        /// 重新创建页时，也会提供任何已保存状态。
        /// </summary>
        /// <param name="sender">
        /// 事件的来源; 通常为 <see cref="HowOld.Common.NavigationHelper"/>
        /// </param>
        /// <param name="e">事件数据，其中既提供在最初请求此页时传递给
        /// <see cref="Frame.Navigate(Type, Object)"/> 的导航参数，又提供
        /// 此页在以前会话期间保留的状态的
        /// 字典。  首次访问页面时，
        /// 状态将为 null。</param>
        private void NavigationHelper_LoadState(object sender, HowOld.Common.LoadStateEventArgs e)
        {

        }

        /// <summary>
        /// 在将要销毁此页之前保留与此页关联的状态。
        /// </summary>
        /// <param name="sender">事件的来源; 通常为 <see cref="HowOld.Common.NavigationHelper"/></param>
        /// <param name="e">提供要使用可序列化状态进行填充的空字典
        /// 的事件数据。</param>
        private void NavigationHelper_SaveState(object sender, HowOld.Common.SaveStateEventArgs e)
        {

        }

        #region NavigationHelper 注册

        /// 此部分中提供的方法只是作为一种使
        /// NavigationHelper 可响应页面的导航方法的方法。
        /// 
        /// 页面特有的逻辑应放置在以下事件处理程序中，
        /// 如 <see cref="HowOld.Common.NavigationHelper.LoadState"/>
        /// 和  <see cref="HowOld.Common.NavigationHelper.SaveState"/>
        /// 中所述。
        /// 除了在以前的会话期间保留的页面状态以外，
        /// LoadState 方法中还提供导航参数。

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedTo(e);
            // The as-cast yields null for any parameter that is not a StorageFile, which sends the
            // user back.
            fileToShare = e.Parameter as StorageFile;

            if (fileToShare == null)
            {
                navigationHelper.GoBack();
            }
            else
            {

                using IRandomAccessStreamWithContentType stream = await fileToShare.OpenReadAsync();
                // The awaited SetSourceAsync finishes reading before the using declaration
                // disposes the stream at the end of the block.
                await this.bmpDisplay.SetSourceAsync(stream);

            }

            // These static SDK settings are assigned on every navigation to this page, before the
            // click handler creates any ClientOAuth or SdkNetEngine.
            WeiboSDKForWinRT.SdkData.AppKey = "YOUR_WEIBO_APP_KEY";
            WeiboSDKForWinRT.SdkData.AppSecret = "YOUR_WEIBO_APP_SECRET";
            WeiboSDKForWinRT.SdkData.RedirectUri = "http://dict.bing.com.cn/";

            // Each navigation resets the text box to the localized default, replacing any earlier
            // edit.
            shareText_tbx.Text = resourceLoader.GetString("DefaultShareToWeiboText");
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedFrom(e);
        }

        #endregion
        async private void accept_btn_Click(object sender, RoutedEventArgs e)
        {
            if (fileToShare != null)
            {
                ClientOAuth client = new ClientOAuth();
                // Disabling the inputs and showing progress blocks a second submission while the
                // login or post is pending. They are restored at the end of StartShare or when
                // login fails.
                this.accept_btn.IsEnabled = false;
                shareText_tbx.IsEnabled = false;
                share_prs.Visibility = Windows.UI.Xaml.Visibility.Visible;
                if (!client.IsAuthorized)
                {

                    // When not yet authorized, the share continues only once the login callback
                    // reports success.
                    client.LoginCallback += this.client_LoginCallback;
                    client.BeginOAuth();

                }
                else
                {
                    await StartShare();
                }

            }

        }

        async private Task StartShare()
        {
            CmdPostMsgWithPic obj = new CmdPostMsgWithPic();
            // Empty or whitespace-only text falls back to the localized default status.
            obj.Status = string.IsNullOrWhiteSpace(shareText_tbx.Text) ? resourceLoader.GetString("DefaultShareToWeiboText") : shareText_tbx.Text;
            obj.PicPath = fileToShare.Path;

            SdkRequestType requestType = SdkRequestType.Write;

            SdkNetEngine engine = new SdkNetEngine();

            SdkResponse response = await engine.RequestCmd(requestType, obj);
            MessageDialog dlg = null;
            if (response.errCode == SdkErrCode.Errcode_Success)
            {
                dlg = new MessageDialog(resourceLoader.GetString("ShareSuccess"));
                // On success the page navigates back first, then shows the success dialog.
                navigationHelper.GoBack();
            }
            else
            {
                // The failure dialog appends the raw response content to the localized prefix.
                dlg = new MessageDialog(resourceLoader.GetString("ShareFailed") + response.content);

            }
            await dlg.ShowAsync();
            this.accept_btn.IsEnabled = true;
            shareText_tbx.IsEnabled = true;
            share_prs.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
        }

        /// <summary>
        /// Shared completion path for in-page login and resumed web authentication. Success
        /// proceeds to StartShare, which restores the inputs itself. Failure shows the SDK error
        /// message and restores them here.
        /// </summary>
        async private void client_LoginCallback(bool isSucess, SdkAuthError err, SdkAuth2Res response)
        {

            MessageDialog msgDlg = null;
            if (isSucess)
            {
                msgDlg = new MessageDialog(resourceLoader.GetString("AuthSuccess"));

                await StartShare();

            }
            else
            {
                msgDlg = new MessageDialog(resourceLoader.GetString("AuthFailed") + err.errMessage);
                await msgDlg.ShowAsync();
                this.accept_btn.IsEnabled = true;
                shareText_tbx.IsEnabled = true;
                share_prs.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Invoked with the broker's result when authentication resumes. A fresh client is wired to
        /// the same callback so the result finishes the share the same way as an in-page login.
        /// </summary>
        public void ContinueWebAuthentication(WebAuthenticationBrokerContinuationEventArgs args)
        {
            ClientOAuth client = new ClientOAuth();
            client.LoginCallback += this.client_LoginCallback;
            client.continueAuth(args.WebAuthenticationResult);

        }

    }
}
