/*
 * Builds cached thumbnails for items on a WIA device. The cache key comes straight from the
 * WiaThumbnailSource. NeedUpdate decides when to regenerate. UpdateCacheData then reads the item's
 * raw thumbnail bytes from the source's device into a new WiaThumbnailCacheItem, and Deliver has
 * that item fill the target.
 */
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.ThumbnailGenerator.Wia
{
    public class WiaThumbnailGenerator : ICacheDataGenerator
    {
        public WiaThumbnailGenerator()
        {
        }
        public CacheKey CreateCacheKey(object srcObject, object requestProps)
        {
            var wiaThumbnailSource = srcObject as WiaThumbnailSource;
            return wiaThumbnailSource.CacheKey;
        }

        public ICacheItem CreateCacheItem()
        {
            return new WiaThumbnailCacheItem();
        }

        public bool Deliver(ICacheRequest request, object srcObject, object requestProps, ICacheItem cacheItem, ICacheDataTarget targetThumbnail)
        {
            var wiaThumbnailCacheItem = cacheItem as WiaThumbnailCacheItem;
            return wiaThumbnailCacheItem.CreateTarget(request, targetThumbnail); 
        }

        public bool NeedUpdate(object srcObject, object requestProps, ICacheItem cacheItem)
        {
            // With no cached item an update is always needed. An existing item is kept only when
            // its bitmap matches both requested dimensions: a cached 160x120 serves a 160x120
            // request, but a 200x150 request regenerates it.
            bool isUpdateNeeded = true;
            if (cacheItem != null)
            {
                ThumbnailProperties thumbnailProps = requestProps as ThumbnailProperties;
                WiaThumbnailCacheItem wiaThumbnailCacheItem = cacheItem as WiaThumbnailCacheItem;
                if (wiaThumbnailCacheItem.CachedImage.Bitmap.Width == thumbnailProps.Width && wiaThumbnailCacheItem.CachedImage.Bitmap.Height == thumbnailProps.Height)
                {
                    isUpdateNeeded = false;
                }
            }
            return isUpdateNeeded;
        }

        public void UpdateCacheData(object srcObject, object requestProps, ref ICacheItem cacheItem)
        {
            WiaThumbnailSource wiaThumbnailSource = srcObject as WiaThumbnailSource;
            if (wiaThumbnailSource != null)
            {
                // A new item replaces the one passed by ref, while a source of any other type
                // leaves it unchanged.
                cacheItem = new WiaThumbnailCacheItem();
                var data = wiaThumbnailSource.Device.GetThumbnailData(wiaThumbnailSource.Identifier);
                var memStream = new System.IO.MemoryStream(data);
                cacheItem.Read(memStream, requestProps);
            }
        }

        public void Shutdown()
        {
            
        }
    }
}
