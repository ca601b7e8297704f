/*
 * Single string key and value pair for a permission entry.
 */
namespace BrameBex.Models
{
	public class PermissionKeyValue
	{
		public string Key { get; set; }

		public string Value { get; set; }
	}
}
