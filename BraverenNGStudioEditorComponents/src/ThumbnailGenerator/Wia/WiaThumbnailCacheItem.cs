using System;
using System.Drawing;
using System.Drawing.Imaging;

using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.ThumbnailGenerator.Wia
{
	/// <summary>
	/// Media cache item.
	/// </summary>
	public class WiaThumbnailCacheItem : Braveren.AppFramework.ICacheItem
	{
		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public WiaThumbnailCacheItem()
		{
		}

		#endregion

		#region Properties

		public WiaThumbnailImage CachedImage
		{
			get { return this._cachedImage;}
		}

		/// <summary>
		/// Whether this item can be persisted.
		/// </summary>
		public bool IsPersistable
		{
			get { return true; }
		}

		/// <summary>
		/// Whether this item can be handled with Stream object.
		/// </summary>
		public bool CanHandleStream
		{
			get { return true; }
		}

		#endregion

		#region Read function members
		/// <summary>
		/// Read the data from a file.
		/// </summary>
		/// <param name="inputFile">Input file to read the data.</param>
		/// <param name="requestProps">Object describing the request.</param>
		/// <returns>True if the read succeeds.</returns>
		public bool Read(string inputFile, object requestProps)
		{
			// File reads are unsupported; this item loads only from streams.
			return false;
		}

		/// <summary>
		/// Read the data from a stream.
		/// </summary>
		/// <param name="inputStream">Input stream to read the data.</param>
		/// <param name="requestProps">Object describing the request.</param>
		/// <returns>True if the read succeeds.</returns>
		public bool Read(System.IO.Stream inputStream, object requestProps)
		{
			ThumbnailProperties thumbnailProperties = requestProps as ThumbnailProperties;
			WiaThumbnailImage thumbnails = new WiaThumbnailImage(inputStream, thumbnailProperties);
			// A stream that does not decode to a bitmap leaves the earlier cached image in place.
			if(thumbnails.Bitmap == null)
			{
				return false;
			}
			this._cachedImage = thumbnails;
			return true;
		}

		#endregion

		#region Write function members

		/// <summary>
		/// Write the data to a file.
		/// </summary>
		/// <param name="outputFile">File to which you want to write the data.</param>
		/// <param name="requestProps">Object describing the request.</param>
		/// <returns>True if the write succeeds.</returns>
		public bool Write(string outputFile, object requestProps)
		{
			// File writes are unsupported; only stream writes persist the thumbnail.
			return false;
		}

		/// <summary>
		/// Write the data to a stream.
		/// </summary>
		/// <param name="outputStream">Stream to which you want to write the data.</param>
		/// <param name="requestProps">Object describing the request.</param>
		/// <returns>True if the write succeeds.</returns>
		public bool Write(System.IO.Stream outputStream, object requestProps)
		{
			bool sucess = false;
			if (this._cachedImage != null)
			{
				sucess = this._cachedImage.Write(outputStream);
			}
			return sucess;
		}

		#endregion

		#region Target function members

		/// <summary>
		/// Give target acess to the data.
		/// </summary>
		/// <param name="request">Object describing the request.</param>
		/// <param name="target">Target object.</param>
		/// <returns>True if the call succeeds.</returns>
		public bool CreateTarget(ICacheRequest request, ICacheDataTarget target)
		{
			bool success = false;
			if (this.CachedImage == null || this.CachedImage.Bitmap == null)
			{
				return false;
			}

			//Pass the bitmap image to the cache
			Bitmap bitmap = this.CachedImage.Bitmap;
			// Locking on the bitmap serialises LockBits calls, since a bitmap cannot be locked
			// twice at once.
			lock (bitmap)
			{
				Rectangle fullImageRectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
				BitmapData bitmapData = bitmap.LockBits(fullImageRectangle, ImageLockMode.ReadOnly, bitmap.PixelFormat);
				int bitsPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat);

				ThumbnailBufferDescription bufferDescription = new ThumbnailBufferDescription();
				try
				{
					bufferDescription.PixelWidth = bitmap.Width;
					bufferDescription.PixelHeight = bitmap.Height;
					bufferDescription.BitsPerPixel = bitsPerPixel;
					bufferDescription.Stride = bitmapData.Stride;
					// Buffer size is stride times rows, e.g. stride 480 for 160 pixels at 24 bpp
					// and 120 rows gives 57600 bytes.
					bufferDescription.BufferSize = bitmapData.Stride * bitmapData.Height;
					bufferDescription.OriginalWidth = this.CachedImage.OriginalSize.Width;
					bufferDescription.OriginalHeight = this.CachedImage.OriginalSize.Height;
					// Scan0 is valid only until UnlockBits, so the target must copy the pixels
					// during Create.
					success = target.Create(request, bitmapData.Scan0, bufferDescription);
				}
				finally
				{
					// Unlocking in finally keeps the bitmap usable even if the target throws.
					bitmap.UnlockBits(bitmapData);
				}
			}

			return success;
		}
		#endregion

		#region Private function members


		#endregion

		#region Variables

		private WiaThumbnailImage _cachedImage;
		private object _lockObj = new object();
		#endregion
	}
}
