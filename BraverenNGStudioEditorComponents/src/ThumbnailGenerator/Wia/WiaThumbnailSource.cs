/*
 * Pairs a device with an item identifier and a cache key. The key is built from this type and the
 * hash of the lowercased identifier, so identifiers that differ only in letter case share one key.
 */
using System;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.ThumbnailGenerator.Wia
{
	public class WiaThumbnailSource
	{
		private WiaDevice _device;
		private string _identifier;

		private CacheKey _cacheKey;

		public WiaDevice Device
		{
			get { return _device; }
		}

		public string Identifier
		{
			get { return _identifier; }
		}

		public WiaThumbnailSource(string identifier, WiaDevice device)
		{
			_device = device;

			// A null identifier throws before the key is built; the device is stored without a
			// check and may be null.
			if (null == identifier)
			{
				throw new NullReferenceException("itemIdentifier");
			}

			_identifier = identifier;
			_cacheKey = new CacheKey(GetType(), _identifier.ToLower().GetHashCode());

		}

		public CacheKey CacheKey
		{
			get { return _cacheKey; }
		}
	}
}
