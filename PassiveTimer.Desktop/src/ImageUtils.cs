using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace PassiveTimer.Desktop
{
  /// <summary>
  /// Contains utility functions for dealing with images.
  /// </summary>
  public static class ImageUtils
  {
    /// <summary>Converts the given image to a base64 string.</summary>
    /// <param name="image">Image to convert.</param>
    /// <param name="format">Format that the image will be written to the memory stream in.</param>
    /// <returns>String that represents the image in the given format.</returns>
    public static string ImageToBase64(Image image, ImageFormat format)
    {
      using(var ms = new MemoryStream())
      {
        image.Save(ms, format);
        return Convert.ToBase64String(ms.ToArray());
      }
    }

    /// <summary>Resizes the image to the given width and height. Length and width will not be maintained.</summary>
    /// <param name="image">Image to resize.</param>
    /// <param name="width">Width to resize the image to.</param>
    /// <param name="height">Height to resize the image to.</param>
    public static void ResizeImage(ref Image image, int width, int height)
    {
      // On success the caller's image is disposed and replaced by a new bitmap of exactly width by
      // height. Aspect ratio is not kept.
      if(image == null)
        throw new ArgumentNullException("image");

      // At the same size the original image is returned untouched and is not disposed.
      if(image.Height == height && image.Width == width)
        return;

      var destRect = new Rectangle(0, 0, width, height);
      var destImage = new Bitmap(width, height);

      destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

      using(var graphics = Graphics.FromImage(destImage))
      {
        // SourceCopy overwrites the blank destination pixels instead of blending with them.
        graphics.CompositingMode = CompositingMode.SourceCopy;
        graphics.CompositingQuality = CompositingQuality.HighQuality;
        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        graphics.SmoothingMode = SmoothingMode.HighQuality;
        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

        using(var wrapMode = new ImageAttributes())
        {
          // Mirrored tiling gives edge samples from the image itself, so borders are not blended
          // with transparent pixels.
          wrapMode.SetWrapMode(WrapMode.TileFlipXY);
          graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
        }
      }

      // Any other reference to the old image is unusable after this.
      image.Dispose();
      image = destImage;
    }
  }
}
