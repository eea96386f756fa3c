/*
 * Shows an import browser thumbnail by asking a cache for pixel data and turning the delivered
 * buffer into a frozen BitmapSource. The CreateImageSource override starts a request, either
 * through the item's own IImageSource or through the shared thumbnail cache, and returns a
 * progress, default or ready image. The cache then calls back through ICacheDataTarget: Create
 * delivers pixels and OnRequestStateChanged reports failures. _latestRequest, set under
 * _asyncRequestLock, lets Create drop late results from requests that have been replaced.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Interop;
using System.IO;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public class ImportDelayLoadedThumbnail : DelayLoadedImage, ICacheDataTarget
    {
        #region Dependency Properties
        /// <summary>
        /// This is the requested thumbnail size in pixels, 256 by 256 by default. Both values are
        /// read only when CreateImageSource starts a request, so changing them does not reload an
        /// image already shown.
        /// </summary>
        public static readonly DependencyProperty ThumbnailWidthProperty =
            DependencyProperty.Register("ThumbnailWidth", typeof(int), typeof(ImportDelayLoadedThumbnail),new PropertyMetadata(256, OnThumbnailWidthPropertyChanged));

        public int ThumbnailWidth
        {
            get { return (int)GetValue(ThumbnailWidthProperty); }
            set { SetValue(ThumbnailWidthProperty, value); }
        }

        internal static void OnThumbnailWidthPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty ThumbnailHeightProperty =
            DependencyProperty.Register("ThumbnailHeight", typeof(int), typeof(ImportDelayLoadedThumbnail),new PropertyMetadata(256, OnThumbnailHeightPropertyChanged));

        public int ThumbnailHeight
        {
            get { return (int)GetValue(ThumbnailHeightProperty); }
            set { SetValue(ThumbnailHeightProperty, value); }
        }

        internal static void OnThumbnailHeightPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        public ImportDelayLoadedThumbnail()
        {
        }

        static ImportDelayLoadedThumbnail()
        {
            // One cache instance is shared by every thumbnail control.
            _thumbnailCache = Caches.ThumbnailCache;
        }

        #region Private Members
        private static ICache _thumbnailCache;
        private object _asyncRequestLock = new object();
        /// <summary>
        /// Holds the last bitmap built by Create. CreateImageSource returns it for SyncAndAsync
        /// loads and for requests that are already Available, and the BitmapSource property exposes
        /// it.
        /// </summary>
        private BitmapSource _bitmapSource = null;

        /// <summary>
        /// The latest cache request. May be NULL if no async request has been made for an image source
        /// </summary>
        private ICacheRequest _latestRequest = null;

        /// <summary>
        /// The pending cache requests. These are awaiting completion. Must lock _asyncRequestLock before calls.
        /// </summary>
        private List<ICacheRequest> _pendingRequests = new List<ICacheRequest>();

        #endregion

        #region ICacheDataTarget Members

        public CacheItemCreationHints CreationHints
        {
            get { return CacheItemCreationHints.CreateItemPrivate; }
        }

        /// <summary>
        /// Accepts every request the cache offers.
        /// </summary>
        public bool NotifyNewRequest(ICacheRequest request)
        {
            return true;
        }

        public void OnRequestStateChanged(Object sender, CacheRequestStateEventArgs args)
        {
            ICacheRequest request = sender as ICacheRequest;
            Debug.Assert(request != null);

            // Only failures are handled here; successful data arrives through Create. BeginInvoke
            // queues the failed image on the thread that owns the control, so it does not matter
            // which thread raised the event.
            if (request.State == CacheRequestState.Failed)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new NoArgsDelegate(delegate
                {
                    SetFailedImage();
                }));
            }
        }

        public void SetFailedImage()
        {
            SetFinalImageSourceAndAspect(LoadFailedImageSource, 0);
        }

        public bool Create(ICacheRequest request, byte[] pixels, Object bufferDesc)
        {
            ThumbnailBufferDescription desc = bufferDesc as ThumbnailBufferDescription;

            lock (_asyncRequestLock)
            {
                // Results from an asynchronous request that is no longer _latestRequest are
                // dropped but still reported as handled. Synchronous completions are exempt
                // because Create then runs inside the GetImage or RequestDataAsync call, before
                // that call returns and the new request is stored in _latestRequest.
                if (!request.CompletedSynchronously && request != _latestRequest)
                    return true;
            }

            PixelFormat format = PixelFormats.Default;
            // 24 and 32 bits per pixel map to BGR formats with no alpha; any other depth leaves
            // PixelFormats.Default.
            switch (desc.BitsPerPixel)
            {
                case 24:
                    format = PixelFormats.Bgr24;
                    break;

                case 32:
                    format = PixelFormats.Bgr32;
                    break;
            }
             
            BitmapSource newBitmap = BitmapSource.Create(desc.PixelWidth, desc.PixelHeight, 96.0, 96.0, format, null, pixels, desc.Stride);
            // Freezing makes the bitmap read-only, so it can be used from threads other than the
            // one that built it.
            newBitmap.Freeze();

            _bitmapSource = newBitmap;

            SetFinalImageSourceAndAspect(_bitmapSource, 0);

            return true;
        }

        public unsafe bool Create(ICacheRequest request, IntPtr pixels, Object bufferDesc)
        {
            ThumbnailBufferDescription desc = bufferDesc as ThumbnailBufferDescription;

            lock (_asyncRequestLock)
            {
                if (!request.CompletedSynchronously && request != _latestRequest)
                    return true;
            }

            PixelFormat format = PixelFormats.Default;
            switch (desc.BitsPerPixel)
            {
                case 24:
                    format = PixelFormats.Bgr24;
                    break;

                case 32:
                    format = PixelFormats.Bgr32;
                    break;
            }

            int width = desc.PixelWidth;
            int height = desc.PixelHeight;
            // A zero or negative width or height skips BitmapSource.Create and yields a null
            // source. That null is still passed on to SetFinalImageSourceAndAspect and
            // OnThumbnailLoaded.
            if(width>0&&height>0)
            {  
                int stride = desc.Stride;

                // We need to copy the pixels, since CreateReadOnly will fully reference the memory passed in
                IntPtr pixelMemory = new IntPtr(pixels.ToInt64());

                _bitmapSource = BitmapSource.Create(width, height, 96.0, 96.0, format, null, pixelMemory, desc.BufferSize, stride);
                _bitmapSource.Freeze();
            }
            else
            {
                _bitmapSource = null;
            }

            SetFinalImageSourceAndAspect(_bitmapSource, 0);

            // Only this pointer-based overload notifies subclasses through OnThumbnailLoaded.
            OnThumbnailLoaded(_bitmapSource);

            return true;
        }

        #endregion

        /// <summary>
        /// Given an image source, or a source which has a property to be turned into a image source (e.g. a Clip)
        /// this function determines the appropriate image to use and then stuffs it into the Child control. 
        /// </summary>
        protected override ImageSource CreateImageSource(object imgSrc, DelayImageLoadOptions loadOptions, ImageSource delayLoadDefault)
        {
            IImageSource ciSrc = imgSrc as IImageSource;

            // SyncAndAsync starts from the last built bitmap, so an earlier image can stay shown
            // while a new request runs; other options start from null.
            ImageSource imageSrcOut = loadOptions == DelayImageLoadOptions.SyncAndAsync ? _bitmapSource : null;

            if (ciSrc != null)
            {
                // Clearing _latestRequest first means a synchronous Create callback during
                // GetImage finds no current request and passes only through its
                // CompletedSynchronously check.
                _latestRequest = null;
                CancelPendingRequests();

                // Use the direct ImMagger method
                ImageParameters param = new ImageParameters();
                param.Width = (uint)ThumbnailWidth;
                param.Height = (uint)ThumbnailHeight;

                // Lets subclasses adjust the size or other parameters before the request is made.
                SetImageParametersOverride(ref param);

                // The new request is stored and its StateChanged handler attached under the lock
                // that Create takes for its comparison. The lock is re-entrant, so a synchronous
                // Create on this same thread can still enter it.
                lock (_asyncRequestLock)
                {
                    _latestRequest = ciSrc.GetImage(this, param, ThumbnailRequestOptions.RequireFinalType | ThumbnailRequestOptions.CacheOnlyKnownFinalType, null);

                    if (_latestRequest != null)
                        _latestRequest.StateChanged += new EventHandler<CacheRequestStateEventArgs>(OnRequestStateChanged);
                }

                // Requests still in progress are remembered so the next IImageSource request can
                // cancel them; Available or Failed ones need no cancelling.
                if (_latestRequest != null &&
                        (_latestRequest.State != CacheRequestState.Available &&
                          _latestRequest.State != CacheRequestState.Failed))
                {
                    AddPendingRequest(_latestRequest);
                }
            }
            else if (imgSrc != null)
            {
                // Any other non-null source goes to the shared thumbnail cache; this branch does
                // not cancel earlier pending requests.
                lock (_asyncRequestLock)
                {
                    _latestRequest = _thumbnailCache.RequestDataAsync(imgSrc,
                             this,
                             new ThumbnailProperties(ThumbnailWidth,
                             ThumbnailHeight,
                             true),
                             CacheRequestPriority.Normal,
                             CacheOptions.ImportPublicData);

                    // The state handler is attached only if the request has not already failed.
                    if (_latestRequest != null && _latestRequest.State != CacheRequestState.Failed)
                    {
                        _latestRequest.StateChanged += new EventHandler<CacheRequestStateEventArgs>(OnRequestStateChanged);
                    }
                }

                if (_latestRequest != null &&
                        (_latestRequest.State != CacheRequestState.Available &&
                          _latestRequest.State != CacheRequestState.Failed))
                {
                    AddPendingRequest(_latestRequest);
                }
            }

            // Example: a request that is neither Available nor Failed keeps the starting value.
            // That value is null unless SyncAndAsync supplied an earlier bitmap, so the progress
            // image shows until Create replaces it. A null imgSrc starts no request, so the choice
            // rests on whatever request was stored last.
            if (_latestRequest == null || _latestRequest.State == CacheRequestState.Failed)
            {
                imageSrcOut = delayLoadDefault;
            }
            else if (_latestRequest.State == CacheRequestState.Available)
            {
                imageSrcOut = _bitmapSource;
            }

            if (imageSrcOut == null)
                imageSrcOut = LoadProgressImageSource;

            return imageSrcOut;
        }

        /// <summary>
        /// Hook for subclasses, called with the new bitmap or null after each pointer-based Create.
        /// </summary>
        protected virtual void OnThumbnailLoaded(BitmapSource bitmapSource)
        {
        }

        public BitmapSource BitmapSource { get { return _bitmapSource; } }

        protected virtual void SetImageParametersOverride(ref ImageParameters imgParam)
        {
        }

        private void AddPendingRequest(ICacheRequest request)
        {
            _pendingRequests.Add(request);
        }

        /// <summary>
        /// Cancels each tracked request and empties the list, so a request is cancelled at most
        /// once through this path.
        /// </summary>
        private void CancelPendingRequests()
        {
            foreach (ICacheRequest request in _pendingRequests)
            {
                request.Cancel();
            }

            _pendingRequests.Clear();
        }

        delegate void NoArgsDelegate();
    }

}
