// Stand-in for the UrlImageViewHelper library (no NuGet package here): shows the placeholder, then
// downloads the image and sets it; the device's screen print shows the url and the byte count.
using System;
using System.Net;
using Android.Widget;

namespace UrlImageViewHelper
{
    public static class ImageViewExtensions
    {
        public static void SetUrlDrawable(this ImageView imageView, string url, int defaultResource)
        {
            imageView.Image = "placeholder " + Device.ResourceName("Drawable", defaultResource);
            var client = new WebClient();
            client.DownloadDataCompleted += (s, e) =>
            {
                if (e.Error == null)
                    imageView.Image = url + " (" + e.Result.Length + " bytes)";
            };
            client.DownloadDataAsync(new Uri(url));
        }
    }
}
