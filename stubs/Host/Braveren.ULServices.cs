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

	public interface IULSProvider
	{
		string Name { get; }
	}

	public interface IULSCloudConnector
	{
		bool InternetOnline { get; }
	}

	/// <summary>The connector the host publishes: no server is configured, so it reports offline.</summary>
	public class ULSCloudConnector : IULSCloudConnector
	{
		public bool InternetOnline { get { return false; } }
	}

	public interface IULSFileTransferItem
	{
		string FileName { get; }
		string LocalFilePath { get; }
		ulong TotalTransferSize { get; }
		ulong CurrentTransferSize { get; }
		FileTransferStatus Status { get; }
		string ErrorReason { get; }
	}

	public interface IULSFileTransferItemList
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
	}

	public interface IULSFileTransferJobQueue
	{
	}
}
