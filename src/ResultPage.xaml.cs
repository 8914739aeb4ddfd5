/*
 * Shows the outcome of a two-face comparison and lets the user share it, submit photos or start
 * over with a new photo. OnNavigatedTo takes a Tuple<bool, Faces> from navigation and turns its
 * confidence into a localized phrase, a rounded percentage and a bar width. It then loads both
 * pictures, either from a URI string or from a StorageFile. When a picture finishes opening, the
 * selected face is outlined if that picture holds more than one face. Several share handlers first
 * capture the ShareZone element as an image file, while others launch share URLs. Picking a
 * replacement photo uses the picker's continuation through the view's Activated event and writes
 * the result into App.faceLeft or App.faceRight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Globalization.NumberFormatting;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Interop;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using MicroMsg.sdk;
using Microsoft.ProjectOxford.Face;
using Microsoft.ProjectOxford.Face.Contract;
using Newtonsoft.Json;
using HowOld;

namespace TwinsOrNotRobot
{

    public sealed partial class ResultPage : Page
    {
        /// <summary>
        /// Raises LoadState and SaveState and forwards this page's navigation events; both state
        /// handlers here are empty.
        /// </summary>
        private HowOld.Common.NavigationHelper navigationHelper;

        /// <summary>
        /// Supplies every localized string on this page: match phrases, WeChat share texts and the
        /// share-failure message.
        /// </summary>
        private Windows.ApplicationModel.Resources.ResourceLoader rsLoader = new Windows.ApplicationModel.Resources.ResourceLoader();

        public ResultPage()
        {
            this.InitializeComponent();
            this.navigationHelper = new HowOld.Common.NavigationHelper(this);
            this.navigationHelper.LoadState += NavigationHelper_LoadState;
            this.navigationHelper.SaveState += NavigationHelper_SaveState;
            // Kept so AddFromPhoto_Click can subscribe to activation, which is how the file
            // picker's continuation result arrives.
            view = Windows.ApplicationModel.Core.CoreApplication.GetCurrentView();
        }

        /// <summary>
        /// Gets the <see cref="NavigationHelper"/> associated with this
        /// <see cref="Page"/>.
        /// </summary>
        public HowOld.Common.NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        private void NavigationHelper_LoadState(object sender, HowOld.Common.LoadStateEventArgs e)
        {
        }

        private void NavigationHelper_SaveState(object sender, HowOld.Common.SaveStateEventArgs e)
        {
        }


        /// <summary>
        /// Scales the face rectangle from image pixel coordinates to the on-screen size of the
        /// Image control. An empty Size means no source size was recorded, so the decoded bitmap's
        /// pixel size is used. For example, Left 200 in a 1000-pixel-wide bitmap shown 500 wide
        /// becomes 100.
        /// </summary>
        private void  DrawFaceRect(FaceEntity face,Image imageDisplay,BitmapImage bmpDisplay,Grid imageZone, FaceRectangle faceRectangle)
        {
            if (new Size() == face.imageSize)
            {
                DrawRect(face.faceSelected, imageDisplay, imageZone, faceRectangle.Left * imageDisplay.ActualWidth / bmpDisplay.PixelWidth, faceRectangle.Top * imageDisplay.ActualHeight / bmpDisplay.PixelHeight, faceRectangle.Width * imageDisplay.ActualWidth / bmpDisplay.PixelWidth, faceRectangle.Height * imageDisplay.ActualHeight / bmpDisplay.PixelHeight);
            }
            else
            {
                DrawRect(face.faceSelected, imageDisplay, imageZone, faceRectangle.Left * imageDisplay.ActualWidth / face.imageSize.Width, faceRectangle.Top * imageDisplay.ActualHeight / face.imageSize.Height, faceRectangle.Width * imageDisplay.ActualWidth / face.imageSize.Width, faceRectangle.Height * imageDisplay.ActualHeight / face.imageSize.Height);
            }
        }
        /// <summary>
        /// Adds a white 2-pixel outline at (x, y) with size cx by cy, offset by half the free space
        /// around the centred image. For example, a zone 600 wide holding an image 500 wide shifts
        /// it by 50. The fill has alpha 1, so it is nearly invisible, and the face is kept in Tag.
        /// </summary>
        private void DrawRect(Microsoft.ProjectOxford.Face.Contract.Face face,Image imageDisplay,Grid imageZone,double x, double y, double cx, double cy)
        {
            double xbase=(imageZone.ActualWidth - imageDisplay.ActualWidth) / 2;
            double ybase=(imageZone.ActualHeight- imageDisplay.ActualHeight) / 2;
            
            Border border = new Border
            {
                Margin = new Thickness(xbase + x, ybase + y, 0, 0),
                Width = cx,
                Height = cy,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                BorderThickness = new Thickness(2),
                Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)),
                Tag=face
                
            };
            
            imageZone.Children.Add(border);
        }

        /// <summary>
        /// Picks a localized phrase by confidence band: above 900, above 600, above 300, otherwise
        /// negative, using the confidence truncated to thousandths. The modulo picks one variant
        /// per band, e.g. 0.937 gives 937, 937 % 12 + 1 = 2, so "ResponseWordPerfectMatch2". A
        /// value of exactly 900 falls into the positive band.
        /// </summary>
        private string GetMatchString(double confidence)
        {
            int value = (int)(confidence * 1000);
            if (value > 900)
            {
                return rsLoader.GetString("ResponseWordPerfectMatch" + ((value % 12) + 1));
            }

            if (value > 600)
            {
                return rsLoader.GetString("ResponseWordPositiveMatch" + ((value % 14) + 1));
            }

            if (value > 300)
            {
                return rsLoader.GetString("ResponseWordNeuralMatch" + ((value % 11) + 1));
            }

            return rsLoader.GetString("ResponseWordNegativeMatch" + ((value % 14) + 1));
        }
        /// <summary>
        /// Invoked when this page is about to be displayed in a Frame.
        /// </summary>
        /// <param name="e">Event data that describes how this page was reached.  The Parameter
        /// property is typically used to configure the page.</param>
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedTo(e);
            // The bool in the tuple decides whether the previous back-stack entry is dropped when
            // this page is reached by a new navigation, so Back skips it.
            this.parameter = e.Parameter as Tuple<bool, Faces>;
            // Requires e.Parameter to be a Tuple<bool, Faces>, because the result is dereferenced
            // without a null check.
            if (this.parameter.Item1 && e.NavigationMode == NavigationMode.New)
            {
                this.Frame.BackStack.RemoveAt(this.Frame.BackStack.Count - 1);
            }

            VerifyResult result = this.parameter.Item2.result;
            this.ResultInfo.Text = GetMatchString(result.Confidence);
            // Any confidence above 0.5 shows as 100%; at or below it the value is doubled. For
            // example, 0.33 gives 0.66, the ceiling of 6.6 is 7, and the bar shows 70%.
            double fConfidence = result.Confidence > 0.5 ? 1 : 2 * result.Confidence;
            int percent = System.Convert.ToInt32(System.Math.Ceiling(fConfidence * 10));
            percent *= 10;
            this.ResultTextBolck.Text = string.Concat(percent.ToString(), "%");
            // The bar is at most 336 wide at 100%. Once it is wider than 90, the label moves to 90
            // before its end, e.g. 70% gives 235.2 wide with a margin of 145.2.
            this.ResultBar.Width = 3.36 * percent;
            if (this.ResultBar.Width > 90)
            {
                this.ResultTextBolck.Margin = new Thickness(this.ResultBar.Width - 90, 0, 0, 0);
            }

            // An image is either a URL string or a StorageFile; anything that is not a string is
            // opened as a file.
            if (this.parameter.Item2.faceLeft.image is string)
            {
                this.Image1Display.UriSource = new Uri(this.parameter.Item2.faceLeft.image as string);
            }
            else
            {
                await this.Image1Display.SetSourceAsync(await (this.parameter.Item2.faceLeft.image as StorageFile).OpenReadAsync());
            }

            if (this.parameter.Item2.faceRight.image is string)
            {
                this.Image2Display.UriSource = new Uri(this.parameter.Item2.faceRight.image as string);
            }
            else
            {
                await this.Image2Display.SetSourceAsync(await (this.parameter.Item2.faceRight.image as StorageFile).OpenReadAsync());
            }

            // Offered only when at least one picture is a local file, since SubmitPhoto_Click
            // uploads only StorageFile images.
            if (this.parameter.Item2.faceLeft.image is StorageFile || this.parameter.Item2.faceRight.image is StorageFile)
            {
                this.HelpImprove.Visibility = Visibility.Visible;
            }
            else
            {
                this.HelpImprove.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Invoked when this page is no longer displayed.
        /// </summary>
        /// <param name="e">Event data that describes how this page was reached.  The Parameter
        /// property is typically used to configure the page.</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedFrom(e);
        }

        private void TryAnotherButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears both shared face slots before returning to MainPage.
            App.faceLeft = null;
            App.faceRight = null;
            this.Frame.Navigate(typeof(MainPage));
        }

        private async void FacebookShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
           await Windows.System.Launcher.LaunchUriAsync(new Uri(@"https://www.facebook.com/sharer/sharer.php?sdk=joey&u=http%3A%2F%2Flookalike.example%2F&display=popup&ref=plugin&src=share_button"));
        }

        private async void TwitterShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri(@"https://twitter.com/intent/tweet?original_referer=http%3A%2F%2Fdevhost.example%3A21517%2F&text=The%20%23HowSimilarRobot%20guesses%20how%20similar%20are%20you%20using%20Machine%20Learning.&tw_p=tweetbutton&url=http%3A%2F%2Flookalike.example"));
        }

        private async void QZoneShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri(@"http://sns.qzone.qq.com/cgi-bin/qzshare/cgi_qzshare_onekey?url=http%3A%2F%2Fdevhost.example%3A21517%2Fthemagic&title=%E5%BE%AE%E8%BD%AF%E8%84%B8%E7%9B%B2%E6%9C%BA%E5%99%A8%E4%BA%BA&appkey=&pics=http%3A%2F%2Fcn.faceages.example%2FImages%2Ffaces2%2Fmain6_results.png&summary=%E8%84%B8%E7%9B%B2%E6%9C%BA%E5%99%A8%E4%BA%BA%E7%81%AB%E7%88%86%E4%BD%A0%E7%9A%84%E4%B8%96%E7%95%8C%2C%20%E8%AF%95%E8%AF%95%E4%BD%A0%E4%BB%AC%E6%9C%89%E5%A4%9A%E5%83%8F"));
        }

        private async void WeiboShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Renders ShareZone to a file, and WeiboPage receives that file as its navigation
            // parameter.
            StorageFile file = await TwinsOrNotRobot.Helper.Utility.CaptureUIElementAsHistory(ShareZone);

            this.Frame.Navigate(typeof(WeiboPage), file);
        }

        private async void DownloadShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            StorageFile file = await TwinsOrNotRobot.Helper.Utility.CaptureUIElementAsHistory(ShareZone);

            StorageFolder savedFolder = KnownFolders.SavedPictures;
            // GenerateUniqueName makes repeated saves of the same capture add new pictures instead
            // of replacing earlier ones.
            await file.CopyAsync(savedFolder, file.Name, NameCollisionOption.GenerateUniqueName);

            this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, async () =>
            {
                await Task.Delay(1500);
            });
        }

        private async void WeixinShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var file = await TwinsOrNotRobot.Helper.Utility.CaptureUIElementAsHistory(ShareZone);

            var appID = "YOUR_WECHAT_APP_ID";

            MicroMsg.sdk.WXImageMessage Imgpara = new MicroMsg.sdk.WXImageMessage();

            Imgpara.Title = rsLoader.GetString("ShareToWeixinTitle");
            Imgpara.Description = rsLoader.GetString("ShareToWeixinDescription");

            // The thumbnail is the app logo and the image is the captured ShareZone. Both readers
            // return null rather than throwing when reading fails.
            var bytes = await readRes("ms-appx:///Assets/logo_TwinsOrNot.png");
            
            Imgpara.ThumbData = bytes;

            var bytesImages = await readFromFile(file);
            
            Imgpara.ImageData = bytesImages;

            try
            {
                // WXSceneSession sends the image to a chat session rather than another scene.
                var req = new MicroMsg.sdk.SendMessageToWX.Req(Imgpara, MicroMsg.sdk.SendMessageToWX.Req.WXSceneSession);

                var api = MicroMsg.sdk.WXAPIFactory.CreateWXAPI(appID);

                api.SendReq(req, "wechat");
            }
            catch (MicroMsg.sdk.WXException ex)
            {
                // Only WXException is caught here; the dialog is shown without awaiting it.
                MessageDialog msgboxSendFailed = new MessageDialog(rsLoader.GetString("ShareFailed"));
                msgboxSendFailed.ShowAsync();
            }
        }
        /// <summary>
        /// Loads a packaged resource from an ms-appx URI into a byte array, returning null on any
        /// exception or when no file is found.
        /// </summary>
        private async Task<byte[]> readRes(string path)
        {
            try
            {
                var uri = new System.Uri(path);
                var file = await StorageFile.GetFileFromApplicationUriAsync(uri);
                if (file == null)
                {
                    return null;
                }
                return await readFromFile(file);
                
            }
            catch (System.Exception ex)
            {
                return null; 
            }

        }
        /// <summary>
        /// Reads the whole file into one buffer and copies it into an array of exactly the buffer's
        /// length; any exception yields null.
        /// </summary>
        private async static Task<byte[]> readFromFile(StorageFile file)
        {
            try
            {
                IBuffer buf = await Windows.Storage.FileIO.ReadBufferAsync(file);
                using (var dataReader = Windows.Storage.Streams.DataReader.FromBuffer(buf))
                {
                    byte[] fileBytes = new byte[buf.Length];
                    dataReader.ReadBytes(fileBytes);
                    return fileBytes;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        private void PageBottomControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Only reveals the confirmation panel; the upload itself happens in SubmitPhoto_Click.
        /// </summary>
        private void HelpImprove_Click(object sender, RoutedEventArgs e)
        {
            this.SubmitGrid.Visibility = Visibility.Visible;
        }


        private async void SubmitPhoto_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                Stream Image1Stream = null;
                Stream Image2Stream = null;

                // Reads the shared App face slots, not this page's navigation parameter. A side
                // that is not a local file is sent as a null stream.
                if (App.faceLeft.image is StorageFile || App.faceRight.image is StorageFile)
                {
                    if (App.faceLeft.image is StorageFile)
                    {
                        IRandomAccessStreamWithContentType Image1RandomStream = await (App.faceLeft.image as StorageFile).OpenReadAsync();
                        Image1Stream = Image1RandomStream.AsStream();
                    }

                    if (App.faceRight.image is StorageFile)
                    {
                        IRandomAccessStreamWithContentType Image2RandomStream = await (App.faceRight.image as StorageFile).OpenReadAsync();
                        Image2Stream = Image2RandomStream.AsStream();
                    }
                    // The offer is hidden before posting, so the same pair cannot be submitted
                    // again from this view.
                    this.HelpImprove.Visibility = Visibility.Collapsed;
                    TwinsOrNotRobot.Helper.Utility.PostImageToService(@"https://www.lookalike.example/Home/SubmitPhotos", Image1Stream, Image2Stream);
                }
            }
            catch (Exception ex)
            {
                MessageDialog md = new MessageDialog(ex.Message);
                md.ShowAsync();
            }
            finally
            {
                // Runs on both success and failure, so the confirmation panel always closes.
                this.SubmitGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void CancelPhoto_Click(object sender, RoutedEventArgs e)
        {
            this.SubmitGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Tapping the right image brings up the left grid and the right-side selection marker.
        /// That marker later decides which slot ViewActivated fills.
        /// </summary>
        private void ImageR_Tapped(object sender, TappedRoutedEventArgs e)
        {
            this.gridLeft.Visibility = Visibility.Visible;
            this.LeftImageSelect.Visibility = Visibility.Collapsed;
            this.gridRight.Visibility = Visibility.Collapsed;
            this.RightImageSelect.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// This mirrors ImageR_Tapped: the right grid is shown and the left selection marker is
        /// made visible.
        /// </summary>
        private void ImageL_Tapped(object sender, TappedRoutedEventArgs e)
        {
            this.gridRight.Visibility = Visibility.Visible;
            this.RightImageSelect.Visibility = Visibility.Collapsed;
            this.gridLeft.Visibility = Visibility.Collapsed;
            this.LeftImageSelect.Visibility = Visibility.Visible;
        }

        private void AddFormBingButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands the current left face entity to BingImagePage so an image search can replace
            // it.
            this.Frame.Navigate(typeof(BingImagePage), App.faceLeft);
        }
        private void AddFormBingButtonR_Click(object sender, RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(BingImagePage), App.faceRight);
        }
        private void AddFromPhoto_Click(object sender, RoutedEventArgs e)
        {

            FileOpenPicker fileOpenPicker = new FileOpenPicker();
            fileOpenPicker.SuggestedStartLocation = PickerLocationId.PicturesLibrary;
            fileOpenPicker.ViewMode = PickerViewMode.List;
            fileOpenPicker.FileTypeFilter.Clear();
            fileOpenPicker.FileTypeFilter.Add(".bmp");
            fileOpenPicker.FileTypeFilter.Add(".png");
            fileOpenPicker.FileTypeFilter.Add(".jpeg");
            fileOpenPicker.FileTypeFilter.Add(".jpg");

            // The picker returns its result later through an activation of the view rather than
            // from this call. The handler must therefore be attached to view.Activated.
            fileOpenPicker.PickSingleFileAndContinue();

            // Watch for app activated event.
            view.Activated += ViewActivated;
        }

        private Windows.ApplicationModel.Core.CoreApplicationView view;

        /// <summary>
        /// Reacts only to file-picker continuation activations and ignores every other activation
        /// kind. The handler detaches itself on the first one, so a later activation cannot fill a
        /// slot twice.
        /// </summary>
        void ViewActivated(Windows.ApplicationModel.Core.CoreApplicationView sender, Windows.ApplicationModel.Activation.IActivatedEventArgs args1)
        {
            Windows.ApplicationModel.Activation.FileOpenPickerContinuationEventArgs args = args1 as Windows.ApplicationModel.Activation.FileOpenPickerContinuationEventArgs;

            if (args != null)
            {
                view.Activated -= ViewActivated;

                // If there are no results the user cancelled, Picker returns an empty list.
                if (args.Files.Count == 0)
                {
                    return;
                }
                // A visible LeftImageSelect means the left side was chosen, so the new file
                // replaces the left slot; otherwise it replaces the right. Either way,
                // OnePhotoPage receives the new entity.
                if (this.LeftImageSelect.Visibility == Visibility.Visible)
                {
                    App.faceLeft = new FaceEntity() { image = args.Files[0] };
                    this.Frame.Navigate(typeof(OnePhotoPage), App.faceLeft);
                }
                else
                {
                    App.faceRight = new FaceEntity() { image = args.Files[0] };
                    this.Frame.Navigate(typeof(OnePhotoPage), App.faceRight);
                }
            }
        }

        private void gridRight_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void gridLeft_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ImageL_ImageOpened(object sender, RoutedEventArgs e)
        {
            // Fires once the bitmap has opened, so its pixel size and the control's rendered size
            // are available for scaling. An outline is drawn only when more than one face was
            // detected, to show which face was compared.
            if (this.parameter.Item2.faceLeft.faces != null && this.parameter.Item2.faceLeft.faces.Count() > 1)
            {
                DrawFaceRect(this.parameter.Item2.faceLeft, this.ImageL, this.Image1Display, this.gridLeft, this.parameter.Item2.faceLeft.faceSelected.FaceRectangle);
            }
            else
            {
                // Keeps only the first child of the grid, removing any outlines that DrawRect
                // added earlier.
                while (this.gridLeft.Children.Count > 1)
                {
                    this.gridLeft.Children.RemoveAt(1);
                }
            }
        }

        private void ImageR_ImageOpened(object sender, RoutedEventArgs e)
        {
            // Same as the left side, using the right entity, ImageR, Image2Display and gridRight.
            if (this.parameter.Item2.faceRight.faces != null && this.parameter.Item2.faceRight.faces.Count() > 1)
            {
                DrawFaceRect(this.parameter.Item2.faceRight, this.ImageR, this.Image2Display, this.gridRight, this.parameter.Item2.faceRight.faceSelected.FaceRectangle);
            }
            else
            {
                while (this.gridRight.Children.Count > 1)
                {
                    this.gridRight.Children.RemoveAt(1);
                }
            }
        }
        /// <summary>
        /// Set in OnNavigatedTo and read by the ImageOpened handlers to find face counts and the
        /// selected face's rectangle.
        /// </summary>
        private Tuple<bool, Faces> parameter;

        private void ResultInfo_SelectionChanged(object sender, RoutedEventArgs e)
        {

        }
    }
}
