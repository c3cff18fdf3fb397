using System;
using Image = System.Drawing.Image;

namespace PassiveTimer.Desktop
{
  public interface IFavIconExtractor
  {
    /// <summary>
    /// The icon of the site the address belongs to.
    /// </summary>
    Image GetFavIcon(Uri url);
  }

  public interface IFavIconExtractorWebServices
  {
    Image DownloadIcon(Uri url);
    string DownloadPage(Uri url);
  }
}
