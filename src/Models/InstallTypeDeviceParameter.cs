/*
 * Named device parameter with an integer Id and a string value.
 */
namespace BrameBex.Models
{
	public class InstallTypeDeviceParameter
	{
        public string Name { get; set; }

		public int Id { get; set; }

        public string Value { get; set; }
	}
}
