/*
 * Builds thumbnail images for grab-frame layouts from a media file or from an existing image.
 * GetBitmapSource asks the media import service for a file's image and gives it back only if a
 * low-resolution copy is available right away. The GetThumbnailFrame overloads form a chain: file
 * name to BitmapSource, BitmapSource to GDI+ Bitmap, and Bitmap to a scaled WPF CachedBitmap.
 * Every step returns null when it cannot produce an image, and callers further up the chain pass
 * that null on.
 */
using System;

using Braveren.PinnacleServices;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Win32DllImport;

using Braveren.AppFramework.WPF;
using System.Drawing.Imaging;
using System.Drawing;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout
{
    public static class GrabFramesUtil
    {
        public static BitmapSource GetBitmapSource(string FileName)
        {
            // Without the registered import service there is no way to resolve the file, so the
            // method gives up at once.
            IMediaImportAccess _mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();
            if (null == _mediaImportAccess)
                return null;

            var mediaObject = _mediaImportAccess.GetMediaObjectForFile(FileName);
            if (null == mediaObject)
                return null;

            IImageSource imageSource = IQueryInterfaceHelpers.As<IImageSource>(mediaObject);
            ImageParameters imageParamters = new ImageParameters();

            var thumbnail = new ImportDelayLoadedThumbnail();
            // The request asks only for a ready, low-resolution image, and the result is checked
            // right after the call.
            var targetImageSource = imageSource.GetImage(thumbnail, imageParamters, ThumbnailRequestOptions.ReadyOnly | ThumbnailRequestOptions.LowResolution, null);

            var requestState = targetImageSource.State;
            // Any state other than Available, such as a request still pending, gives null instead
            // of waiting for the image.
            if (requestState != CacheRequestState.Available)
            {
                return null;
            }

            return thumbnail.BitmapSource;
        }

        public static CachedBitmap GetThumbnailFrame(string FileName, int thumbnailWidth, int thumbnailHeight)
        {
            var source = GetBitmapSource(FileName);
            if (null == source)
                return null;
            return GetThumbnailFrame(source, thumbnailWidth, thumbnailHeight);
        }

        public static CachedBitmap GetThumbnailFrame(BitmapSource source, int thumbnailWidth, int thumbnailHeight)
        {
            // Pbgra32 has the same premultiplied BGRA byte layout as Format32bppPArgb, so
            // converting first lets the raw pixel copy below fill the GDI+ buffer directly.
            if (source.Format != System.Windows.Media.PixelFormats.Pbgra32)
                source = new FormatConvertedBitmap(source, System.Windows.Media.PixelFormats.Pbgra32, null, 0);

            using (Bitmap bitmapMemorySource = new Bitmap(source.PixelWidth,
               source.PixelHeight,
               PixelFormat.Format32bppPArgb))
            {
                // Locking the bitmap exposes its pixel memory through Scan0, with rows Stride
                // bytes apart.
                var detLock = bitmapMemorySource.LockBits(
                    new Rectangle(Point.Empty, bitmapMemorySource.Size),
                    ImageLockMode.WriteOnly,
                    PixelFormat.Format32bppPArgb);

                try
                {
                    // Int32Rect.Empty copies the whole image, and the buffer size is rows times
                    // stride, matching the locked region.
                    source.CopyPixels(System.Windows.Int32Rect.Empty,
                        detLock.Scan0,
                        detLock.Height * detLock.Stride,
                        detLock.Stride);
                }
                finally
                {
                    // The unlock sits in finally so that the bitmap is released even if CopyPixels
                    // throws, before the bitmap is scaled and disposed.
                    bitmapMemorySource.UnlockBits(detLock);
                }

                return GetThumbnailFrame(bitmapMemorySource, thumbnailWidth, thumbnailHeight);
            }
        }

        public static CachedBitmap GetThumbnailFrame(Bitmap source, int thumbnailWidth, int thumbnailHeight)
        {
            // GetThumbnailImage requires an abort delegate, and this one always answers false.
            Image.GetThumbnailImageAbort callback = ThumbnailCallback;
            Bitmap pThumbnail = source.GetThumbnailImage(thumbnailWidth, thumbnailHeight, callback, IntPtr.Zero) as Bitmap;
            if (null == pThumbnail)
                return null;
            // GetHbitmap creates a GDI handle, which must be released with DeleteObject after the
            // BitmapSource has been built from it.
            IntPtr hBmp = pThumbnail.GetHbitmap();

            BitmapSource bmp = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBmp, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            GDIApi.DeleteObject(hBmp);
            pThumbnail.Dispose();

            return new CachedBitmap(bmp, BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);
        }

        /// <summary>
        /// Each side is divided by the ratio and rounded; for example, a 1920x1080 bitmap with
        /// ratio 4 gives a 480x270 thumbnail.
        /// </summary>
        public static CachedBitmap GetThumbnailFrame(Bitmap source, int dimensionRatio)
        {
            int iThumbnailWidth = (int)Math.Round((double)(source.PhysicalDimension.Width / dimensionRatio));
            int iThumbnailHeight = (int)Math.Round((double)(source.PhysicalDimension.Height / dimensionRatio));

            return GetThumbnailFrame(source, iThumbnailWidth, iThumbnailHeight);
        }

        private static bool ThumbnailCallback()
        {
            return false;
        }
    }
}
