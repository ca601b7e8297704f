/*
 * Pairs a configured device with the install type to link.
 */
namespace BrameBex.Models
{
	public class LinkRecord
	{
		public ConfiguredDevice ConfiguredDevice { get; set; }

		public InstallTypeRecord InstallType { get; set; }
	}
}
