/*
 * Drives a two-photo face comparison page. The user supplies a left picture and then a right one,
 * from the phone's picture library or from a Bing image search. Each picture is sent to the
 * Project Oxford face service for detection, and the two chosen faces are verified against each
 * other to show a similarity score. Progress lives in the single proStep field: handlers assign it
 * and then call ShowProcess, which collapses the step panels and reveals only those for that step.
 * Detected data is built up in the shared face entity and moved into detectfaces by SetFace, which
 * fills the left slot before the right. Back navigation, retry and the result screen's replace
 * buttons clear one slot so that the next SetFace refills it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.Storage;
using System.IO;
using Microsoft.ProjectOxford.Face;
using Microsoft.ProjectOxford.Face.Contract;
using Windows.UI.Popups;
using TwinsOrNotRobot.Helper;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.Core;
using Windows.Storage.Pickers;
using Windows.Foundation.Metadata;
using Windows.Phone.UI.Input;
using System.Text;
using Windows.System;
using Windows.UI.Core;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Globalization;
using Windows.ApplicationModel.Resources;
using Windows.UI.Xaml.Documents;
using Windows.UI.Text;
using MicroMsg.sdk;


namespace TwinsOrNotRobot
{   
    /// <summary>
    /// 可用于自身或导航至 Frame 内部的空白页。
    /// </summary>
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Files of up to 30 * 1024 = 30720 bytes are sent for detection unchanged. Larger ones are
        /// first scaled down and re-encoded as JPEG by CompressImage.
        /// </summary>
        public const int CompressionMinSize = 30 * 1024;
        /// <summary>
        /// Current application view. AddFromPhoto_Click subscribes to its Activated event to
        /// receive the picker's continuation.
        /// </summary>
        private CoreApplicationView view;
        /// <summary>
        /// Holds the two chosen sides and the verification result. It is replaced by a new Faces on
        /// a full restart and only partly cleared by back navigation.
        /// </summary>
        private Faces detectfaces;
        /// <summary>
        /// Entity for the picture currently being analysed. Its faces list is set only when
        /// detection finds more than one face, and that decides whether selection rectangles are
        /// drawn later.
        /// </summary>
        private FaceEntity face;
        /// <summary>
        /// Index of the search result centred in the scroll viewer. It is computed in
        /// sc_ViewChanged and read by Button_Click_UsePic.
        /// </summary>
        private int selectIndex;
        private BingSearchResult[] searchResult;
        /// <summary>
        /// Current position in the flow. Handlers that move the flow assign it and then call
        /// ShowProcess to update the visible panels.
        /// </summary>
        private ProcessStep proStep;
        /// <summary>
        /// Size of the image actually sent for detection. An empty Size means the picture went
        /// uncompressed, so face rectangles are scaled by the displayed bitmap's pixel size
        /// instead.
        /// </summary>
        private Size imageSize;
        private FaceServiceClient fsClient = new FaceServiceClient("YOUR_FACE_API_KEY");
        private ResourceLoader rsLoader = new Windows.ApplicationModel.Resources.ResourceLoader();
        /// <summary>
        /// Used when the culture is not English; its query fixes the market to zh-CN. The client
        /// below leaves the market unset.
        /// </summary>
        private static ImageSearchClient imageSearchCNClient = new ImageSearchClient("https://www.bing.com/api/v3/images/search?appid=YOUR_BING_APP_ID&mkt=zh-CN&safeSearch=Moderate");
        private static ImageSearchClient imageSearchClient = new ImageSearchClient("https://www.bing.com/api/v3/images/search?appid=YOUR_BING_APP_ID&safeSearch=Moderate");

        public MainPage()
        {
            this.InitializeComponent();
            PageBottomControl.hostPage = this;
            // With caching disabled, navigating back to this page builds a new instance, and the
            // flow starts again at StepStart.
            this.NavigationCacheMode = Windows.UI.Xaml.Navigation.NavigationCacheMode.Disabled;
            view = CoreApplication.GetCurrentView();
            proStep = ProcessStep.StepStart;
            detectfaces = new Faces();
            HardwareButtons.BackPressed += HardwareButtons_BackPressed;
            var cul = CultureInfo.CurrentCulture;
            // Only cultures whose English name contains "English", such as "English (United
            // States)", get the Facebook and Twitter share buttons. All other cultures get the
            // five Chinese-service buttons.
            if (cul.EnglishName.Contains("English"))//非简体中文用户显示facebook、twitter分享按钮
            {
                FacebookShare.Visibility = TwitterShare.Visibility = FacebookCount.Visibility = TwitterCount.Visibility = Windows.UI.Xaml.Visibility.Visible;
            }
            else
            {
                QZoneShare.Visibility = WeiboShare.Visibility = WeixinShare.Visibility = TingShare.Visibility = RenRenShare.Visibility =Windows.UI.Xaml.Visibility.Visible;
            }
        }

        /// <summary>
        /// Back moves the flow one side back. At the start step the event is left unhandled, so the
        /// system handles it. In every other step the press is consumed, and the current step
        /// decides which side is cleared.
        /// </summary>
        private void HardwareButtons_BackPressed(object sender, BackPressedEventArgs e)
        {
            if (proStep == ProcessStep.StepStart)
            {
                return;
            }
            e.Handled = true;
            // A visible pbRequest means a detection, verification or search is still running. The
            // press is swallowed so the slots keep their contents until that callback finishes.
            if(pbRequest.Visibility == Windows.UI.Xaml.Visibility.Visible)
            {
                return;
            }
            // Any back step drops the earlier verification result.
            detectfaces.result = null;
            switch (proStep)
            {
                // Leaving the first picture selection resets both sides.
                case ProcessStep.StepImageSelectLeft:
                    proStep = ProcessStep.StepStart;
                    detectfaces = new Faces();
                    break;
                // Steps belonging to the left picture, plus the right picture's selection screen,
                // return to choosing the left picture. The left slot is emptied so that SetFace
                // refills it first.
                case ProcessStep.StepFaceSelectLeft:
                case ProcessStep.StepDetectErrorLeft:
                case ProcessStep.StepDetectNoFaceLeft:
                case ProcessStep.StepBingSearchLeft:
                case ProcessStep.StepImageSelectRight:
                    proStep = ProcessStep.StepImageSelectLeft;
                    detectfaces.faceLeft=null;
                    break;
                // Right-side steps and every result step return to choosing the right picture and
                // keep the left one.
                case ProcessStep.StepFaceSelectRight:
                case ProcessStep.StepDetectErrorRight:
                case ProcessStep.StepDetectNoFaceRight:
                case ProcessStep.StepBingSearchRight:
                case ProcessStep.StepResult:
                case ProcessStep.StepResultImageLeftSelect:
                case ProcessStep.StepResultImageRightSelect:
                case ProcessStep.StepGo:
                    proStep = ProcessStep.StepImageSelectRight;
                    detectfaces.faceRight = null;
                    break;
                default:
                    break;
            }
            ShowProcess();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// 开始分析
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddPicButton_Click(object sender, RoutedEventArgs e)
        {
            // The same button starts the left selection from StepStart and opens the right
            // selection from any other step.
            if (proStep == ProcessStep.StepStart)
            {
                proStep = ProcessStep.StepImageSelectLeft;
            }
            else
            {
                proStep = ProcessStep.StepImageSelectRight;
            }
            ShowProcess();
        }

        /// <summary>
        /// 选择照片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddFromPhoto_Click(object sender, RoutedEventArgs e)
        {
            FileOpenPicker openPicker = new FileOpenPicker();
            // The picker opens in the pictures library and is filtered to BMP, PNG and JPEG files.
            openPicker.SuggestedStartLocation = PickerLocationId.PicturesLibrary;
            // Filter to include a sample subset of file types.
            openPicker.ViewMode = PickerViewMode.Thumbnail;
            openPicker.FileTypeFilter.Clear();
            openPicker.FileTypeFilter.Add(".bmp");
            openPicker.FileTypeFilter.Add(".png");
            openPicker.FileTypeFilter.Add(".jpeg");
            openPicker.FileTypeFilter.Add(".jpg");
            // Open the picker for the user to pick a file
            openPicker.PickSingleFileAndContinue();
            // PickSingleFileAndContinue suspends the app, and the chosen file comes back through a
            // later activation of the view. The handler is added here so ViewActivated can receive
            // that activation, and ViewActivated removes it.
            view.Activated += ViewActivated;
        }

        /// <summary>
        /// 从相册获得的图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args1"></param>
        private void ViewActivated(CoreApplicationView sender, IActivatedEventArgs args1)
        {
            // Activations of other kinds are ignored and leave the handler subscribed, so only a
            // picker continuation consumes it.
            FileOpenPickerContinuationEventArgs args = args1 as FileOpenPickerContinuationEventArgs;
            if (args != null)
            {
                view.Activated -= ViewActivated;
                // Cancelling the picker yields no files. The flow then stays on its current step,
                // with no busy indicator shown.
                if (args.Files.Count == 0) return;
                // The busy indicator shown here is hidden in StartAnylize's final dispatcher call.
                pbRequest.Visibility = Windows.UI.Xaml.Visibility.Visible;
                LoadImage(args.Files[0]);
            }
        }

        /// <summary>
        /// 通过互联网搜索照片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddFormBingButton_Click(object sender, RoutedEventArgs e)
        {
            // A search counts as the left side only while the left picture is being chosen; from
            // any other step it counts as the right side.
            if (proStep == ProcessStep.StepImageSelectLeft)
            {
                proStep = ProcessStep.StepBingSearchLeft;
            }
            else
            {
                proStep = ProcessStep.StepBingSearchRight;
            }
            ShowProcess();
        }

        /// <summary>
        /// 加载图片
        /// </summary>
        /// <param name="file"></param>
        private async void LoadImage(StorageFile file)
        {
            // A null file is ignored.
            if (file != null)
            {
                StartAnylize(file);
            }
        }

        /// <summary>
        /// 通过Project Oxford开始分析照片
        /// </summary>
        /// <param name="file"></param>
        private async void StartAnylize(StorageFile file)
        {
            // Resets the shared entity and imageSize, opens the file, and compresses it when it
            // exceeds CompressionMinSize. Detection then runs on a background task, and its UI
            // work is posted back through the dispatcher in this order: first ProcessFace or
            // ShowError, then display of the original file and hiding of the busy indicator.
            Stream fileStream;
            Stream imageStream;
            Face[] faces = null;
            face = new FaceEntity();
            face.image = file;
            // Reset to empty here. Only CompressImage sets a real size, so an uncompressed picture
            // keeps the empty value that DrawFaceRect tests for.
            imageSize = new Size();
            fileStream = await file.OpenStreamForReadAsync();

            // Example: a 2 MB photo exceeds 30720 bytes and is re-encoded. A 20 KB photo goes to
            // the service as is, and imageStream is then the same stream as fileStream.
            if (fileStream.Length > CompressionMinSize)
            {
                imageStream = await CompressImage(fileStream);
            }
            else
            {
                imageStream = fileStream;
            }

            // The dispatcher is captured on the UI thread because the background task below cannot
            // touch the controls directly.
            CoreDispatcher dispatcher = Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher;
            Task.Run(async () =>
            {
                try
                {
                    // The compressed stream may sit at its end after encoding, so the upload
                    // stream is rewound first.
                    imageStream.Seek(0, SeekOrigin.Begin);
                    // The returned Face objects carry the FaceId that VerifyAsync compares and the
                    // FaceRectangle used for drawing.
                    faces = await fsClient.DetectAsync(imageStream, false, true, true, false);
                    // With zero faces or one face the list is not kept, so no selection rectangles
                    // are drawn for that picture.
                    if (faces.Count() > 1)
                    {
                        face.faces = faces;
                    }
                    await dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        ProcessFace(faces);
                    });
                }
                catch (Exception)
                {
                    // Any failure, whether from the network or the service, moves the flow to the
                    // side's error step.
                    await dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        ShowError();
                    });
                }
                finally
                {
                    // The original file, not the compressed copy, is displayed. Its ImageOpened
                    // handler draws rectangles scaled from the compressed size kept in imageSize.
                    // Both streams are disposed only after the bitmap has taken its source.
                    await dispatcher.RunAsync(CoreDispatcherPriority.Normal,()=>{
                        fileStream.Seek(0, SeekOrigin.Begin);
                        var bmpDisplay = new BitmapImage();
                        bmpDisplay.ImageOpened += bmpDisplay_ImageOpened;
                        bmpDisplay.SetSource(fileStream.AsRandomAccessStream());
                        ImageDisplay.Source = bmpDisplay;
                        imageStream.Dispose();
                        fileStream.Dispose();
                        pbRequest.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                    });
                }
            });
        }

        /// <summary>
        /// 压缩图片，减小尺寸
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private async Task<Stream> CompressImage(Stream stream)
        {
            // Decodes the stream once into a BitmapImage only to read its pixel size, then rewinds
            // it. A second decode into a WriteableBitmap is resized with bilinear interpolation
            // and encoded as JPEG into memory. The scaled size is recorded in imageSize and on the
            // current entity.
            var bitmap = new BitmapImage();
            bitmap.SetSource(stream.AsRandomAccessStream());
            stream.Seek(0, SeekOrigin.Begin);
            // The scale factor depends on the larger side: above 4000 pixels it is 0.3, above 3000
            // it is 0.4, above 2000 it is 0.5, and otherwise 0.8. Example: 3500 x 2000 takes 0.4
            // and becomes 1400 x 800; 1000 x 800 takes 0.8 and becomes 800 x 640.
            var resize = 0.8;
            if(bitmap.PixelWidth>4000||bitmap.PixelHeight > 4000)
            {
                resize = 0.3;
            }
            else if (bitmap.PixelWidth > 3000 || bitmap.PixelHeight > 3000)
            {
                resize = 0.4;
            }
            else if (bitmap.PixelWidth > 2000 || bitmap.PixelHeight > 2000)
            {
                resize = 0.5;
            }
            // The cast to int truncates, so 1001 * 0.8 = 800.8 gives 800.
            int width = (int)(bitmap.PixelWidth * resize);
            int height = (int)(bitmap.PixelHeight * resize);
            imageSize = new Size(width, height);
            // The size is also stored on the entity because the result screen scales each side's
            // rectangle later, after imageSize may have been overwritten by the next picture.
            face.imageSize = imageSize;
            WriteableBitmap writableBitmap = new WriteableBitmap(bitmap.PixelWidth, bitmap.PixelHeight);
            writableBitmap.SetSource(stream.AsRandomAccessStream());
            var jpegStream = new InMemoryRandomAccessStream();
            WriteableBitmap resizedBitmap = writableBitmap.Resize(width, height, WriteableBitmapExtensions.Interpolation.Bilinear);
            // Resize and ToStreamAsJpeg are WriteableBitmapEx extension methods, and the JPEG is
            // written into the in-memory stream that is returned.
            await resizedBitmap.ToStreamAsJpeg(jpegStream);
            return jpegStream.AsStream();
        }

        private void ShowError()
        {
            // Only the two left-side choosing steps count as left. Every other step, including the
            // result-replacement steps, is treated as the right side.
            if (proStep == ProcessStep.StepImageSelectLeft || proStep == ProcessStep.StepBingSearchLeft)
            {
                proStep = ProcessStep.StepDetectErrorLeft;
            }
            else
            {
                proStep = ProcessStep.StepDetectErrorRight;
            }
            ShowProcess();
        }

        /// <summary>
        /// 加载照片成功并识别人脸成功
        /// </summary>
        /// <param name="faces"></param>
        private void ProcessFace(Face[] faces)
        {
            // Branches on the face count. No faces leads to the side's no-face step, exactly one
            // face is chosen automatically, and more than one asks the user to tap a rectangle.
            if (faces.Count() == 0)
            {
                if (proStep == ProcessStep.StepImageSelectLeft || proStep == ProcessStep.StepBingSearchLeft)
                {
                    proStep = ProcessStep.StepDetectNoFaceLeft;
                }
                else
                {
                    proStep = ProcessStep.StepDetectNoFaceRight;
                }
                ShowProcess();
            }
            else if (faces.Count() == 1)
            {
                // A single face needs no choice from the user.
                face.faceSelected = faces[0];
                SetFace(face);
                // After the left picture, the flow moves on to choosing the right one. Otherwise
                // it verifies at once, and because GoButton_Click calls ShowProcess itself, the
                // method returns early. The result-replacement steps are not left choosing steps,
                // so a replacement with one face also verifies immediately.
                if (proStep == ProcessStep.StepImageSelectLeft || proStep == ProcessStep.StepBingSearchLeft)
                {
                    proStep = ProcessStep.StepImageSelectRight;
                }
                else
                {
                    GoButton_Click(null, null);
                    return;
                }
                
            }
            else
            {
                // The rectangles to tap are drawn later by bmpDisplay_ImageOpened, once the
                // picture is displayed, because face.faces was set for this case.
                if (proStep == ProcessStep.StepImageSelectLeft || proStep == ProcessStep.StepBingSearchLeft)
                {
                    proStep = ProcessStep.StepFaceSelectLeft;
                }else
                {
                    proStep = ProcessStep.StepFaceSelectRight;
                }
                ChooseFace.Visibility = Windows.UI.Xaml.Visibility.Visible;
            }
            ShowProcess();
        }

        /// <summary>
        /// Fills whichever slot is empty, left first. Callers that start a new choice for a side
        /// clear that side's slot beforehand. For example, after AddFromPhotoL_Click sets faceLeft
        /// to null, the next entity lands on the left even though the right slot is filled.
        /// </summary>
        private void SetFace(FaceEntity face)
        {
            if (detectfaces.faceLeft == null)
            {
                detectfaces.faceLeft = face;
            }
            else
            {
                detectfaces.faceRight = face;
            }
        }

        private bool IsComplete()
        {
            // True only when both sides exist and each has a chosen face, which is what
            // VerifyAsync needs.
            if (detectfaces.faceRight != null && detectfaces.faceRight.faceSelected != null && detectfaces.faceLeft != null && detectfaces.faceLeft.faceSelected != null)
            {
                return true;
            }
            return false;
        }

        private void ShowProcess()
        {
            // Each call starts from these panels collapsed and PSContent visible, then the switch
            // reveals the panels for the current step.
            AddPicButton.Visibility = ImageSelect.Visibility = SearchZone.Visibility = ImageShow.Visibility = stepTwoTip.Visibility
                = ResultZone.Visibility = TipTextBlock.Visibility = RetryButton.Visibility = AnotherButton.Visibility = GoButton.Visibility = Visibility.Collapsed;
            LeftImageSelect.Visibility = RightImageSelect.Visibility = Visibility.Collapsed;
            PSContent.Visibility = Visibility.Visible;
            switch (proStep)
            {
                case ProcessStep.StepStart:
                    AddPicButton.Visibility = Visibility.Visible;
                    break;
                case ProcessStep.StepImageSelectLeft:
                    ImageSelect.Visibility = Visibility.Visible;
                    break;
                case ProcessStep.StepImageSelectRight:
                    ImageSelect.Visibility = Visibility.Visible;
                    stepTwoTip.Visibility = Visibility.Visible;
                    break;
                // Replacing a side from the result screen reuses the search panel.
                case ProcessStep.StepBingSearchLeft:
                case ProcessStep.StepBingSearchRight:
                    case ProcessStep.StepResultImageLeftSelect:
                case ProcessStep.StepResultImageRightSelect:
                    SearchZone.Visibility = Visibility.Visible;
                    break;
                case ProcessStep.StepFaceSelectLeft:
                case ProcessStep.StepFaceSelectRight:
                    ImageShow.Visibility = Visibility.Visible;
                    break;
                // The result screen replaces PSContent and shows both result grids again, undoing
                // any hiding done by ImageL_Tapped or ImageR_Tapped.
                case ProcessStep.StepResult:
                    ResultZone.Visibility = Visibility.Visible;
                    gridLeft.Visibility = Visibility.Visible;
                    gridRight.Visibility = Visibility.Visible;
                    PSContent.Visibility = Visibility.Collapsed;
                    break;
                case ProcessStep.StepGo:
                    ImageShow.Visibility = Visibility.Visible;
                    GoButton.Visibility = Visibility.Visible;
                    break;
                // The error and no-face steps share one layout and differ only in the localised
                // message.
                case ProcessStep.StepDetectErrorLeft:
                case ProcessStep.StepDetectErrorRight:
                    TipTextBlock.Text = rsLoader.GetString("Error");
                    ImageShow.Visibility = Visibility.Visible;
                    TipTextBlock.Visibility = Visibility.Visible;
                    RetryButton.Visibility = Visibility.Visible;
                    break;
                case ProcessStep.StepDetectNoFaceLeft:
                case ProcessStep.StepDetectNoFaceRight:
                    TipTextBlock.Text = rsLoader.GetString("NoFace");
                    ImageShow.Visibility = Visibility.Visible;
                    TipTextBlock.Visibility = Visibility.Visible;
                    RetryButton.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 下一步
        /// </summary>
        private void GoNext()
        {
            // When either side has several faces but none chosen, the picture panel is shown so a
            // face can be tapped. A side with a single face never has faces set, so it never
            // triggers this. Both faceLeft and faceRight must be non-null here.
            if ((detectfaces.faceLeft.faces != null && detectfaces.faceLeft.faceSelected == null) || (detectfaces.faceRight.faces != null && detectfaces.faceRight.faceSelected == null))
            {
                ImageShow.Visibility = Visibility.Visible;
            }

            // With both faces chosen, verification starts; otherwise the hint for the second
            // picture is shown.
            if (IsComplete())
            {
                GoButton_Click(null, null);
            }
            else
            {
                stepTwoTip.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 开始分析
        /// </summary>
        /// <param name="e"></param>
        private async void GoButton_Click(object sender, RoutedEventArgs e)
        {
            // Verifies the two chosen faces by their service IDs. On success it clears the
            // selection rectangles and shows the result; any failure, including a missing side, is
            // caught and goes to ShowError. ProcessFace and GoNext also call it directly with null
            // arguments.
            pbRequest.Visibility = Windows.UI.Xaml.Visibility.Visible;
            try
            {
                detectfaces.result = await fsClient.VerifyAsync(detectfaces.faceLeft.faceSelected.FaceId, detectfaces.faceRight.faceSelected.FaceId);
                ClearCanvas();
                // Because proStep is set to StepResult first, ShowResult reloads both pictures
                // here.
                proStep = ProcessStep.StepResult;
                ShowProcess();
                ShowResult();
            }
            catch
            {
                ShowError();
            }
            finally
            {
                pbRequest.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 重新开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnotherButton_Click(object sender, RoutedEventArgs e)
        {
            // From the left error or no-face steps it returns to choosing the left picture. A
            // chosen left face, or an error on the right, leads on to choosing the right picture.
            // Any other step keeps proStep and only refreshes the panels.
            ClearCanvas();
            if(proStep==ProcessStep.StepDetectErrorLeft||proStep==ProcessStep.StepDetectNoFaceLeft)
            {
                proStep = ProcessStep.StepImageSelectLeft;
            }
            else if(proStep==ProcessStep.StepFaceSelectLeft||proStep == ProcessStep.StepDetectErrorRight||proStep == ProcessStep.StepDetectNoFaceRight)
            {
                proStep = ProcessStep.StepImageSelectRight;
            }
            ShowProcess();
        }

        private void ClearCanvas()
        {
            // Keeps ImageZone's first child and removes every later one; DrawRect appends the face
            // rectangles after that first child.
            while (ImageZone.Children.Count > 1)
            {
                ImageZone.Children.RemoveAt(1);
            }
        }

        /// <summary>
        /// 显示所有识别到的人脸矩形
        /// </summary>
        /// <param name="faces"></param>
        private void DrawAllFaceRect(Face[] faces, BitmapImage image)
        {
            ClearCanvas();
            // A null list, which is the case for pictures with zero faces or one face, leaves the
            // picture without rectangles.
            if (faces == null)
            {
                return;
            }
            foreach (var f in faces)
            {
                DrawFaceRect(f, f.FaceRectangle, image);
            }
        }

        private void DrawFaceRect(Face face, FaceRectangle faceRectangle, BitmapImage image)
        {
            // Converts a rectangle from detected-image pixels to on-screen units. With an empty
            // imageSize, the detected image is the displayed bitmap itself; otherwise it is the
            // compressed copy. Example: a 1400 x 800 copy shown 350 wide maps a face at Left 700
            // to 700 * 350 / 1400 = 175.
            if (new Size() == imageSize)
            {
                DrawRect(face, 
                    faceRectangle.Left * ImageDisplay.ActualWidth / image.PixelWidth,
                    faceRectangle.Top * ImageDisplay.ActualHeight / image.PixelHeight,
                    faceRectangle.Width * ImageDisplay.ActualWidth / image.PixelWidth,
                    faceRectangle.Height * ImageDisplay.ActualHeight / image.PixelHeight);
            }
            else
            {
                DrawRect(face,
                    faceRectangle.Left * ImageDisplay.ActualWidth / imageSize.Width,
                    faceRectangle.Top * ImageDisplay.ActualHeight / imageSize.Height,
                    faceRectangle.Width * ImageDisplay.ActualWidth / imageSize.Width,
                    faceRectangle.Height * ImageDisplay.ActualHeight / imageSize.Height);
            }
                        
        }

        /// <summary>
        /// 在指定的区域添加矩形边框
        /// </summary>
        /// <param name="face"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        private void DrawRect(Face face, double x, double y, double cx, double cy)
        {
            // These offsets place the rectangle over the image when ImageZone is larger than the
            // displayed image; a 400-wide zone around a 300-wide image adds 50 on the left. This
            // overload reads the zone's set Width and Height, not its ActualWidth and
            // ActualHeight.
            double margin_LeftRight = (ImageZone.Width - ImageDisplay.ActualWidth)/2;
            double margin_TopBottom = (ImageZone.Height - ImageDisplay.ActualHeight)/2;

            var rect = new Border();
            rect.Margin = new Thickness(x + margin_LeftRight, y + margin_TopBottom, 0, 0);
            rect.Width = cx;
            rect.Height = cy;
            rect.VerticalAlignment = VerticalAlignment.Top;
            rect.HorizontalAlignment = HorizontalAlignment.Left;
            rect.BorderThickness = new Thickness(2);
            // An almost transparent fill with alpha 1 makes the whole rectangle respond to taps,
            // not just its 2-pixel edge.
            rect.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(1, 255, 255, 255));
            rect.BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255));
            // The Face is stored in Tag so Border_Taped knows which face was tapped.
            rect.Tag = face;
            rect.Tapped += Border_Taped;
            ImageZone.Children.Add(rect);
        }

        private void Border_Taped(object sender, RoutedEventArgs e)
        {
            // Starts at 1 to skip the first child that ClearCanvas also keeps. Every later child
            // is a rectangle and is reset to white before the tapped one is highlighted.
            for (int i = 1; i < ImageZone.Children.Count; i++)
            {
                var border = ImageZone.Children.ElementAt(i) as Border;
                border.BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255));
            }
            // The tapped face becomes the current entity's choice, and SetFace then stores the
            // entity in the first empty slot.
            face.faceSelected = (Face)(sender as Border).Tag;
            (sender as Border).BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 44, 122, 149));
            ChooseFace.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            SetFace(face);
            // On the left picture the user continues with AnotherButton; on the right, the Go step
            // reveals the Go button.
            if (proStep == ProcessStep.StepFaceSelectLeft)
            {
                AnotherButton.Visibility = Visibility.Visible;
            }
            else
            {
                proStep = ProcessStep.StepGo;
                ShowProcess();
            }
        }

       

        /// <summary>
        /// Loads both pictures into the result images and turns the verification confidence into a
        /// message and a percentage bar. It offers photo submission when a device picture was used.
        /// While one side is being replaced, the other side's image is not reloaded.
        /// </summary>
        public async void ShowResult()
        {
            //当本地选择图片的时候，直接添加本地图片
            if (proStep != ProcessStep.StepResultImageRightSelect)
            {
                // image is a StorageFile for library pictures and a URL string for search results.
                if(!(detectfaces.faceLeft.image is string))
                {
                    using (var stream =await ((StorageFile)detectfaces.faceLeft.image).OpenReadAsync())
                    {
                        var imageSource = new BitmapImage();
                        imageSource.SetSource(stream);
                        imageSource.ImageOpened += ImageL_ImageOpened;
                        ImageL.Source = imageSource;
                    }
                }
                else
                {
                    var imageSource = new BitmapImage(new Uri(detectfaces.faceLeft.image as string));
                    imageSource.ImageOpened += ImageL_ImageOpened;
                    ImageL.Source = imageSource;
                }
            }

            if (proStep != ProcessStep.StepResultImageLeftSelect)
            {
                if (!(detectfaces.faceRight.image is string))
                {
                    using (var stream = await ((StorageFile)detectfaces.faceRight.image).OpenReadAsync())
                    {
                        var imageSource = new BitmapImage();
                        imageSource.SetSource(stream);
                        imageSource.ImageOpened += ImageR_ImageOpened;
                        ImageR.Source = imageSource;
                    }
                }
                else
                {
                    var imageSource = new BitmapImage(new Uri(detectfaces.faceRight.image as string));
                    imageSource.ImageOpened += ImageR_ImageOpened;
                    ImageR.Source = imageSource;
                }

            }

            var similar = detectfaces.result;
            // Confidence above 0.5 counts as full similarity; values at or below 0.5 are doubled,
            // so 0.34 becomes 0.68.
            double confidence = similar.Confidence > 0.5 ? 1.0 : 2 * similar.Confidence;
                
            ResultInfo.Text =  GetMatchString(confidence);
            
            // Rounds up to a tenth and shows the result in tens. For example, 0.68 gives ceil(6.8)
            // = 7, shown as 70% with a bar 3.3 * 70 = 231 wide.
            int intResault = Convert.ToInt32(Math.Ceiling(confidence * 10));
            intResault = intResault * 10;
            ResultTextBolck.Text = intResault.ToString()+"%";
            ResultBar.Width = 3.3 * intResault;
            // Once the bar is wider than the label, the label is pushed to the bar's right end;
            // otherwise it stays at the start.
            if (ResultBar.Width > ResultTextBolck.Width)
            {
                ResultTextBolck.Margin = new Thickness(ResultBar.Width - ResultTextBolck.Width, 0, 0, 0);
            }
            else
            {
                ResultTextBolck.Margin = new Thickness(0, 0, 0, 0);
            }
            
            // Submission is offered only when at least one side came from the device, because
            // SubmitPhoto_Click uploads only StorageFile pictures.
            if (detectfaces.faceLeft.image is StorageFile || detectfaces.faceRight.image is StorageFile)
            {
                HelpImprove.Visibility = Visibility.Visible;
            }
            else
            {
                HelpImprove.Visibility = Visibility.Collapsed;
            }
            proStep = ProcessStep.StepResult;
            ShowProcess();
            
        }

        /// <summary>
        /// Draws only the chosen face's rectangle onto a result grid. Scaling works as in the
        /// ImageZone overload but uses the size stored on that side's entity, since imageSize
        /// belongs to whichever picture was analysed last.
        /// </summary>
        private void DrawFaceRect(FaceEntity face, Image imageDisplay, BitmapImage bmpDisplay, Grid imageZone, FaceRectangle faceRectangle)
        {
            if (new Size() == face.imageSize)
            {
                DrawRect(face.faceSelected, imageDisplay, imageZone,
                    faceRectangle.Left * imageDisplay.ActualWidth / bmpDisplay.PixelWidth,
                    faceRectangle.Top * imageDisplay.ActualHeight / bmpDisplay.PixelHeight,
                    faceRectangle.Width * imageDisplay.ActualWidth / bmpDisplay.PixelWidth,
                    faceRectangle.Height * imageDisplay.ActualHeight / bmpDisplay.PixelHeight);
            }
            else
            {
                DrawRect(face.faceSelected, imageDisplay, imageZone,
                    faceRectangle.Left * imageDisplay.ActualWidth / face.imageSize.Width,
                    faceRectangle.Top * imageDisplay.ActualHeight / face.imageSize.Height,
                    faceRectangle.Width * imageDisplay.ActualWidth / face.imageSize.Width,
                    faceRectangle.Height * imageDisplay.ActualHeight / face.imageSize.Height);
            }
        }

        /// <summary>
        /// Draws the same rectangle as the other overload but into the given grid. It is centred
        /// with the grid's ActualWidth and ActualHeight and has no tap handler.
        /// </summary>
        private void DrawRect(Face face, Image imageDisplay, Grid imageZone, double x, double y, double cx, double cy)
        {
            double margin_LeftRight = (imageZone.ActualWidth - imageDisplay.ActualWidth) / 2;
            double margin_TopBottom = (imageZone.ActualHeight - imageDisplay.ActualHeight) / 2;

            var rect = new Border();
            rect.Margin = new Thickness(x + margin_LeftRight, y + margin_TopBottom, 0, 0);
            rect.Width = cx;
            rect.Height = cy;
            rect.VerticalAlignment = VerticalAlignment.Top;
            rect.HorizontalAlignment = HorizontalAlignment.Left;
            rect.BorderThickness = new Thickness(2);
            rect.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(1, 255, 255, 255));
            rect.BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255));
            rect.Tag = face;
            imageZone.Children.Add(rect);
        }

        private void TryAnotherButton_Click(object sender, RoutedEventArgs e)
        {
            // Full restart: both sides and the result are discarded, and both result images share
            // one empty bitmap.
            detectfaces = new Faces();
            BitmapImage bmp = new BitmapImage();
            ImageL.Source = bmp;
            ImageR.Source = bmp;
            proStep = ProcessStep.StepStart;
            ShowProcess();
        }
        private void HelpImprove_Click(object sender, RoutedEventArgs e)
        {
            SubmitGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 提交照片，帮助改进识别
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SubmitPhoto_Click(object sender, RoutedEventArgs e)
        {
            // Only device pictures are uploaded; a side that came from a URL is passed as a null
            // stream. The prompt and the help button are hidden before the upload is started, and
            // a failure while opening the files shows its message in a dialog.
            try
            {
                SubmitGrid.Visibility = Visibility.Collapsed;
                if (detectfaces.faceLeft.image is StorageFile || detectfaces.faceRight.image is StorageFile)
                {
                    Stream leftStream = null;
                    Stream rightStream = null;
                    if (detectfaces.faceLeft.image is StorageFile)
                    {
                        var leftRandomStream = await (detectfaces.faceLeft.image as StorageFile).OpenReadAsync();
                        leftStream = leftRandomStream.AsStream();
                    }
                    if (detectfaces.faceRight.image is StorageFile)
                    {
                        var rightRandomStream = await (detectfaces.faceRight.image as StorageFile).OpenReadAsync();
                        rightStream = rightRandomStream.AsStream();
                    }
                    HelpImprove.Visibility = Visibility.Collapsed;
                    Utility.PostImageToService("https://www.lookalike.example/Home/SubmitPhotos", leftStream, rightStream);
                }
            }
            catch (Exception ex)
            {
                var dialog = new MessageDialog(ex.Message);
                dialog.ShowAsync();
            }
        }

        private void CancelPhoto_Click(object sender, RoutedEventArgs e)
        {
            SubmitGrid.Visibility = Visibility.Collapsed;
        }

        private void ImageR_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Tapping a result picture hides that side's grid and shows its replace options, and
            // brings the other side's grid back.
            gridLeft.Visibility = Visibility.Visible;
            LeftImageSelect.Visibility = Visibility.Collapsed;
            gridRight.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            RightImageSelect.Visibility = Visibility.Visible;
        }

        private void ImageL_Tapped(object sender, TappedRoutedEventArgs e)
        {
            gridRight.Visibility= Visibility.Visible;
            RightImageSelect.Visibility = Visibility.Collapsed;
            gridLeft.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            LeftImageSelect.Visibility = Visibility.Visible;
        }

        private void AddFormBingButtonR_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the right picture by search from the result screen. Clearing faceRight
            // makes SetFace fill the right slot, and this step makes ProcessFace verify as soon as
            // a single face is found.
            proStep = ProcessStep.StepResultImageRightSelect;
            detectfaces.faceRight = null;
            ShowProcess();
        }

        private void AddFormBingButtonL_Click(object sender, RoutedEventArgs e)
        {
            // Clearing faceLeft makes SetFace fill the left slot. ProcessFace treats this step as
            // the right side, so a single face is also verified straight away.
            proStep = ProcessStep.StepResultImageLeftSelect;
            detectfaces.faceLeft = null;
            ShowProcess();
        }

        private void ClearFaceRect(Grid grid)
        {
            // Does the same removal as ClearCanvas, for any grid.
            while (grid.Children.Count > 1)
            {
                grid.Children.RemoveAt(1);
            }
        }

        private string GetMatchString(double confidence)
        {
            // Picks a random localised phrase from the band the scaled confidence falls in: above
            // 900 perfect, above 600 positive, above 300 neutral, otherwise negative. Random.Next
            // excludes its upper bound, so the keys run 1-8, 1-10, 1-8 and 1-12. Example: 0.68
            // gives 680, a positive phrase.
            int intResault = (int)(confidence * 1000);
            Random ran = new Random();
            if (intResault > 900)
            {
                return rsLoader.GetString("ResponseWordPerfectMatch"+ran.Next(1, 9).ToString());
            }
            else if (intResault > 600)
            {
                return rsLoader.GetString("ResponseWordPositiveMatch" + ran.Next(1, 11).ToString());
            }
            else if (intResault > 300)
            {
                return rsLoader.GetString("ResponseWordNeuralMatch" + ran.Next(1, 9).ToString());
            }
            else
            {
                return rsLoader.GetString("ResponseWordNegativeMatch"+ran.Next(1, 13).ToString());
            }
        }

        private void sc_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            // Integer truncation of the horizontal offset divided by one item's width gives the
            // centred item; with 200-wide items, an offset of 450 gives index 2.
            selectIndex = (int)(sc.HorizontalOffset / SearchResultImage.Width);
            // The indicator moves in equal steps: selectIndex times the item width less the
            // indicator width, divided by the panel's child count less 3.
            ScrollBar.Margin = new Thickness(selectIndex * (SearchResultImage.Width - ScrollBar.Width) / (SearchReaultPanel.Children.Count - 3), 0, 0, 0);
            ScrollBar.Visibility = Windows.UI.Xaml.Visibility.Visible;
            // With no results yet, or an index past the last result, the host label is hidden.
            if (searchResult == null || selectIndex >= searchResult.Count())
            {
                ImageHost.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                return;
            }
            BingUrl.Tag = searchResult[selectIndex].HostPageUrl;
            ImageHost.Visibility = Windows.UI.Xaml.Visibility.Visible;
            if (searchResult[selectIndex].OriginImageUrl.Contains('/'))
            {
                var txt = searchResult[selectIndex].OriginImageUrl.Split('/');
                if (txt[0] == "https:" || txt[0] == "http:")
                {
                    if (txt.Count() > 2)
                    {
                        ImageHost.Text = txt[2];
                        return;
                    }
                }
                ImageHost.Text = txt[0];
            }
            else
            {
                ImageHost.Text = searchResult[selectIndex].OriginImageUrl;
            }
        }

        /// <summary>
        /// 搜索图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // A missing network only shows the banner; the search below still runs, and a failure
            // is reported by a dialog.
            if (!Utility.IsNetworkAvailable())
            {
                brNetworkNotFound.Opacity = 1.0;
                brNetworkNotFound.Visibility = Windows.UI.Xaml.Visibility.Visible;
            }
            if (!string.IsNullOrWhiteSpace(SearchTextBox.Text))
            {
                pbRequest.Visibility = this.Visibility;
                CoreDispatcher dispatcher = Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher;
                // The text is read on the UI thread before the background task starts.
                string searchContent = SearchTextBox.Text;
                await Task.Run(async () =>
                {
                    try
                    {
                        CultureInfo cul = CultureInfo.CurrentCulture;
                        // Uses the same culture test as the constructor: English cultures use the
                        // default client, and all others use the zh-CN client.
                        if (cul.EnglishName.Contains("English"))
                        {
                            this.searchResult = await imageSearchClient.SearchImages(searchContent);
                        }
                        else
                        {
                            this.searchResult = await imageSearchCNClient.SearchImages(searchContent);
                        }
                    }
                    catch
                    {
                        dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                        {
                            MessageDialog networkMessageDialog = new MessageDialog(rsLoader.GetString("networkNotFoundTip"));
                            networkMessageDialog.ShowAsync();
                        });
                    }
                    // Runs after success or failure. On failure, searchResult keeps whatever an
                    // earlier search set.
                    await dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        if (searchResult != null)
                        {
                            // Results fill the panel's children from index 1 and stop before the
                            // last child, so the first and last children never get a result image.
                            // Surplus results are ignored, and with fewer results the remaining
                            // children keep their earlier images.
                            int index = 1;
                            foreach (var result in searchResult)
                            {
                                BitmapImage bmp = new BitmapImage();
                                bmp.UriSource = new Uri(result.ScrollImageUrl, UriKind.Absolute);
                                (SearchReaultPanel.Children[index++] as Image).Source = bmp;
                                if (index == SearchReaultPanel.Children.Count - 1) break;
                            }
                            // Scrolls to the middle of the filled items, which updates selectIndex
                            // through sc_ViewChanged. With 13 children 200 wide, the offset is 200
                            // * 10 / 2 = 1000, giving index 5.
                            sc.ChangeView(SearchResultImage.Width * (SearchReaultPanel.Children.Count - 3) / 2, null, null);
                            ShowBingButton();
                        }
                        pbRequest.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                    });
                });
            }
        }

        private void ShowBingButton()
        {
            // On the left side the chosen result is used through UsePicButton; on any other step
            // BingGoButton is shown instead.
            if (proStep == ProcessStep.StepBingSearchLeft)
            {
                UsePicButton.Visibility = Visibility.Visible;
                BingGoButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                BingGoButton.Visibility = Visibility.Visible;
                UsePicButton.Visibility = Visibility.Collapsed;
            }
        }

        private void brNetworkNotFound_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The banner hides only once the network is available again.
            if (Utility.IsNetworkAvailable())
            {
                brNetworkNotFound.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            }
        }

        private void TipTextBlock_Tapped(object sender, TappedRoutedEventArgs e)
        {
            SearchTextBox.Visibility = Windows.UI.Xaml.Visibility.Visible;
            SearchTipTextBlock.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
        }

        private void Button_Click_UsePic(object sender, RoutedEventArgs e)
        {
            // Requires a completed search; an index past the last result does nothing.
            if (selectIndex >= searchResult.Count())
                return;
            StartAnylize(searchResult[selectIndex].MainImageUrl);
        }

        /// <summary>
        /// 通过URL获取图片
        /// </summary>
        /// <param name="url"></param>
        private async void StartAnylize(string url)
        {
            // URL counterpart of the file overload. The service fetches the picture from the URL,
            // nothing is compressed, and imageSize stays empty, so rectangles are scaled by the
            // displayed bitmap's pixels. The dispatcher order matches the file overload and ends
            // with the picture shown from the same URL.
            Face[] faces = null;
            pbRequest.Visibility = Windows.UI.Xaml.Visibility.Visible;
            CoreDispatcher dispatcher = Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher;
            face = new FaceEntity();
            
            // The string here is what lets ShowResult and SubmitPhoto_Click tell a search picture
            // from a device file.
            face.image = url;
            imageSize = new Size();
            Task.Run(async () =>
            {
                try
                {
                    faces = await fsClient.DetectAsync(url, false, true, true, false);
                    if (faces.Count() > 1)
                    {                            
                        face.faces = faces;
                    }
                    await dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        ProcessFace(faces);
                    });
                }
                catch (Exception)
                {
                    await dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        ShowError();
                    });
                }
                finally
                {
                    await dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        var bmpDisplay = new BitmapImage(new Uri(url));
                        bmpDisplay.ImageOpened += bmpDisplay_ImageOpened;
                        ImageDisplay.Source = bmpDisplay;
                        pbRequest.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                    });
                }
            });
        }

        private void SearchTextBox_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Enter runs the search as if the button had been pressed.
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                SearchButton_Click(null, null);
            }
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing hides the placeholder hint and makes the box fully opaque.
            SearchTipTextBlock.Visibility = Visibility.Collapsed;
            SearchTextBox.Opacity = 1;
        }

        private void ImageL_ImageOpened(object sender, RoutedEventArgs e)
        {
            // Runs once the left result picture has loaded, when its displayed and pixel sizes are
            // known. Old rectangles are removed, and the chosen face is outlined only when that
            // picture had several faces.
            while (gridLeft.Children.Count > 1)
            {
                gridLeft.Children.RemoveAt(1);
            }
            if (detectfaces.faceLeft != null && detectfaces.faceLeft.faces != null && detectfaces.faceLeft.faces.Count() > 1)
            {
                DrawFaceRect(detectfaces.faceLeft, ImageL, sender as BitmapImage, gridLeft, detectfaces.faceLeft.faceSelected.FaceRectangle);
            }
        }

        private void ImageR_ImageOpened(object sender, RoutedEventArgs e)
        {
            // Right-side counterpart of ImageL_ImageOpened, working on gridRight and ImageR.
            while (gridRight.Children.Count > 1)
            {
                gridRight.Children.RemoveAt(1);
            }
            if (detectfaces.faceRight != null && detectfaces.faceRight.faces != null && detectfaces.faceRight.faces.Count() > 1)
            {
                DrawFaceRect(detectfaces.faceRight, ImageR, sender as BitmapImage, gridRight, detectfaces.faceRight.faceSelected.FaceRectangle);
            }

        }

        private void bmpDisplay_ImageOpened(object sender, RoutedEventArgs e)
        {
            // Outlines every detected face on the analysed picture after it has loaded; face.faces
            // is null unless several faces were found.
            DrawAllFaceRect(face.faces, sender as BitmapImage);
        }

        private void Image2Display_ImageOpened(object sender, RoutedEventArgs e)
        {

        }

        private void Image1Display_ImageOpened(object sender, RoutedEventArgs e)
        {

        }

        private void AddFromPhotoR_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the right picture from the library. Both result grids are shown again, the
            // right slot is cleared so SetFace fills it, and the picker continuation then runs
            // detection as usual.
            proStep = ProcessStep.StepResultImageRightSelect;
            gridLeft.Visibility = gridRight.Visibility = Visibility.Visible;
            RightImageSelect.Visibility = Visibility.Collapsed;
            detectfaces.faceRight = null;
            AddFromPhoto_Click(null, null);
        }

        private void AddFromPhotoL_Click(object sender, RoutedEventArgs e)
        {
            // Left counterpart of AddFromPhotoR_Click; clearing faceLeft makes the next SetFace
            // fill the left slot.
            proStep = ProcessStep.StepResultImageLeftSelect;
            gridLeft.Visibility = gridRight.Visibility = Visibility.Visible;
            LeftImageSelect.Visibility = Visibility.Collapsed;
            detectfaces.faceLeft = null;
            AddFromPhoto_Click(null, null);
        }

        private void ImproveBorder_Tapped(object sender, TappedRoutedEventArgs e)
        {
            ImproveBorder.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
        }

        private void PSContent_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Tapping the step content shows ImproveBorder, and a tap on that border hides it
            // again.
            ImproveBorder.Visibility = Windows.UI.Xaml.Visibility.Visible;
        }

        /// <summary>
        /// 分享到facebook
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void FacebookShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Each share handler opens a fixed share URL through the system launcher. The Facebook
            // and Twitter buttons are made visible only for English cultures.
            await Launcher.LaunchUriAsync(new Uri("https://www.facebook.com/sharer/sharer.php?sdk=joey&u=http%3A%2F%2Flookalike.example%2F&display=popup&ref=plugin&src=share_button"));
        }

        /// <summary>
        /// 分享到twitter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TwitterShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await Launcher.LaunchUriAsync(new Uri(@"https://twitter.com/intent/tweet?original_referer=https%3A%2F%2Fwww.lookalike.example%2F&text=%23TwinsOrNotRobot%20tells%20you%20if%20two%20people%20are%20%23Twinsies%20using%20machine%20learning%20from%20Microsoft%20Project%20Oxford.&tw_p=tweetbutton&url=http%3A%2F%2Flookalike.example"));
        }

        /// <summary>
        /// 分享到qq空间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void QZoneShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The QZone, Weibo, Weixin, Ting and RenRen buttons are made visible for all
            // non-English cultures.
            await Launcher.LaunchUriAsync(new Uri(@"http://sns.qzone.qq.com/cgi-bin/qzshare/cgi_qzshare_onekey?url=http%3A%2F%2Fwww.lookalike.example&title=%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC&appkey=&pics=https%3A%2F%2Fcdn.lookalike.example%2Fimages%2Fresult_ch.jpg&summary=%23%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC%23%E7%81%AB%E7%88%86%E4%BD%A0%E7%9A%84%E4%B8%96%E7%95%8C%2C%20%E8%AF%95%E8%AF%95%E4%BD%A0%E4%BB%AC%E6%9C%89%E5%A4%9A%E5%83%8F"));
        }

        /// <summary>
        /// 分享到微博
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void WeiboShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await Launcher.LaunchUriAsync(new Uri(@"http://service.t.sina.com.cn/share/share.php?url=http%3A%2F%2Fwww.lookalike.example&appkey=&title=%23%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC%23%E7%81%AB%E7%88%86%E4%BD%A0%E7%9A%84%E4%B8%96%E7%95%8C%2C%20%E8%AF%95%E8%AF%95%E4%BD%A0%E4%BB%AC%E6%9C%89%E5%A4%9A%E5%83%8F&pic=https%3A%2F%2Fcdn.lookalike.example%2Fimages%2Fresult_ch.jpg&ralateUid=&searchPic=false"));
        }

        private async void DownloadShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
        }

        private void FindMore_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Because this page's navigation cache is disabled, returning here creates a new
            // MainPage.
            Frame.Navigate(typeof(TheMagicPage));
        }
        /// <summary>
        /// Static, so counts fetched once remain available to later instances of the page.
        /// </summary>
        public static string facebookCount = null;
        public static string twitterCount = null;

        /// <summary>
        /// 获得分享数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Fetches the counts on a background task. If that fails, the borders of counts that
            // are still blank are hidden. In either case, any non-blank count is then shown with
            // its border.
            var dispatcher = Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher;
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    facebookCount = ShareHelper.GetLikes();
                    twitterCount = ShareHelper.GetTweets();
                }
                catch
                {
                    dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        if (string.IsNullOrWhiteSpace(facebookCount))
                        {
                            FacebookCountBorder.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                        }
                        if (string.IsNullOrWhiteSpace(twitterCount))
                        {
                            TwitterCountBorder.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                        }
                    });
                }
                dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    if (!string.IsNullOrWhiteSpace(facebookCount))
                    {
                        FacebookCountBorder.Visibility = Windows.UI.Xaml.Visibility.Visible;
                        FacebookCount.Text = facebookCount;
                    }
                    if (!string.IsNullOrWhiteSpace(twitterCount))
                    {
                        TwitterCountBorder.Visibility = Windows.UI.Xaml.Visibility.Visible;
                        TwitterCount.Text = twitterCount;
                    }
                });
            });
        }

        private static async Task<byte[]> readFromFile(StorageFile file)
        {
            try
            {
                // Reads the whole file into a byte array through a DataReader; any failure returns
                // null.
                var buffer = await Windows.Storage.FileIO.ReadBufferAsync(file);
                using (var dataReader = Windows.Storage.Streams.DataReader.FromBuffer(buffer))
                {
                    byte[] bytes = new byte[buffer.Length];
                    dataReader.ReadBytes(bytes);
                    return bytes;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        private async System.Threading.Tasks.Task<byte[]> readRes(string path)
        {
            try
            {
                System.Uri uri = new System.Uri(path);
                StorageFile file = await StorageFile.GetFileFromApplicationUriAsync(uri);
                if (file == null) return null;
                return await readFromFile(file);
            }
            catch (Exception e)
            {
                return null;
            }
            
        }
        private async void WeixinShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Captures MainGrid as an image file and sends it to WeChat with the app logo as
            // thumbnail and a localised title and description. Only a WXException raised while
            // building or sending the request shows the failure dialog.
            StorageFile file = await Utility.CaptureUIElementAsHistory(MainGrid);
            string appid = "YOUR_WEIXIN_APP_ID";
            int type = SendMessageToWX.Req.WXSceneSession;
            WXImageMessage imageMessasge = new WXImageMessage();
            imageMessasge.Title = rsLoader.GetString("ShareToWeixinTitle");
            imageMessasge.Description = rsLoader.GetString("ShareToWeixinDescription");
            byte[] pic = await readRes(@"ms-appx:///Assets/Logo.scale-240.png");
            imageMessasge.ThumbData = pic;
            // If the captured file cannot be read, ImageData becomes null because readFromFile
            // returns null.
            byte[] bitmap = await readFromFile(file);
            imageMessasge.ImageData = bitmap;
            try
            {
                SendMessageToWX.Req wxApiReq = new SendMessageToWX.Req(imageMessasge, type);
                var wxApi = WXAPIFactory.CreateWXAPI(appid);
                wxApi.SendReq(wxApiReq, "wechat");
            }catch(WXException)
            {
                MessageDialog dialog = new MessageDialog(rsLoader.GetString("ShareFailed"));
                dialog.ShowAsync();
            }
        }

        private async void TingShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await Launcher.LaunchUriAsync(new Uri("http://v.t.qq.com/share/share.php?url=http%3A%2F%2Fwww.lookalike.example&title=%23%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC%23%E7%81%AB%E7%88%86%E4%BD%A0%E7%9A%84%E4%B8%96%E7%95%8C%2C%20%E8%AF%95%E8%AF%95%E4%BD%A0%E4%BB%AC%E6%9C%89%E5%A4%9A%E5%83%8F&pic=https%3A%2F%2Fcdn.lookalike.example%2Fimages%2Fresult_ch.jpg"));
        }

        private async void RenRenShare_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await Launcher.LaunchUriAsync(new Uri("http://widget.renren.com/dialog/share?resourceUrl=http%3A%2F%2Fwww.lookalike.example&title=%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC&appkey=&pic=https%3A%2F%2Fcdn.lookalike.example%2Fimages%2Fresult_ch.jpg&content=%23%E5%BE%AE%E8%BD%AF%E6%88%91%E4%BB%AC%23%E7%81%AB%E7%88%86%E4%BD%A0%E7%9A%84%E4%B8%96%E7%95%8C%2C%20%E8%AF%95%E8%AF%95%E4%BD%A0%E4%BB%AC%E6%9C%89%E5%A4%9A%E5%83%8F&message="));
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// 打开相对应的页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Border_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Opens a Border's Tag only when it is a string, such as the host page URL that
            // sc_ViewChanged stores in BingUrl.Tag. Blank strings and tags of other types are
            // ignored.
            if ((sender as Border).Tag is string)
            {
                string url = (sender as Border).Tag as string;
                if (!string.IsNullOrWhiteSpace(url))
                    await Launcher.LaunchUriAsync(new Uri(url));
            }
        }
    }
}
