using TwinsOrNotRobot.Helper;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace TwinsOrNotRobot
{
    public sealed partial class App : Application
    {
        /// <summary>
        /// The two pictures of the pages flow (ImageSelectPage, OnePhotoPage, ResultPage).
        /// </summary>
        public static FaceEntity faceLeft;
        public static FaceEntity faceRight;

        public App()
        {
            this.InitializeComponent();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            Frame rootFrame = Window.Current.Content as Frame;
            if (rootFrame == null)
            {
                rootFrame = new Frame();
                Window.Current.Content = rootFrame;
            }
            if (rootFrame.Content == null)
            {
                // No parameter: ImageSelectPage then chooses the first picture.
                rootFrame.Navigate(typeof(ImageSelectPage));
            }
            Window.Current.Activate();
        }

        /// <summary>
        /// A web sign-in continues the page that started it; WeChat's requests and answers go to WeChatSDKImpl.
        /// </summary>
        protected override void OnActivated(IActivatedEventArgs args)
        {
            var continuable = (Window.Current.Content as Frame)?.Content as IWebAuthenticationContinuable;
            if (args is WebAuthenticationBrokerContinuationEventArgs && continuable != null)
            {
                continuable.ContinueWebAuthentication((WebAuthenticationBrokerContinuationEventArgs)args);
            }
            else if (args is ProtocolActivatedEventArgs)
            {
                new WeChatSDKImpl().Handle((ProtocolActivatedEventArgs)args);
            }
        }
    }
}
