// Stand-in for the capture driver's stop-motion part (Braveren.NGStudio.PinnacleDriver.Core.Gsr.StopMotion):
// the on/off states of the camera's autofocus, manual focus and focus-frame display.
namespace Braveren.NGStudio.PinnacleDriver.Core.Gsr.StopMotion
{
	public enum AfState { Off = 0, On = 1 }

	public enum MfState { Off = 0, On = 1 }

	public enum ShowFocusState { Off = 0, On = 1 }
}
