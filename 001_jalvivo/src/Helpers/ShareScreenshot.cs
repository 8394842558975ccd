/*
 * Captures the current screen, writes it to the app cache directory under a random GUID name with
 * a .jpg extension, and opens the platform share sheet for that file. CaptureAndSend reports any
 * failure in capture, writing or sharing as false rather than throwing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace jalvivo.Helpers
{
    public class ShareScreenshot
    {
        async Task<string> CaptureScreenshot()
        {
            var result = await Screenshot.CaptureAsync();

            var fileName = Guid.NewGuid().ToString() + ".jpg";

            var newFile = Path.Combine(FileSystem.CacheDirectory, fileName);
            // Both streams are disposed once the copy finishes, so the file is closed before it is
            // shared.
            using (var stream = await result.OpenReadAsync())
            using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);

            // Only the file name is returned, so the caller combines it with the cache directory
            // again.
            return fileName; ;
        }

        public async Task<bool> CaptureAndSend(string title)
        {
            try
            {
                var fileName = await CaptureScreenshot();

                var fullFile = Path.Combine(FileSystem.CacheDirectory, fileName);

                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = title,
                    File = new ShareFile(fullFile)
                });

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
