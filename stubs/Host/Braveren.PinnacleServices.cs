// Stand-in for the host's services (Braveren.PinnacleServices): file metadata access and the asset database's tag classes.
using System;

namespace Braveren.PinnacleServices
{
	public interface IFileMetaData : IDisposable
	{
		void SetDateTaken(DateTime dateTaken);
	}

	public interface IFileMetaDataAccess
	{
		IFileMetaData GetWritableMetaData(string filePath);
	}

	public enum ImageParameterUsageFlags { DisplayUnknown, Preview, Filmstrip, Bin, Small, Zoomable }

	public class ImageParameters
	{
	}

	/// <summary>A source of an item's images (thumbnails), served through the host's cache.</summary>
	public interface IImageSource
	{
		Braveren.AppFramework.ICacheRequest GetImage(Braveren.AppFramework.ICacheDataTarget target, ImageParameters parameters,
			Braveren.AppFramework.ThumbnailRequestOptions options, object state);
		ImageParameterUsageFlags[] SupportedParameterUsages { get; }
	}
}

namespace Braveren.PinnacleServices.AssetDb
{
	public enum SystemTagsClass
	{
		None,
		ProjectBin
	}
}
