using System;
using System.IO;
using System.Net;
using Bitmap = System.Drawing.Bitmap;
using Image = System.Drawing.Image;

namespace PassiveTimer.Desktop
{
  public class FavIconExtractorWebServices : IFavIconExtractorWebServices
  {
    /// <summary>
    /// Errors from the request or image decoding reach the caller. Null is returned only when the
    /// response has no stream. The image is a copy that outlives the response stream.
    /// </summary>
    public Image DownloadIcon(Uri url)
    {
      var request = (HttpWebRequest)WebRequest.Create(url);
      request.Timeout = 5000; //milliseconds
      using (var response = (HttpWebResponse) request.GetResponse())
      using (var stream = response.GetResponseStream())
      {
        if(stream != null)
          using(var image = Image.FromStream(stream))
            return new Bitmap(image);
      }

      return null;
    }

    /// <summary>
    /// Returns the whole body as text, with the same 5 second limit on getting the response as
    /// DownloadIcon.
    /// </summary>
    public string DownloadPage(Uri url)
    {
      var request = (HttpWebRequest) WebRequest.Create(url);
      request.Timeout = 5000; //milliseconds
      using (var response = (HttpWebResponse)request.GetResponse())
      using (var stream = response.GetResponseStream())
      {
        if (stream != null)
        {
          using (var streamReader = new StreamReader(stream))
            return streamReader.ReadToEnd();
        }
      }

      return null;
    }
  }
}
