// Stand-in for the online services client (Braveren.ULServices): there is no cloud server, so the connector is never online
// and no transfer job exists.
namespace Braveren.ULServices
{
	public enum MediaType
	{
		FOOTAGE,
		PICTURE,
		AUDIO,
		PROJECT
	}

	public enum FileTransferStatus
	{
		Waiting,
		Running,
		Pausing,
		Canceled,
		CompletedSucceessfully,
		CompletedWithError,
		ErrorLostNetworkConnection
	}

	public enum FileTransferDirection
	{
		Download
	}

	public interface IULSProvider
	{
		string Name { get; }
	}

	public interface IULSCloudConnector
	{
		bool InternetOnline { get; }
		uint MaxTransferItemCount { get; }
		IULSFileTransferJobQueue FileTransferJobQueue { get; }
		IULSFileTransferJob CreateFileTransferJob(IULSProvider provider, FileTransferDirection direction);
	}

	/// <summary>The connector the host publishes: no server is configured, so it reports offline.</summary>
	public class ULSCloudConnector : IULSCloudConnector
	{
		public bool InternetOnline { get { return false; } }
		public uint MaxTransferItemCount { get { return 0; } }
		public IULSFileTransferJobQueue FileTransferJobQueue { get { return null; } }
		public IULSFileTransferJob CreateFileTransferJob(IULSProvider provider, FileTransferDirection direction) { return null; }
	}

	public interface IULSFileTransferItem
	{
		string FileName { get; }
		string LocalFilePath { get; }
		ulong TotalTransferSize { get; }
		ulong CurrentTransferSize { get; }
		FileTransferStatus Status { get; }
		string ErrorReason { get; }
		MediaType FileType { get; }
	}

	public interface IULSFileTransferItemList : System.Collections.IEnumerable
	{
		uint Count { get; }
		IULSFileTransferItem GetFileTransferItem(uint index);
	}

	public interface IULSFileTransferJob
	{
		FileTransferStatus Status { get; }
		IULSFileTransferItemList FileTransferItemList { get; }
		void UpdateTransferStatus();
		void Cancel();
		void Deactivate();
		IULSParameterSet DefaultParameters { get; set; }
		string WebAppUrl { get; }
		string DownloadPath { set; }
		int Priority { set; }
		void ProcessWebSessionResult();
	}

	public interface IULSParameterSet
	{
		IULSParameterSet CreateMutableCopy();
		void SetParameter(string name, string value);
	}

	public interface IULSFileTransferJobQueue
	{
		void AddJob(IULSFileTransferJob job);
	}
}
