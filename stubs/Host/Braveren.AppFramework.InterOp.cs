// Stand-in for the host framework's Win32 interop layer (Braveren.AppFramework.InterOp): the drive types of kernel32's GetDriveType.
namespace Braveren.AppFramework.InterOp
{
	public enum DriveType
	{
		Removable = 2,
		Fixed = 3,
		DriveCdRom = 5
	}
}
