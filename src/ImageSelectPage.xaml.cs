/*
 * Lets the user pick a photo for one of two faces, either from the picture library or through
 * BingImagePage, and passes the FaceEntity on to the next page. OnNavigatedTo decides which face
 * is being filled: a string parameter starts step two with a new App.faceRight, and any other
 * non-bool parameter starts step one with a new App.faceLeft. The private face field points at
 * whichever was created. AddFromPhoto_Click opens the picker and subscribes ViewActivated, which
 * receives the picked file, stores it in face.image and navigates to OnePhotoPage.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace TwinsOrNotRobot
{
    public sealed partial class ImageSelectPage : Page
    {
        private HowOld.Common.NavigationHelper navigationHelper;
        /// <summary>
        /// Current application view, kept so the picker result can be caught through its Activated
        /// event after PickSingleFileAndContinue hands control away.
        /// </summary>
        private CoreApplicationView view;

        public ImageSelectPage()
        {
            this.InitializeComponent();
            // Required caching keeps this page instance alive, so the face field survives
            // navigating away and back; the bool case in OnNavigatedTo returns without assigning
            // face and relies on that.
            this.NavigationCacheMode = NavigationCacheMode.Required;
            view = CoreApplication.GetCurrentView();


            this.navigationHelper = new HowOld.Common.NavigationHelper(this);
            this.navigationHelper.LoadState += this.NavigationHelper_LoadState;
            this.navigationHelper.SaveState += this.NavigationHelper_SaveState;
        }

        /// <summary>
        /// NavigationHelper 在各页面中用于辅助导航和
        /// 进程生命期管理
        /// </summary>
        public HowOld.Common.NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        /// <summary>
        /// 填充页面所使用的“状态对象”的字典。该字典可作为
        /// NavigationHelper 在页面动态临时存储所有可能不会因进程
        /// 进程终止而保留下来的状态--删除状态条目，但
        /// 超出会话的生存期。如果应用程序
        /// 成功，则随态对象通过
        /// </summary>
        /// <param name="sender">
        /// 事件的源，通常为 <see cref="NavigationHelper"/>
        /// </param>
        /// <param name="e">提供要在导航请求的初始化期间
        /// 使用的 <see cref="LoadStateEventArgs"/>，以及
        /// 与
        /// 此页的一个会话。首次访问页面时，
        /// 状态可能为 null。</param>
        private void NavigationHelper_LoadState(object sender, HowOld.Common.LoadStateEventArgs e)
        {
        }

        /// <summary>
        /// 保留与此页关联的状态。应用程序
        /// 进程终止处理。该字典遵循与
        /// 序列化对象相同的规则。
        /// </summary>
        /// <param name="sender">
        /// 事件的源，通常为 <see cref="NavigationHelper"/>
        /// </param>
        /// <param name="e">提供要使用可序列化的
        /// 状态填充的空 <see cref="SaveStateEventArgs"/>。</param>
        private void NavigationHelper_SaveState(object sender, HowOld.Common.SaveStateEventArgs e)
        {
        }

        #region NavigationHelper 注册

        /// <summary>
        /// 此部分中提供的方法只是用于使
        /// <see cref="NavigationHelper"/> 能够响应页面的导航方法。
        /// 应将页面特定逻辑放入以下事件，
        /// <see cref="NavigationHelper.LoadState"/>
        /// 和 <see cref="NavigationHelper.SaveState"/>。
        /// 除路由键外，LoadState 方法中还
        /// 有一个导航参数可用。
        /// </summary>
        /// <param name="e">提供导航方法数据和
        /// 无法取消导航请求的事件处理程序。</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            
            navigationHelper.OnNavigatedTo(e);

            // A string parameter means the second face is being chosen, so the step-two tip is
            // shown.
            if (e.Parameter is string) 
            {
                stepTwoTip.Visibility = Visibility.Visible;
                App.faceRight = new FaceEntity();
                face = App.faceRight;
                // Only for "StepTwoNoBack" on a forward navigation is the previous page dropped
                // from the back stack, so Back skips it; returning via Back leaves the stack
                // alone.
                if (string.Equals(e.Parameter as string, "StepTwoNoBack") && e.NavigationMode == NavigationMode.New)
                {
                    this.Frame.BackStack.RemoveAt(this.Frame.BackStack.Count - 1);
                }
            }
            else {
                // A bool parameter only removes the most recent back-stack entry and keeps the
                // current face and tip unchanged.
                if (e.Parameter is bool)
                {
                    this.Frame.BackStack.RemoveAt(this.Frame.BackStack.Count - 1);
                    return;
                }
                stepTwoTip.Visibility = Visibility.Collapsed;
                App.faceLeft = new FaceEntity();
                face = App.faceLeft;
            }
        }


        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            navigationHelper.OnNavigatedFrom(e);
        }

        #endregion

        private void ViewActivated(CoreApplicationView sender, IActivatedEventArgs args1)
        {
            // Only a file picker continuation is handled, and only then is the handler detached,
            // so one pick triggers one navigation.
            var args = args1 as FileOpenPickerContinuationEventArgs;
            if (args != null)
            {
                view.Activated -= ViewActivated;
                // An empty file list means nothing was picked; the page stays and face keeps no
                // image.
                if (args.Files.Count == 0)
                {
                    return;
                }
                face.image = args.Files[0];
                Frame.Navigate(typeof(OnePhotoPage), face);
            }
        }

        private FaceEntity face;
        private void AddFromPhoto_Click(object sender, RoutedEventArgs e)
        {
            var fileOpenPicker = new FileOpenPicker();

            fileOpenPicker.SuggestedStartLocation = PickerLocationId.PicturesLibrary;
            fileOpenPicker.ViewMode = PickerViewMode.Thumbnail;
            fileOpenPicker.FileTypeFilter.Clear();
            fileOpenPicker.FileTypeFilter.Add(".bmp");
            fileOpenPicker.FileTypeFilter.Add(".png");
            fileOpenPicker.FileTypeFilter.Add(".jpeg");
            fileOpenPicker.FileTypeFilter.Add(".jpg");

            fileOpenPicker.PickSingleFileAndContinue();
            // Subscribing after the picker call still works because the result arrives through a
            // later activation of this view.
            view.Activated += ViewActivated;
        }

        private void AddFormBingButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands BingImagePage the face set up in OnNavigatedTo, the left or right one
            // depending on the step.
            Frame.Navigate(typeof(BingImagePage), face);
        }

        private void TextBlock_SelectionChanged(object sender, RoutedEventArgs e)
        {

        }
    }
}
