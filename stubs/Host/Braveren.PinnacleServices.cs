// Stand-in for the host's services (Braveren.PinnacleServices): file metadata access, the asset database's tag classes
// and records, and the document, sequence and time types of the host's editor (interfaces: nothing is open here).
using System;
using System.Collections.Generic;

namespace Braveren.PinnacleServices
{
	/// <summary>The host's runtime: Flush writes out the media data it holds.</summary>
	public interface IRuntime
	{
		void Flush();
	}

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
		public int TrackIndex { get; set; }
		public MTime Position { get; set; }
		public uint Width { get; set; }
		public uint Height { get; set; }
	}

	/// <summary>A source of an item's images (thumbnails), served through the host's cache.</summary>
	public interface IImageSource
	{
		Braveren.AppFramework.ICacheRequest GetImage(Braveren.AppFramework.ICacheDataTarget target, ImageParameters parameters,
			Braveren.AppFramework.ThumbnailRequestOptions options, object state);
		ImageParameterUsageFlags[] SupportedParameterUsages { get; }
	}

	/// <summary>A time on the host's timeline, in seconds; default(MTime) is unassigned.</summary>
	public struct MTime
	{
		public static readonly MTime Zero = new MTime(0);
		public static readonly MTime PInfinity = new MTime(double.PositiveInfinity);

		readonly double _seconds;
		readonly bool _isAssigned;

		public MTime(double seconds)
		{
			_seconds = seconds;
			_isAssigned = true;
		}

		public double Seconds { get { return _seconds; } }
		public bool IsAssigned { get { return _isAssigned; } }
		public bool IsInfinity { get { return double.IsInfinity(_seconds); } }

		public static implicit operator MTime(double seconds) { return new MTime(seconds); }
		public static explicit operator double(MTime time) { return time._seconds; }
		public static MTime operator *(MTime a, MTime b) { return new MTime(a._seconds * b._seconds); }
		public static double operator *(double factor, MTime time) { return factor * time._seconds; }
		/// <summary>How many times b fits in a, e.g. a duration over a frame length gives the frame count.</summary>
		public static double operator /(MTime a, MTime b) { return a._seconds / b._seconds; }
	}

	public enum StereoscopicType { Mono, SideBySide, TopBottom }

	/// <summary>A sequence's video format: frame length and size in pixels.</summary>
	public class VideoFormat
	{
		public MTime FrameLength { get; set; }
		public int? PixelX { get; set; }
		public int? PixelY { get; set; }
		public StereoscopicType StereoscopicType { get; set; }
	}

	public enum PlaybackQuality { Normal, Max }

	/// <summary>COM-like access to another interface of a host object; null when the object has none.</summary>
	public interface IQueryInterface
	{
		T As<T>() where T : class;
	}

	public static class IQueryInterfaceHelpers
	{
		public static T As<T>(object obj) where T : class
		{
			IQueryInterface query = obj as IQueryInterface;
			return query != null ? query.As<T>() : obj as T;
		}
	}

	public interface IMediaExtern
	{
		Guid MediaGuid { get; }
	}

	public interface IObjectSnapshot
	{
		string GetMetadata(string tag);
	}

	public interface IBaseClip
	{
	}

	/// <summary>A track of a sequence: its clips, their in (0) and out (1) times and durations.</summary>
	public interface ITrack
	{
		uint GetClipCount();
		IBaseClip GetClip(uint clipIndex);
		double GetClipTime(uint clipIndex, int inOut);
		MTime GetDuration(uint clipIndex);
	}

	public interface ISequence
	{
		uint ObjectId { get; }
		uint GetTrackCount();
		ITrack GetTrack(uint trackIndex);
		uint GetTrackEntryId(uint trackIndex);
		bool GetVideoFormat(ref VideoFormat videoFormat);
	}

	public enum ListElementChangeType { None, Added, Removed, Moved }

	public class ListElementChange
	{
		public ListElementChangeType ChangeType { get; set; }
		public uint OldIndex { get; set; }
		public uint NewIndex { get; set; }
	}

	public class SequenceElementChange
	{
		public uint ElementId { get; set; }
		public ListElementChangeType ChangeType { get; set; }
		public List<ListElementChange> ChildListChanges { get; set; }
	}

	/// <summary>What changed in a sequence: per element (track), the changes of its child list (clips).</summary>
	public class SequenceChangeInfo
	{
		public List<SequenceElementChange> Changes { get; set; }
	}

	public class ObjectChangedInfo
	{
		public uint ObjectId { get; set; }
		public List<object> CustomChangeInfo { get; set; }
	}

	public class DocumentChangedEventArgs : EventArgs
	{
	}

	/// <summary>An open document of the host (a movie or stop-motion project).</summary>
	public interface IDocument
	{
		uint DocumentId { get; }
		uint RootObjectId { get; }
		event EventHandler<DocumentChangedEventArgs> Changed;
		IObjectSnapshot GetObject(uint objectId);
		/// <summary>Applies the pending changes; null while they are still being made.</summary>
		List<ObjectChangedInfo> Refresh();
	}

	/// <summary>The host's documents; an id of uint.MaxValue means no document.</summary>
	public interface IDocumentManager
	{
		bool IsDocumentOpen(string filePath);
		uint OpenDocument(string filePath, bool openRecovery);
		uint NewSequenceDocument(uint trackCount, VideoFormat videoFormat, Braveren.NGStudio.ImportCore.AudioFormat audioFormat, string filePath);
		uint CopyDocument(uint documentId);
		IDocument GetDocument(uint documentId);
		bool SaveDocument(uint documentId, string filePath, bool asCopy, bool overwrite, bool isTest);
		void CloseDocument(uint documentId);
		/// <summary>The class id of the document kind that the file holds.</summary>
		void QueryDocumentClass(string filePath, out string classId);
	}

	public enum ParameterType { RatioDouble }

	public abstract class ParameterValue
	{
	}

	public class TypedParameterValue<T> : ParameterValue
	{
		public TypedParameterValue(ParameterType type, T value)
		{
			Type = type;
			Value = value;
		}

		public ParameterType Type { get; private set; }
		public T Value { get; private set; }
	}

	/// <summary>An effect parameter's value at a time.</summary>
	public class ParameterPoint
	{
		public ParameterPoint(ParameterValue value, MTime time)
		{
			Value = value;
			Time = time;
		}

		public ParameterValue Value { get; private set; }
		public MTime Time { get; private set; }
	}

	public class Keyframe
	{
		public Keyframe(ParameterPoint point)
		{
			Point = point;
		}

		public ParameterPoint Point { get; private set; }
	}
}

