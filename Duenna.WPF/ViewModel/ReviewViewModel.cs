/*
 * Shows an image sent over the MVVM Light messenger. The constructor registers for image
 * notifications, and each one is converted from a System.Drawing image to a WPF bitmap and
 * assigned to DuennaImage for binding.
 */
using Duenna.WPF.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

using System.Windows.Media.Imaging;

using SD = System.Drawing;

namespace Duenna.WPF.ViewModel
{
    public class ReviewViewModel : ViewModelBase
    {
        private System.Windows.Media.ImageSource duennaImage;

        public System.Windows.Media.ImageSource DuennaImage { get => duennaImage; set => Set(ref duennaImage, value); }
        public RelayCommand<ICloseable> CloseCommand { get; private set; }

        public ReviewViewModel()
        {
            MessengerInstance.Register<NotificationMessage<SD.Image>>(this, ShowImage);
            CloseCommand = new RelayCommand<ICloseable>(window => window.Close());
        }

        private void ShowImage(NotificationMessage<SD.Image> image)
        {
            DuennaImage = Convert(image.Content);
        }

        /// <summary>
        /// Encodes the image as BMP into memory and rewinds the stream so decoding starts at byte
        /// zero. OnLoad caching makes the bitmap read everything during EndInit, before the using
        /// block disposes the stream.
        /// </summary>
        private BitmapImage Convert(SD.Image image)
        {
            using(var stream = new System.IO.MemoryStream())
            {
                image.Save(stream, SD.Imaging.ImageFormat.Bmp);
                stream.Position = 0;
                BitmapImage result = new BitmapImage();
                result.BeginInit();
                result.StreamSource = stream;
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.EndInit();
                return result;
            }
        }
    }
}
