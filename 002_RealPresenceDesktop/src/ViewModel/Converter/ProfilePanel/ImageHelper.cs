/*
 * Computes the display size of an image so that its shorter side becomes 168 while the aspect
 * ratio is kept. If anything fails while loading or measuring the image, the 168 by 168 default is
 * returned.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace RealPresenceDesktop.ViewModel.Converter.ProfilePanel
{
      public class ImageHelper
      {
            private const double DEFAULT_WIDTH = 168;
            private const double DEFAULT_HEIGHT = 168;

            public static Size GetMinImageSize(String imagePath)
            {
                  Size imageSize = new Size(DEFAULT_WIDTH, DEFAULT_HEIGHT);
                  try
                  {
                        // Constructing the BitmapImage from a Uri loads the image to read its
                        // pixel dimensions; a malformed path or unreadable file throws and is
                        // swallowed below.
                        BitmapImage tempImage = new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));
                        // Landscape, e.g. 400x200, fixes the height at 168 and scales the width to
                        // 400 * 168 / 200 = 336. Portrait and square images take the else branch,
                        // which fixes the width instead.
                        if (tempImage.PixelWidth > tempImage.PixelHeight)
                        {
                              imageSize.Height = DEFAULT_HEIGHT;
                              imageSize.Width = tempImage.PixelWidth * DEFAULT_WIDTH / tempImage.PixelHeight;
                        }
                        else
                        {
                              imageSize.Width = DEFAULT_WIDTH;
                              imageSize.Height = tempImage.PixelHeight * DEFAULT_HEIGHT / tempImage.PixelWidth;
                        }

                  }
                  catch (Exception)
                  {

                  }
                  // This value is still the 168 by 168 default whenever an exception was caught.
                  return imageSize;
            }
      }
}
