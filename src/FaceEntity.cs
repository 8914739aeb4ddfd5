/*
 * Bundles a photo's image object, its detected faces, the chosen face and its size, passed between
 * pages.
 */
using Microsoft.ProjectOxford.Face.Contract;
using Windows.UI.Input.Inking;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace TwinsOrNotRobot
{
    public class FaceEntity
    { 
        public object image;

        public Face[] faces;

        public Face faceSelected;

        public Windows.Foundation.Size imageSize;
    }
}
