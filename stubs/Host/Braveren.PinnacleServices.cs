// Stand-in for the host's services (Braveren.PinnacleServices): file metadata access, the asset database (a record per
// imported file), and the documents of the host's editor: sequence documents made new, opened from a file saved before,
// copied, saved and closed, their tracks of clips (a file's media for a length of time), video format and metadata. The
// editor is not rebuilt: nothing is played, rendered or shown here; a document is saved as a plain XML file of its own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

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

	/// <summary>The host's file metadata service: writes the EXIF date taken (0x9003) of a JPEG file in place.</summary>
	public class FileMetaDataAccess : IFileMetaDataAccess
	{
		public IFileMetaData GetWritableMetaData(string filePath)
		{
			return new JpegMetaData(filePath);
		}

		/// <summary>
		/// A JPEG's EXIF: the date taken is overwritten where the file has one; a file without an EXIF segment gets one
		/// that holds the date taken alone; the other EXIF data of a file is kept and one without a date taken is left alone.
		/// </summary>
		class JpegMetaData : IFileMetaData
		{
			const int DateTakenId = 0x9003, ExifIfdPointerId = 0x8769, DateLength = 20;
			readonly string _filePath;

			public JpegMetaData(string filePath)
			{
				_filePath = filePath;
			}

			public void SetDateTaken(DateTime dateTaken)
			{
				byte[] jpeg = File.ReadAllBytes(_filePath);
				if (jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
				{
					return;
				}
				byte[] date = Encoding.ASCII.GetBytes(dateTaken.ToString("yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture) + "\0");
				int tiff = FindExif(jpeg);
				if (tiff < 0)
				{
					// TIFF header (little endian), IFD0 with the EXIF pointer, the EXIF IFD with the date taken, the date.
					byte[] exif = new byte[8 + 18 + 18 + DateLength];
					Encoding.ASCII.GetBytes("II*\0").CopyTo(exif, 0);
					BitConverter.GetBytes(8).CopyTo(exif, 4);
					WriteEntry(exif, 8, ExifIfdPointerId, 4, 1, 26);
					WriteEntry(exif, 26, DateTakenId, 2, DateLength, 44);
					date.CopyTo(exif, 44);
					byte[] segment = new byte[10 + exif.Length];
					segment[0] = 0xFF;
					segment[1] = 0xE1;
					segment[2] = (byte)((segment.Length - 2) >> 8);
					segment[3] = (byte)(segment.Length - 2);
					Encoding.ASCII.GetBytes("Exif\0\0").CopyTo(segment, 4);
					exif.CopyTo(segment, 10);
					File.WriteAllBytes(_filePath, jpeg.Take(2).Concat(segment).Concat(jpeg.Skip(2)).ToArray());
					return;
				}
				bool bigEndian = jpeg[tiff] == (byte)'M';
				int exifIfd = FindEntry(jpeg, tiff, bigEndian, ReadInt(jpeg, tiff + 4, 4, bigEndian), ExifIfdPointerId);
				int entry = exifIfd < 0 ? -1 : FindEntry(jpeg, tiff, bigEndian, ReadInt(jpeg, exifIfd + 8, 4, bigEndian), DateTakenId);
				if (entry >= 0 && ReadInt(jpeg, entry + 4, 4, bigEndian) >= DateLength)
				{
					Array.Copy(date, 0, jpeg, tiff + ReadInt(jpeg, entry + 8, 4, bigEndian), DateLength);
					File.WriteAllBytes(_filePath, jpeg);
				}
			}

			public void Dispose()
			{
			}

			/// <summary>The start of the TIFF data of the file's EXIF segment; -1 when it has none.</summary>
			static int FindExif(byte[] jpeg)
			{
				int at = 2;
				while (at + 10 < jpeg.Length && jpeg[at] == 0xFF && jpeg[at + 1] != 0xDA)
				{
					if (jpeg[at + 1] == 0xE1 && Encoding.ASCII.GetString(jpeg, at + 4, 4) == "Exif")
					{
						return at + 10;
					}
					at += 2 + ReadInt(jpeg, at + 2, 2, true);
				}
				return -1;
			}

			/// <summary>The entry of the tag in the IFD at the offset; -1 when the IFD has none.</summary>
			static int FindEntry(byte[] jpeg, int tiff, bool bigEndian, int offset, int tag)
			{
				int ifd = tiff + offset;
				for (int i = 0, count = ReadInt(jpeg, ifd, 2, bigEndian); i < count; i++)
				{
					int entry = ifd + 2 + 12 * i;
					if (ReadInt(jpeg, entry, 2, bigEndian) == tag)
					{
						return entry;
					}
				}
				return -1;
			}

			static int ReadInt(byte[] data, int at, int length, bool bigEndian)
			{
				int value = 0;
				for (int i = 0; i < length; i++)
				{
					value |= data[at + i] << (8 * (bigEndian ? length - 1 - i : i));
				}
				return value;
			}

			static void WriteEntry(byte[] exif, int ifd, int tag, int type, int count, int offset)
			{
				BitConverter.GetBytes((short)1).CopyTo(exif, ifd);
				BitConverter.GetBytes((short)tag).CopyTo(exif, ifd + 2);
				BitConverter.GetBytes((short)type).CopyTo(exif, ifd + 4);
				BitConverter.GetBytes(count).CopyTo(exif, ifd + 6);
				BitConverter.GetBytes(offset).CopyTo(exif, ifd + 10);
			}
		}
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

		/// <summary>The same format: the same frame length, size and stereoscopic type.</summary>
		public override bool Equals(object obj)
		{
			VideoFormat other = obj as VideoFormat;
			return other != null && other.FrameLength.Seconds == FrameLength.Seconds && other.PixelX == PixelX && other.PixelY == PixelY
				&& other.StereoscopicType == StereoscopicType;
		}

		public override int GetHashCode()
		{
			return FrameLength.Seconds.GetHashCode() ^ (PixelX ?? 0) ^ ((PixelY ?? 0) << 16);
		}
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

	/// <summary>
	/// The host's documents: each holds a sequence, made new, opened from a file saved before (a document's root element
	/// is "Sequence": its video format, metadata, and per track its clips' files and lengths), or copied. Ids of documents
	/// and objects are unique among all; edits made by commands find their sequence by its object id.
	/// </summary>
	public class DocumentManager : IDocumentManager
	{
		readonly Dictionary<uint, SequenceDocument> _documents = new Dictionary<uint, SequenceDocument>();
		uint _lastId;

		/// <summary>The sequence of that object id among the documents open in the published manager; null when none.</summary>
		public static SequenceObject FindOpenSequence(uint objectId)
		{
			DocumentManager manager = Braveren.AppFramework.PublicInterface.Get<IDocumentManager>() as DocumentManager;
			if (manager == null)
			{
				return null;
			}
			lock (manager._documents)
			{
				return manager._documents.Values.Select(document => document.Sequence).FirstOrDefault(sequence => sequence.ObjectId == objectId);
			}
		}

		public bool IsDocumentOpen(string filePath)
		{
			lock (_documents)
			{
				return _documents.Values.Any(document => document.FilePath != null && AssetDb.AssetDatabase.SamePath(document.FilePath, filePath));
			}
		}

		/// <summary>The document of a file saved before (recovery copies are not kept here); uint.MaxValue when the file holds none.</summary>
		public uint OpenDocument(string filePath, bool openRecovery)
		{
			XElement root = Load(filePath);
			return root == null ? uint.MaxValue : Add(SequenceObject.FromXml(NextId(), root), filePath);
		}

		/// <summary>A new document of an empty sequence with the tracks and video format; the audio format is not kept.</summary>
		public uint NewSequenceDocument(uint trackCount, VideoFormat videoFormat, Braveren.NGStudio.ImportCore.AudioFormat audioFormat, string filePath)
		{
			SequenceObject sequence = new SequenceObject(NextId(), videoFormat);
			for (uint i = 0; i < trackCount; i++)
			{
				sequence.Tracks.Add(new SequenceTrack());
			}
			return Add(sequence, filePath);
		}

		public uint CopyDocument(uint documentId)
		{
			SequenceDocument document = GetDocument(documentId) as SequenceDocument;
			return document == null ? uint.MaxValue : Add(document.Sequence.Copy(NextId()), null);
		}

		public IDocument GetDocument(uint documentId)
		{
			lock (_documents)
			{
				SequenceDocument document;
				return _documents.TryGetValue(documentId, out document) ? document : null;
			}
		}

		/// <summary>
		/// Writes the document to the file (and its folder, if missing); false when it can't, or when the file is there and
		/// is not to be overwritten. A test save removes the file again; a save that is no copy makes it the document's file.
		/// </summary>
		public bool SaveDocument(uint documentId, string filePath, bool asCopy, bool overwrite, bool isTest)
		{
			SequenceDocument document = GetDocument(documentId) as SequenceDocument;
			if (document == null || (!overwrite && File.Exists(filePath)))
			{
				return false;
			}
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
				document.Sequence.ToXml().Save(filePath);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return false;
			}
			if (isTest)
			{
				File.Delete(filePath);
			}
			else if (!asCopy)
			{
				document.FilePath = filePath;
			}
			return true;
		}

		public void CloseDocument(uint documentId)
		{
			lock (_documents)
			{
				_documents.Remove(documentId);
			}
		}

		/// <summary>"Sequence" for a file of a sequence document; empty for any other file.</summary>
		public void QueryDocumentClass(string filePath, out string classId)
		{
			XElement root = Load(filePath);
			classId = root == null ? string.Empty : root.Name.LocalName;
		}

		uint NextId()
		{
			lock (_documents)
			{
				return ++_lastId;
			}
		}

		uint Add(SequenceObject sequence, string filePath)
		{
			uint documentId = NextId();
			lock (_documents)
			{
				_documents.Add(documentId, new SequenceDocument(documentId, sequence, filePath));
			}
			return documentId;
		}

		/// <summary>The root element of a sequence document's file; null when the file is missing or holds none.</summary>
		static XElement Load(string filePath)
		{
			try
			{
				XElement root = XElement.Load(filePath);
				return root.Name == "Sequence" ? root : null;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is XmlException)
			{
				return null;
			}
		}
	}

	/// <summary>An open document: its sequence, and the changes made to it since the last Refresh (told by Changed).</summary>
	public class SequenceDocument : IDocument
	{
		readonly List<ObjectChangedInfo> _changes = new List<ObjectChangedInfo>();

		public SequenceDocument(uint documentId, SequenceObject sequence, string filePath)
		{
			DocumentId = documentId;
			Sequence = sequence;
			FilePath = filePath;
			sequence.Document = this;
		}

		public uint DocumentId { get; private set; }
		public SequenceObject Sequence { get; private set; }
		public string FilePath { get; set; }
		public event EventHandler<DocumentChangedEventArgs> Changed;

		public uint RootObjectId
		{
			get { return Sequence.ObjectId; }
		}

		public IObjectSnapshot GetObject(uint objectId)
		{
			return objectId == Sequence.ObjectId ? Sequence : null;
		}

		/// <summary>The changes made since the last call (they are made at once here, so never null).</summary>
		public List<ObjectChangedInfo> Refresh()
		{
			lock (_changes)
			{
				List<ObjectChangedInfo> changes = new List<ObjectChangedInfo>(_changes);
				_changes.Clear();
				return changes;
			}
		}

		public void OnChanged(ObjectChangedInfo change)
		{
			lock (_changes)
			{
				_changes.Add(change);
			}
			Changed?.Invoke(this, new DocumentChangedEventArgs());
		}
	}

	/// <summary>A sequence: its tracks of clips, its video format, and its metadata (XML, by its root element's name).</summary>
	public class SequenceObject : ISequence, IObjectSnapshot, IQueryInterface
	{
		readonly Dictionary<string, string> _metadata = new Dictionary<string, string>();

		public SequenceObject(uint objectId, VideoFormat videoFormat)
		{
			ObjectId = objectId;
			VideoFormat = videoFormat;
		}

		public uint ObjectId { get; private set; }
		public VideoFormat VideoFormat { get; set; }
		public List<SequenceTrack> Tracks { get; } = new List<SequenceTrack>();
		public SequenceDocument Document { get; set; }

		public uint GetTrackCount()
		{
			return (uint)Tracks.Count;
		}

		public ITrack GetTrack(uint trackIndex)
		{
			return trackIndex < Tracks.Count ? Tracks[(int)trackIndex] : null;
		}

		/// <summary>The id of the track's entry in the sequence (tracks are not moved here: its place plus one).</summary>
		public uint GetTrackEntryId(uint trackIndex)
		{
			return trackIndex + 1;
		}

		public bool GetVideoFormat(ref VideoFormat videoFormat)
		{
			if (VideoFormat == null)
			{
				return false;
			}
			videoFormat = VideoFormat;
			return true;
		}

		public string GetMetadata(string tag)
		{
			string metadata;
			return _metadata.TryGetValue(tag, out metadata) ? metadata : null;
		}

		/// <summary>Keeps the metadata under the name of its root element.</summary>
		public void SetMetadata(string metadata)
		{
			_metadata[XElement.Parse(metadata).Name.LocalName] = metadata;
		}

		public T As<T>() where T : class
		{
			return this as T;
		}

		/// <summary>Gives the track its new clips and tells the document what became of each: removed, moved or added.</summary>
		public void SetClips(uint trackIndex, List<SequenceClip> clips)
		{
			List<SequenceClip> old = Tracks[(int)trackIndex].Clips;
			List<ListElementChange> changes = new List<ListElementChange>();
			for (int i = 0; i < old.Count; i++)
			{
				int at = clips.IndexOf(old[i]);
				if (at != i)
				{
					changes.Add(new ListElementChange { ChangeType = at < 0 ? ListElementChangeType.Removed : ListElementChangeType.Moved, OldIndex = (uint)i, NewIndex = (uint)(at < 0 ? i : at) });
				}
			}
			for (int i = 0; i < clips.Count; i++)
			{
				if (!old.Contains(clips[i]))
				{
					changes.Add(new ListElementChange { ChangeType = ListElementChangeType.Added, OldIndex = (uint)i, NewIndex = (uint)i });
				}
			}
			Tracks[(int)trackIndex].Clips = clips;
			SequenceElementChange trackChange = new SequenceElementChange { ElementId = GetTrackEntryId(trackIndex), ChildListChanges = changes };
			Document?.OnChanged(new ObjectChangedInfo { ObjectId = ObjectId, CustomChangeInfo = new List<object> { new SequenceChangeInfo { Changes = new List<SequenceElementChange> { trackChange } } } });
		}

		public SequenceObject Copy(uint objectId)
		{
			SequenceObject copy = new SequenceObject(objectId, VideoFormat);
			copy.Tracks.AddRange(Tracks.Select(track => new SequenceTrack { Clips = track.Clips.Select(clip => clip.Copy()).ToList() }));
			foreach (KeyValuePair<string, string> metadata in _metadata)
			{
				copy._metadata.Add(metadata.Key, metadata.Value);
			}
			return copy;
		}

		public XElement ToXml()
		{
			VideoFormat format = VideoFormat;
			return new XElement("Sequence",
				format == null ? null : new XElement("VideoFormat", new XAttribute("FrameLength", format.FrameLength.Seconds),
					format.PixelX == null ? null : new XAttribute("PixelX", format.PixelX), format.PixelY == null ? null : new XAttribute("PixelY", format.PixelY),
					new XAttribute("StereoscopicType", format.StereoscopicType)),
				new XElement("Metadata", _metadata.Values.Select(metadata => XElement.Parse(metadata))),
				Tracks.Select(track => new XElement("Track", track.Clips.Select(clip => new XElement("Clip", new XAttribute("File", clip.FilePath), new XAttribute("Duration", clip.Duration.Seconds))))));
		}

		public static SequenceObject FromXml(uint objectId, XElement root)
		{
			XElement format = root.Element("VideoFormat");
			SequenceObject sequence = new SequenceObject(objectId, format == null ? null : new VideoFormat
			{
				FrameLength = (double)format.Attribute("FrameLength"),
				PixelX = (int?)format.Attribute("PixelX"),
				PixelY = (int?)format.Attribute("PixelY"),
				StereoscopicType = (StereoscopicType)Enum.Parse(typeof(StereoscopicType), (string)format.Attribute("StereoscopicType"))
			});
			foreach (XElement metadata in root.Elements("Metadata").Elements())
			{
				sequence._metadata[metadata.Name.LocalName] = metadata.ToString(SaveOptions.DisableFormatting);
			}
			sequence.Tracks.AddRange(root.Elements("Track").Select(track => new SequenceTrack
			{
				Clips = track.Elements("Clip").Select(clip => new SequenceClip((string)clip.Attribute("File"), (double)clip.Attribute("Duration"))).ToList()
			}));
			return sequence;
		}
	}

	/// <summary>A track: its clips one after the other from time 0.</summary>
	public class SequenceTrack : ITrack
	{
		public List<SequenceClip> Clips { get; set; } = new List<SequenceClip>();

		public uint GetClipCount()
		{
			return (uint)Clips.Count;
		}

		public IBaseClip GetClip(uint clipIndex)
		{
			return clipIndex < Clips.Count ? Clips[(int)clipIndex] : null;
		}

		/// <summary>The clip's in (0) or out (1) time: the length of the clips before it, and its own for the out time.</summary>
		public double GetClipTime(uint clipIndex, int inOut)
		{
			int end = (int)Math.Min(clipIndex + (inOut == 1 ? 1u : 0u), (uint)Clips.Count);
			return Clips.Take(end).Sum(clip => clip.Duration.Seconds);
		}

		public MTime GetDuration(uint clipIndex)
		{
			return clipIndex < Clips.Count ? Clips[(int)clipIndex].Duration : MTime.Zero;
		}
	}

	/// <summary>
	/// A clip: a file's media for a length of time. Its media is the file's record in the asset database, recorded when
	/// the clip is made if it is not yet, as the host links a clip's media. The crop command keeps its size actions on it.
	/// </summary>
	public class SequenceClip : IBaseClip, IMediaExtern, IQueryInterface
	{
		public SequenceClip(string filePath, MTime duration)
		{
			FilePath = filePath;
			Duration = duration;
			AssetDb.IAssetDbImport import = Braveren.AppFramework.PublicInterface.Get<AssetDb.IAssetDbImport>();
			AssetDb.IAssetDbQuery query = Braveren.AppFramework.PublicInterface.Get<AssetDb.IAssetDbQuery>();
			AssetDb.DbFileRecord record = null;
			uint objectId;
			if (import != null && import.ImportFile(filePath, true, new AssetWatcherService.ImportInfo(), ref record)
				&& query.FindRecord(new AssetDb.DbFileRecordKeyPattern(filePath), out objectId))
			{
				MediaGuid = ((AssetDb.AssetDatabase.DbObject)query.GetDbObject(objectId)).MediaGuid;
			}
		}

		public string FilePath { get; private set; }
		public MTime Duration { get; set; }
		public Guid MediaGuid { get; private set; }
		public Commands.Sequence.OperatorInterpolationAction[] SizeActions { get; set; }

		public SequenceClip Copy()
		{
			return (SequenceClip)MemberwiseClone();
		}

		public T As<T>() where T : class
		{
			return this as T;
		}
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

	/// <summary>
	/// The host's asset database: a record per file imported into it (through the import access or IAssetDbImport),
	/// found by path, id or media guid. Asset types are the import access's file types; it holds no system tags.
	/// </summary>
	public class AssetDatabase : IAssetDbQuery, IAssetDbImport, IAssetDb, IAssetTypeRegistry
	{
		static readonly Dictionary<string, Braveren.NGStudio.Api.AssetImportFileType> _types = new Dictionary<string, Braveren.NGStudio.Api.AssetImportFileType>
		{
			{ "Video", Braveren.NGStudio.Api.AssetImportFileType.Video },
			{ "Audio", Braveren.NGStudio.Api.AssetImportFileType.Audio },
			{ "Picture", Braveren.NGStudio.Api.AssetImportFileType.PictureStill },
			{ "Project", Braveren.NGStudio.Api.AssetImportFileType.NonMedia }
		};

		readonly Dictionary<uint, DbObject> _objects = new Dictionary<uint, DbObject>();
		uint _lastId;

		public bool FindRecord(DbFileRecordKeyPattern pattern, out uint objectId)
		{
			lock (_objects)
			{
				objectId = _objects.Where(entry => SamePath(((DbFileRecord)entry.Value.Record).FullPath, pattern.FilePath)).Select(entry => entry.Key).FirstOrDefault();
				return objectId != 0;
			}
		}

		public IDbObject GetDbObject(uint objectId)
		{
			lock (_objects)
			{
				DbObject dbObject;
				return _objects.TryGetValue(objectId, out dbObject) ? dbObject : null;
			}
		}

		public IDbObject GetDbObject(Guid mediaGuid)
		{
			lock (_objects)
			{
				return _objects.Values.FirstOrDefault(dbObject => dbObject.MediaGuid == mediaGuid);
			}
		}

		public IEnumerable<string> GetSystemTags(SystemTagsClass tagsClass)
		{
			return new string[0];
		}

		/// <summary>Records a file that is there (once; the record of a file recorded before is given back).</summary>
		public bool ImportFile(string filePath, bool useTempId, Braveren.PinnacleServices.AssetWatcherService.ImportInfo importInfo, ref DbFileRecord record)
		{
			if (!System.IO.File.Exists(filePath))
			{
				return false;
			}
			lock (_objects)
			{
				uint objectId;
				if (!FindRecord(new DbFileRecordKeyPattern(filePath), out objectId))
				{
					objectId = ++_lastId;
					DbFileRecord fileRecord = new DbFileRecord { FullPath = filePath, AssetType = (uint)Braveren.NGStudio.Api.MediaImportAccess.GetFileType(filePath) };
					_objects.Add(objectId, new DbObject { Record = fileRecord, MediaGuid = Guid.NewGuid() });
				}
				record = (DbFileRecord)_objects[objectId].Record;
				return true;
			}
		}

		public void RemoveRecord(uint objectId)
		{
			lock (_objects)
			{
				_objects.Remove(objectId);
			}
		}

		public uint GetTypeIdByName(string typeName)
		{
			Braveren.NGStudio.Api.AssetImportFileType type;
			return _types.TryGetValue(typeName, out type) ? (uint)type : 0;
		}

		/// <summary>The same file, whatever the case of its letters or the form of its path.</summary>
		internal static bool SamePath(string a, string b)
		{
			return string.Equals(System.IO.Path.GetFullPath(a), System.IO.Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>A record and the guid of its media.</summary>
		public class DbObject : IDbObject
		{
			public DbRecord Record { get; set; }
			public Guid MediaGuid { get; set; }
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
