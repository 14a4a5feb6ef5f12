/*
 * Enumerations for the firmware loading mode and the stages of a firmware load.
 */
namespace MelraLor
{
	public enum FirmwareLoadingModes
	{
		Normal,
		RescueCbz,
		RescueBin
	}

	public enum FirmwareLoadStates
	{
		Idle,
		Rescue,
		Boot,
		FileSystem,
		Application
	}
	
}
