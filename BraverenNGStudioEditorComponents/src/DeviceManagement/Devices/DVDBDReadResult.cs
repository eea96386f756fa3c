namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
	/// <summary>
	/// Each state is stored as its explicit number, so a new state must take a new number rather
	/// than reuse one; OK is 0, so a default value reads as no action ongoing.
	/// </summary>
	public enum DVDBDReadResult
	{
        // No action is ongoing
        OK = 0,
        // Trying to read the contents of the DVD(index etc)
        Reading = 1,
        // The reading of the contents of the opened DVD is finished
        EndReading = 2,
        // DVDBDReader stopped due to a unknown events such as if the drive was removed
        Error = 3,
        // DVD disk is coded using CSS and requires specific hardware for decoding or
        // purchase for watching
        Protected = 4,
        // DVD drive hardware doesn't let the file manager access the drive
        CanNotBeOpened = 5,
        // Knows DVD file structures
        FileSystem = 6,
        // Purchase the application to view the DVD
        Purchase = 7
	}
}
