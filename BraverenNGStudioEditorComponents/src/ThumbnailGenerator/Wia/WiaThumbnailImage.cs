using System;
using System.IO;

using Braveren.NGStudio.EditorComponents.Import.Win32DllImport;
using System.Diagnostics;
using System.Windows.Interop;
using ImagePropertyType = System.Int32;

using Drawing = System.Drawing;

using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.ThumbnailGenerator.Wia
{
    /// <summary>
    /// This class stores the retrieved WIA thumbnail image data.
    /// 
    /// The thumbnail is constructed with a stream and the required Thumbnail properties.
    /// If the thumbnail provided is larger than the required thumbnail the image is scaled
    /// to fit the max width or height.
    /// 
    /// The thumbnail (after scaling if necessary) is written in PNG format to the stream as 
    /// required in the interface.
    /// 
    /// Also provided is a property for the original size of the image.
    /// 
    /// </summary>
    /// 
    
    public class WiaThumbnailImage
    {
        private Drawing.Bitmap _bitmap;
        private Drawing.Size _origSize;

        //
        // Allow access to image and size
        //
        public Drawing.Bitmap Bitmap
        {
            get { return _bitmap; }
        }
        public Drawing.Size OriginalSize
        {
            get { return _origSize; }
        }

        //
        // Constructors
        // Take either an image or a stream with the data needed to extract an
        // appropriately sized image.
        //
        public WiaThumbnailImage(Drawing.Image img)
        {
            // This constructor leaves OriginalSize as 0x0.
            _bitmap = new Drawing.Bitmap(img);
        }

        /// <summary>
        /// This records the original size and scales the image to fit the thumbnail box.
        /// </summary>
        public WiaThumbnailImage(System.IO.Stream stream, ThumbnailProperties thumbProps)
        {
            Drawing.Bitmap bmap = new Drawing.Bitmap(stream);
            CreateThumbnail(bmap, thumbProps);
        }

        public bool Write(System.IO.Stream outputStream)
        {
            if (_bitmap == null)
                return false;

            try
            {
                _bitmap.Save(outputStream, System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception e)
            {
                Debug.WriteLine("Failed to write TN: " + e.Message);
                return false;
            }
            return true;
        }

        private void CreateThumbnail(Drawing.Bitmap bmap, ThumbnailProperties thumbProps)
        {
            _origSize = new Drawing.Size(bmap.Width, bmap.Height);

            double im = (double)bmap.Width / (double)bmap.Height;
            int w, h;
            // This keeps the aspect ratio within the box. For example, a 1600x1200 image in a
            // 160x160 box gives 160x120 because the width limits it, and a 1200x1600 image gives
            // 120x160.
            if (thumbProps.Height * im > thumbProps.Width)
            {
                w = thumbProps.Width;
                h = (int)((double)w / im);
            }
            else
            {
                h = thumbProps.Height;
                w = (int)((double)h * im);
            }
            // An image that already has the target size is kept as it is rather than copied.
            // Smaller images are scaled up, not only down.
            if (bmap.Width != w || bmap.Height != h)
            {
                _bitmap = new Drawing.Bitmap(bmap, new Drawing.Size(w, h));
            }
            else
            {
                _bitmap = bmap;
            }            
        }
    }
}
