/*
 * Outcome levels carried by the BootP and TFTP status events.
 */
namespace MelneDex
{
	public enum StatusMode
	{
		Info,
		Success,
		Failed
	}
}
