/*
 * Adapts a WIA device item to the image source interface by sending every thumbnail request
 * through the shared thumbnail cache. The constructor fixes the cache source, the caching option
 * and the thumbnail properties once, and GetImage reuses them for each asynchronous request.
 */
using System;

using Braveren.AppFramework;
using Braveren.PinnacleServices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.Api.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.ThumbnailGenerator.Wia
{
    public class WiaImageSource : IImageSource
    {
        private WiaThumbnailSource _thumbnailSource;
        private CacheOptions _cacheOptions;
        private ThumbnailProperties _thumbnailProperties;
        private ICache _thumbnailCache;

        ImageParameterUsageFlags[] _parameterUsages = new ImageParameterUsageFlags[]
        {
            ImageParameterUsageFlags.DisplayUnknown,
            ImageParameterUsageFlags.Preview,
            ImageParameterUsageFlags.Filmstrip,
            ImageParameterUsageFlags.Bin,
            ImageParameterUsageFlags.Small,
            ImageParameterUsageFlags.Zoomable,
        };

        /// <summary>
        /// Throws NullReferenceException, not ArgumentNullException, when the device, the
        /// identifier or the shared thumbnail cache is null. These checks run before anything is
        /// created.
        /// </summary>
        public WiaImageSource(string identifier, WiaDevice device)
        {
            if (device == null)
            {
                throw new NullReferenceException("device");
            }

            if (identifier == null)
            {
                throw new NullReferenceException("identifier");
            }

            _thumbnailCache = Caches.ThumbnailCache;
            if (_thumbnailCache == null)
            {
                throw new NullReferenceException("_thumbnailCache");
            }

            _thumbnailSource = new WiaThumbnailSource(identifier, device);
            _cacheOptions = CacheOptions.CacheOnceThenRetain;
            _thumbnailProperties = new ThumbnailProperties(200, 100, false);
        }

        #region IImageSource Members

        /// <summary>
        /// The parameters and options arguments are not passed on. Every request uses the fixed
        /// thumbnail properties, normal priority and the caching option from the constructor, with
        /// state handed through to the cache. The request object is returned exactly as the cache
        /// produced it.
        /// </summary>
        public ICacheRequest GetImage(ICacheDataTarget target, ImageParameters parameters, ThumbnailRequestOptions options, object state)
        {
            ICacheRequest request = _thumbnailCache.RequestDataAsync(_thumbnailSource,
                                                                    target,
                                                                    _thumbnailProperties,
                                                                    CacheRequestPriority.Normal,
                                                                    _cacheOptions,
                                                                    state);
            return request;
        }

        /// <summary>
        /// Returns the same array instance on every call.
        /// </summary>
        public ImageParameterUsageFlags[] SupportedParameterUsages
        {
            get 
            {
                return _parameterUsages;
            }
        }
        #endregion
    }
}
