/*
 * Holds an image path for a step result, along with a flag saying whether the picture result is
 * enabled.
 */
namespace PDFResultListener_GARRALIA
{
    public class ImageModel : StepResultModel
    {
        public bool IsPictureResultEnabled { get; }
        public string ImagePath { get; } = "";

        public ImageModel(string imagePath, bool isPictureResultEnabled)
        {
            ImagePath = imagePath;
            IsPictureResultEnabled = isPictureResultEnabled;
        }
    }
}
