/*
 * Like a link record, plus the id of the device being replaced.
 */
namespace BrameBex.Models
{
	public class SwapRecord
	{
		public long OldDeviceId { get; set; }

		public ConfiguredDevice ConfiguredDevice { get; set; }

		public InstallTypeRecord InstallType { get; set; }
	}
}
