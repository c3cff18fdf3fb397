using System;
using Image = System.Drawing.Image;

namespace PassiveTimer.Desktop
{
  public class FavIconExtractor : IFavIconExtractor
  {
    readonly IFavIconExtractorWebServices _webServices;

    public FavIconExtractor(IFavIconExtractorWebServices webServices)
    {
      _webServices = webServices;
    }

    /// <summary>
    /// The site's /favicon.ico; errors reach the caller as DownloadIcon's do.
    /// </summary>
    public Image GetFavIcon(Uri url)
    {
      return _webServices.DownloadIcon(new Uri(url, "/favicon.ico"));
    }
  }
}