namespace Braveren.PinnacleServices.AssetDb
{
	public enum SystemTagsClass
	{
		None,
		ProjectBin,
		Collection
	}

	public class DbRecord
	{
		public uint AssetType { get; set; }
		public uint StatusFlags { get; set; }
	}

	/// <summary>The asset database's record of a file.</summary>
	public class DbFileRecord : DbRecord
	{
		public string FullPath { get; set; }
		public uint FilePixelX { get; set; }
		public uint FilePixelY { get; set; }
	}

	/// <summary>Finds the record of a file by its path.</summary>
	public class DbFileRecordKeyPattern
	{
		public DbFileRecordKeyPattern(string filePath)
		{
			FilePath = filePath;
		}

		public string FilePath { get; private set; }
	}

	public interface IDbObject
	{
		DbRecord Record { get; }
	}

	public interface IAssetDbQuery
	{
		bool FindRecord(DbFileRecordKeyPattern pattern, out uint objectId);
		IDbObject GetDbObject(uint objectId);
		IDbObject GetDbObject(Guid mediaGuid);
		/// <summary>The labels of the system tags of the class (e.g. the project bins).</summary>
		IEnumerable<string> GetSystemTags(SystemTagsClass tagsClass);
	}

	/// <summary>Command that adds a tag path to a system tag class.</summary>
	public interface IAssetDbAddTagPathCmd
	{
		string Tag { get; set; }
		SystemTagsClass SysTagClassId { get; set; }
		string PathSeparator { get; set; }
	}

	public class AssetDbAddTagPathCmd : IAssetDbAddTagPathCmd
	{
		public string Tag { get; set; }
		public SystemTagsClass SysTagClassId { get; set; }
		public string PathSeparator { get; set; }
	}

	/// <summary>The host's asset database, which holds no records and no tags here.</summary>
	public class AssetDbQuery : IAssetDbQuery
	{
		public bool FindRecord(DbFileRecordKeyPattern pattern, out uint objectId)
		{
			objectId = 0;
			return false;
		}

		public IDbObject GetDbObject(uint objectId)
		{
			return null;
		}

		public IDbObject GetDbObject(Guid mediaGuid)
		{
			return null;
		}

		public IEnumerable<string> GetSystemTags(SystemTagsClass tagsClass)
		{
			return new string[0];
		}
	}

	public interface IAssetDb
	{
		void RemoveRecord(uint objectId);
	}

	public interface IAssetDbImport
	{
		bool ImportFile(string filePath, bool useTempId, Braveren.PinnacleServices.AssetWatcherService.ImportInfo importInfo, ref DbFileRecord record);
	}

	public interface IAssetTypeRegistry
	{
		uint GetTypeIdByName(string typeName);
	}
}
