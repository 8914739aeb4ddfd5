/*
 * Runs face detection on a single photo and leads the user toward a two-face comparison. A photo
 * arrives either as a URL, which is analysed as soon as the page is navigated to, or as a
 * StorageFile, which Grid_Loaded decodes into bmpDisplay before analysis. Larger local files are
 * first shrunk to JPEG by CompressImage. Detection runs on a background task and hands its result
 * back to the UI thread through the dispatcher, where ProcessFace decides the next step. With
 * several faces, tappable boxes are drawn so the user can pick one; GoButton_Click then verifies
 * App.faceLeft against App.faceRight and opens ResultPage.
 */
using HowOld.Common;
using Microsoft.ProjectOxford.Face;
using Microsoft.ProjectOxford.Face.Contract;
using System;
using System.IO;
using System.Linq;
using Windows.ApplicationModel.Resources;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Storage.Pickers;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;

// The Blank Page item template is documented at http://go.microsoft.com/fwlink/?LinkId=234238

namespace TwinsOrNotRobot
{
    /// <summary>
    /// 用于显示单张照片的页面
    /// </summary>
    public sealed partial class OnePhotoPage : Page
    {
        private NavigationHelper navigationHelper;

        /// <summary>
        /// Byte threshold of 30 * 1024 = 30720; only files longer than this are recompressed before
        /// upload.
        /// </summary>
        public const int CompressionMinSize = 30 * 1024;//30k

        /// <summary>
        /// Pixel size of the compressed image that was sent for detection; it stays default when no
        /// compression happened, and DrawFaceRect uses that to pick the scaling base.
        /// </summary>
        private Size imageSize;
        /// <summary>
        /// The FaceEntity passed in by navigation; detection results and the user's chosen face are
        /// written into it.
        /// </summary>
        private FaceEntity face;
        FaceServiceClient fsClient = new FaceServiceClient("YOUR_FACE_API_KEY");
        /// <summary>
        /// Supplies the localized "Error" and "NoFace" tip texts.
        /// </summary>
        ResourceLoader rsLoader = new ResourceLoader();
        
        public OnePhotoPage()
        {
            this.InitializeComponent();

            this.navigationHelper = new NavigationHelper(this);
            this.navigationHelper.LoadState += NavigationHelper_LoadState;
            this.navigationHelper.SaveState += NavigationHelper_SaveState;
        }

        /// <summary>
        /// Gets the <see cref="NavigationHelper"/> associated with this <see cref="Page"/>.
        /// </summary>
        public NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        /// <summary>
        /// Populates the page with content passed during navigation.  Any saved state is also
        /// provided when recreating a page from a prior session.
        /// </summary>
        /// <param name="sender">
        /// The source of the event; typically <see cref="NavigationHelper"/>
        /// </param>
        /// <param name="e">Event data that provides both the navigation parameter passed to
        /// <see cref="Frame.Navigate(Type, Object)"/> when this page was initially requested and
        /// a dictionary of state preserved by this page during an earlier
        /// session.  The state will be null the first time a page is visited.</param>
        private void NavigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {

        }

        /// <summary>
        /// Preserves state associated with this page in case the application is suspended or the
        /// page is discarded from the navigation cache.  Values must conform to the serialization
        /// requirements of <see cref="SuspensionManager.SessionState"/>.
        /// </summary>
        /// <param name="sender">The source of the event; typically <see cref="NavigationHelper"/></param>
        /// <param name="e">Event data that provides an empty dictionary to be populated with
        /// serializable state.</param>
        private void NavigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
        }

        #region NavigationHelper registration

        /// NavigationHelper is used on each page to aid in navigation and 
        /// process lifetime management
        /// 
        /// Methods that provide a <see cref="LoadStateEventArgs"/> and can be used as the cached
        /// <see cref="Frame"/> session state.
        /// <summary>
        /// Invoked when this page is about to be displayed in a Frame.
        /// </summary>
        /// <param name="e">Event data that describes how this page was reached.  The Parameter
        /// property is typically used to configure the page.</param>
        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedTo(e);

            // The FaceEntity may already carry results from an earlier visit, so its detected
            // faces and selection are cleared before new analysis.
            if (e.Parameter is FaceEntity)
            {//一切本页的初始化动作
                face = e.Parameter as FaceEntity;
                face.faces = null;
                face.faceSelected = null;
                face.imageSize = imageSize;
            }

