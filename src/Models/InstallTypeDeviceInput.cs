/*
 * Input definition in an install type: its number, TID, name and inversion flag.
 */
namespace BrameBex.Models
{
	public class InstallTypeDeviceInput
	{
		public int InputNumber { get; set; }

		public int TID { get; set; }

		public string Name { get; set; }

		public bool Inverted { get; set; }
	}
}
