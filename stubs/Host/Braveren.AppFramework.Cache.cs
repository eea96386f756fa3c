// Stand-in for the host framework's data cache (Braveren.AppFramework, cache family): an in-memory cache that runs the
// generator registered for a source type on a worker thread and delivers the item to the request's target.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Braveren.AppFramework
{
	public enum CacheRequestPriority { Normal }

	public enum CacheOptions { CacheOnceThenRetain, ImportPublicData }

	/// <summary>How the cache makes an item for a target: CreateItemPrivate gives the target an item of its own.</summary>
	public enum CacheItemCreationHints { CreateItemPrivate }

	public enum CacheRequestState { Pending, Available, Failed }

	[Flags]
	public enum ThumbnailRequestOptions { RequireFinalType = 1, CacheOnlyKnownFinalType = 2, LowResolution = 4, ReadyOnly = 8 }

	public class CacheRequestStateEventArgs : EventArgs { }

	public class CacheKey
	{
		readonly Type _type;
		readonly int _id;

		public CacheKey(Type type, int id)
		{
			_type = type;
			_id = id;
		}

		public override bool Equals(object obj)
		{
			CacheKey key = obj as CacheKey;
			return key != null && key._type == _type && key._id == _id;
		}

		public override int GetHashCode()
		{
			return _type.GetHashCode() ^ _id;
		}
	}

	public class ThumbnailProperties
	{
		public ThumbnailProperties(int width, int height, bool preserveAspectRatio)
		{
			Width = width;
			Height = height;
			PreserveAspectRatio = preserveAspectRatio;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool PreserveAspectRatio { get; private set; }
	}

	public class ThumbnailBufferDescription
	{
		public int PixelWidth { get; set; }
		public int PixelHeight { get; set; }
		public int BitsPerPixel { get; set; }
		public int Stride { get; set; }
		public int BufferSize { get; set; }
		public int OriginalWidth { get; set; }
		public int OriginalHeight { get; set; }
	}

	public interface ICacheRequest
	{
		CacheRequestState State { get; }
		bool CompletedSynchronously { get; }
		event EventHandler<CacheRequestStateEventArgs> StateChanged;
		void Cancel();
	}

	public interface ICacheDataTarget
	{
		bool Create(ICacheRequest request, IntPtr pixels, object bufferDesc);
	}

	public interface ICacheItem
	{
		bool Read(Stream inputStream, object requestProps);
	}

	public interface ICacheDataGenerator
	{
		CacheKey CreateCacheKey(object srcObject, object requestProps);
		bool NeedUpdate(object srcObject, object requestProps, ICacheItem cacheItem);
		void UpdateCacheData(object srcObject, object requestProps, ref ICacheItem cacheItem);
		bool Deliver(ICacheRequest request, object srcObject, object requestProps, ICacheItem cacheItem, ICacheDataTarget target);
	}

	public interface ICache
	{
		void RegisterGenerator<T>(ICacheDataGenerator generator);
		ICacheRequest RequestDataAsync(object srcObject, ICacheDataTarget target, object requestProps, CacheRequestPriority priority,
			CacheOptions options, object state = null);
	}

	public static class Caches
	{
		public static readonly ICache ThumbnailCache = new Cache();
	}

	/// <summary>Keeps the items made by the generator registered for each source type, by the generator's key.</summary>
	public class Cache : ICache
	{
		readonly Dictionary<Type, ICacheDataGenerator> _generators = new Dictionary<Type, ICacheDataGenerator>();
		readonly Dictionary<CacheKey, ICacheItem> _items = new Dictionary<CacheKey, ICacheItem>();

		public void RegisterGenerator<T>(ICacheDataGenerator generator)
		{
			lock (_generators)
				_generators[typeof(T)] = generator;
		}

		public ICacheRequest RequestDataAsync(object srcObject, ICacheDataTarget target, object requestProps, CacheRequestPriority priority,
			CacheOptions options, object state = null)
		{
			Request request = new Request();
			ICacheDataGenerator generator;
			lock (_generators)
				_generators.TryGetValue(srcObject.GetType(), out generator);
			if (generator == null)
				request.SetState(CacheRequestState.Failed);
			else
				ThreadPool.QueueUserWorkItem(_ => Run(request, generator, srcObject, target, requestProps));
			return request;
		}

		void Run(Request request, ICacheDataGenerator generator, object srcObject, ICacheDataTarget target, object requestProps)
		{
			bool delivered = false;
			try
			{
				CacheKey key = generator.CreateCacheKey(srcObject, requestProps);
				ICacheItem item;
				lock (_items)
					_items.TryGetValue(key, out item);
				if (item == null || generator.NeedUpdate(srcObject, requestProps, item))
				{
					generator.UpdateCacheData(srcObject, requestProps, ref item);
					lock (_items)
						_items[key] = item;
				}
				delivered = !request.IsCanceled && generator.Deliver(request, srcObject, requestProps, item, target);
			}
			catch (Exception)
			{
			}
			request.SetState(delivered ? CacheRequestState.Available : CacheRequestState.Failed);
		}

		class Request : ICacheRequest
		{
			public CacheRequestState State { get; private set; }
			public bool CompletedSynchronously { get { return false; } }
			public bool IsCanceled { get; private set; }
			public event EventHandler<CacheRequestStateEventArgs> StateChanged;

			public void Cancel()
			{
				IsCanceled = true;
			}

			public void SetState(CacheRequestState state)
			{
				State = state;
				StateChanged?.Invoke(this, new CacheRequestStateEventArgs());
			}
		}
	}
}