            // Local files are handled in Grid_Loaded, because the bitmap must be decoded before
            // its pixel size can drive compression.
            if (face.image is StorageFile)
            {
                
            }
            else if (face.image is string)
            {
                var url = face.image as string;
                bmpDisplay.UriSource = new Uri(url);
                StartAnylize(url);
            }
            else
            {
                // Any other image type cannot be shown, so the page returns to where it came from.
                Frame.GoBack();
                return;
            }
        }

        /// <summary>
        /// Invoked when this page is no longer displayed in a Frame.
        /// </summary>
        /// <param name="e">Event data that describes how this page was reached.  The Parameter
        /// property is typically used to configure the page.</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedFrom(e);
        }

        #endregion


        private void AddPicButton_Click(object sender, RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(ImageSelectPage));
        }

        /// <summary>
        /// The scale factor is chosen from the larger side, and the first matching band wins. For
        /// example, 3500×2000 exceeds 3000, so the rate is 0.4 and the result is 1400×800. Images
        /// up to 2000 on both sides keep 0.8. bmpDisplay must already hold the decoded image, since
        /// its pixel size is read here.
        /// </summary>
        private async Task<Stream> CompressImage(Stream stream)
        {
            double resizeRate = 0.8;
            if (bmpDisplay.PixelWidth > 4000 || bmpDisplay.PixelHeight > 4000)
            {
                resizeRate = 0.3;
            }
            else if (bmpDisplay.PixelWidth > 3000 || bmpDisplay.PixelHeight > 3000)
            {
                resizeRate = 0.4;
            }
            else if (bmpDisplay.PixelWidth > 2000 || bmpDisplay.PixelHeight > 2000)
            {
                resizeRate = 0.5;
            }

            int newWidth = (int)(bmpDisplay.PixelWidth * resizeRate);
            int newheight = (int)(bmpDisplay.PixelHeight * resizeRate);
            // Detection coordinates will be relative to this resized image, so its size is
            // recorded for drawing boxes later.
            imageSize = new Size(newWidth, newheight);
            face.imageSize = imageSize;
            
            var writableBitmap = new WriteableBitmap(bmpDisplay.PixelWidth, bmpDisplay.PixelHeight);
            writableBitmap.SetSource(stream.AsRandomAccessStream());

            var jpegStream = new InMemoryRandomAccessStream();
            var resizedBitmap = writableBitmap.Resize(newWidth, newheight, WriteableBitmapExtensions.Interpolation.Bilinear);
            await resizedBitmap.ToStreamAsJpeg(jpegStream);

            // The returned stream's position is left where the JPEG writer finished; the caller
            // seeks to 0 before uploading.
            return jpegStream.AsStream();
        }

        /// <summary>
        /// 启动图片解析
        /// </summary>
        /// <param name="file"></param>
        private async void StartAnylize(StorageFile file)
        {
            pbRequest.Visibility = Visibility.Visible;

            // Captured while still on the UI thread, because CoreWindow.GetForCurrentThread
            // returns null on a background thread and the task below needs the dispatcher to touch
            // controls.
            var dispatcher = Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher;
            Microsoft.ProjectOxford.Face.Contract.Face[] faces = null;

            var stream = await file.OpenStreamForReadAsync();
            if (stream.Length > CompressionMinSize)//小于30k的图片无需压缩
            {
                var newstream = await CompressImage(stream);
                stream.Dispose();
                stream = newstream;
            }

            // The task is not awaited, so this method returns at once while the upload runs in the
            // background.
            Task.Run(async () => 
            {
                // Rewinds the stream, since both the original file stream and the compressed one
                // may have been read or written up to their end.
                stream.Seek(0, SeekOrigin.Begin);
                try
                {
                    try
                    {
                        faces = await fsClient.DetectAsync(stream, false, true, true, false);// 在后台用HttpClient访问服务
                    }
                    catch
                    {
                        // On failure the Error tip is shown first; because the tip is then already
                        // visible, ProcessFace(null) in the finally block keeps this text and only
                        // adds the retry button.
                        await dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                            new Windows.UI.Core.DispatchedHandler(() =>
                            {
                                TipTextBlock.Visibility = Visibility.Visible;
                                TipTextBlock.Text = rsLoader.GetString("Error");
                                pbRequest.Visibility = Visibility.Collapsed;
                            }));
                    }
                }
                finally
                {
                    // Always runs, on success or failure, so the progress bar is hidden and the
                    // stream is disposed on the UI thread after the result is processed.
                    await dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                        new Windows.UI.Core.DispatchedHandler(() =>
                        {
                            ProcessFace(faces);
                            stream.Dispose();
                            pbRequest.Visibility = Visibility.Collapsed;
                        }));
                }
            });
        }

        /// <summary>
        /// 启动图片解析
        /// </summary>
        /// <param name="url"></param>
        private async void StartAnylize(string url)
        {
            pbRequest.Visibility = Visibility.Visible;

            var dispatcher = Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher;
            Microsoft.ProjectOxford.Face.Contract.Face[] faces = null;
            Task.Run(async () =>
            {
                
                try
                {
                    // Blocks the pool thread on Result; any failure, including an
                    // AggregateException, lands in the catch below and leaves faces null.
                    faces = fsClient.DetectAsync(url, false, true, true).Result;// 在后台用HttpClient访问服务
                }
                catch
                {
                    await dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                        new Windows.UI.Core.DispatchedHandler(() =>
                        {
                            TipTextBlock.Visibility = Visibility.Visible;
                            TipTextBlock.Text = rsLoader.GetString("Error");
                            pbRequest.Visibility = Visibility.Collapsed;
                        }));
                }
                // Runs after the catch too, so a failed request still reaches ProcessFace with
                // null.
                await dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                    new Windows.UI.Core.DispatchedHandler(() =>
                    {
                        pbRequest.Visibility = Visibility.Collapsed;
                        ProcessFace(faces);
                    }));
            });
        }
        
        /// <summary>
        /// 分析图片后续处理
        /// </summary>
        /// <param name="faces"></param>
        private void ProcessFace(Microsoft.ProjectOxford.Face.Contract.Face[] faces)
        {
            // Branches on the detection result: null means the request failed, zero faces means
            // nothing was found, one face is taken directly, and more than one needs the user to
            // choose.
            if (faces == null)
            {//解析出错
                this.face = null;
                // Keeps an Error message set earlier rather than overwriting it with NoFace.
                if (TipTextBlock.Visibility != Visibility.Visible)
                {
                    TipTextBlock.Visibility = Visibility.Visible;
                    TipTextBlock.Text = rsLoader.GetString("NoFace");
                }

                RetryButton.Visibility = Visibility.Visible;
            }
            else if (faces.Count() == 0)
            {//没有检测到人脸
                this.face = null;
                if (TipTextBlock.Visibility != Visibility.Visible)
                {
                    TipTextBlock.Visibility = Visibility.Visible;
                    TipTextBlock.Text = rsLoader.GetString("NoFace");
                }

                ShowButton();
            }
            else if (faces.Count() == 1)
            {//只有1张人脸
                face.faces = null;
                face.faceSelected = faces[0];

                // Both shared sides already hold a selected face, so the comparison can start
                // without more user input.
                if (App.faceRight != null && App.faceRight.faceSelected != null && App.faceLeft != null && App.faceLeft.faceSelected != null)
                {//如果此时已经拷贝过一个人脸，则可以直接比较
                    GoButton_Click(null, null); 
                }
                else
                {
                    // Otherwise the user goes back to pick the second photo.
                    this.Frame.Navigate(typeof(ImageSelectPage), "StepTwoNoBack");
                }
            }
            else
            {//多张人脸
                // Stores every detected face; GoButton_Click later treats a non-null list as the
                // multi-face case when building its navigation parameter.
                face.faces = faces;
                DrawAllFaceRect(faces);
                ChooseFace.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 显示GO或者Another按钮
        /// </summary>
        private void ShowButton()
        {
            // GO appears only when both App.faceLeft and App.faceRight have a selected face;
            // otherwise Another lets the user add a photo.
            if (App.faceRight != null && App.faceRight.faceSelected != null && App.faceLeft != null && App.faceLeft.faceSelected != null)
            {
                GoButton.Visibility = Visibility.Visible;
                AnotherButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                GoButton.Visibility = Visibility.Collapsed;
                AnotherButton.Visibility = Visibility.Visible;
            }
        }

        private async void GoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                pbRequest.Visibility = Visibility.Visible;
                // Compares the two selected faces by FaceId; any failure, including a missing
                // selection, is shown as the Error tip.
                VerifyResult vr = await fsClient.VerifyAsync(App.faceLeft.faceSelected.FaceId, App.faceRight.faceSelected.FaceId);
                var faces = new Faces()
                {
                    faceLeft = App.faceLeft,
                    faceRight = App.faceRight,
                    result = vr
                };
                // The boolean is true when this page took a single face directly, and false when
                // the user picked one from several boxes.
                var para = new Tuple<bool, Faces>(face.faces == null, faces);
                this.Frame.Navigate(typeof(ResultPage), para);
            }
            catch
            {
                TipTextBlock.Visibility = Visibility.Visible;
                TipTextBlock.Text = rsLoader.GetString("Error");
                pbRequest.Visibility = Visibility.Collapsed;
            }
        }

        private void AnotherButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes true when no left face has been chosen yet, and "StepTwoNoBack" when only the
            // second photo remains.
            if (App.faceLeft == null || App.faceLeft.faceSelected == null)
            {
                this.Frame.Navigate(typeof(ImageSelectPage), true);
            }
            else
            {
                this.Frame.Navigate(typeof(ImageSelectPage), "StepTwoNoBack");
            }
        }

        private void ClearCanvas()
        {
            // Removes every child after the first, so only the drawn face boxes are cleared;
            // Border_Taped skips index 0 in the same way.
            while (ImageZone.Children.Count > 1)
            {
                ImageZone.Children.RemoveAt(1);
            }
        }

        private void DrawAllFaceRect(Microsoft.ProjectOxford.Face.Contract.Face[] faces)
        {
            ClearCanvas();
            foreach (var face in faces)
            {
                DrawFaceRect(face, face.FaceRectangle);
            }
        }

        private void DrawFaceRect(Microsoft.ProjectOxford.Face.Contract.Face face, Microsoft.ProjectOxford.Face.Contract.FaceRectangle faceRectangle)
        {
            // Detection coordinates are in the pixels of the uploaded image. Without compression,
            // that is the bitmap itself; otherwise it is imageSize. For example, Left 200 in a
            // 1000-pixel-wide upload shown 500 wide gives x = 100.
            if (imageSize == default(Size))
            {
                DrawRect(face,
                    faceRectangle.Left * ImageDisplay.ActualWidth / bmpDisplay.PixelWidth,
                    faceRectangle.Top * ImageDisplay.ActualHeight / bmpDisplay.PixelHeight,
                    faceRectangle.Width * ImageDisplay.ActualWidth / bmpDisplay.PixelWidth,
                    faceRectangle.Height * ImageDisplay.ActualHeight / bmpDisplay.PixelHeight);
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

        private void DrawRect(Microsoft.ProjectOxford.Face.Contract.Face face, double x, double y, double cx, double cy)
        {
            // Half of the free space around the displayed image, so box margins line up with the
            // image inside ImageZone.
            var canvasOffsetX = (ImageZone.ActualWidth - ImageDisplay.ActualWidth) / 2;
            var canvasOffsetY = (ImageZone.ActualHeight - ImageDisplay.ActualHeight) / 2;

            //在图片区域上加一个Border
            var rect = new Border()
            {
                Margin = new Thickness(canvasOffsetX + x, canvasOffsetY + y, 0, 0),
                Width = cx,
                Height = cy,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                BorderThickness = new Thickness(2),
                Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)),
                Tag = face
            };

            rect.Tapped += Border_Taped;
            ImageZone.Children.Add(rect);
        }

        private async void Border_Taped(object sender, RoutedEventArgs e)
        {//标注框
            // Resets every box to white, then highlights the tapped one, so at most one box looks
            // selected.
            for (int i = 1; i < ImageZone.Children.Count; i++)
            {
                (ImageZone.Children.ElementAt(i) as Border).BorderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            }
            // Records the user's choice on the shared FaceEntity; ShowButton then offers GO or
            // Another based on the App-level faces.
            face.faceSelected = (sender as Border).Tag as Microsoft.ProjectOxford.Face.Contract.Face;
            (sender as Border).BorderBrush = new SolidColorBrush(Color.FromArgb(255, 44, 122, 149));
            ChooseFace.Visibility = Visibility.Collapsed;

            this.ShowButton();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Only local files are loaded here; URL images are handled in OnNavigatedTo.
            var file = this.face.image as StorageFile;
            if (file != null)
            {
                var dispatcher = Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher;
                Task.Run(async () =>
                {
                    // The file is opened off the UI thread, but the bitmap is set on the UI
                    // thread, because XAML objects are bound to it.
                    var stream = await file.OpenReadAsync();
                    await dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                        new Windows.UI.Core.DispatchedHandler(async () =>
                        {
                            // Analysis starts only after decoding finishes, since CompressImage
                            // reads bmpDisplay's pixel size.
                            await bmpDisplay.SetSourceAsync(stream);
                            stream.Dispose();
                            StartAnylize(file);
                        }));
                });
            }
        }
    }
}
